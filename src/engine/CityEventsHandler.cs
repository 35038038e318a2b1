/*
 * Declares callbacks for city events: three report a position with a size, and six report a
 * transfer between two coordinate pairs.
 */
namespace engine
{
	public interface CityEventsHandler
	{
	      void onFireStartEvent(int x, int y, int size);
	      void onBulldozeEvent(int x, int y, int size);
	      void onAnimateEvent(int x, int y, int size);
	      /// <summary>
	      /// These six share one shape: a source point followed by a destination point.
	      /// </summary>
	      void onFood(int fromx, int fromy, int tox, int toy);
	      void onJob(int fromx, int fromy, int tox, int toy);
	      void onCoal(int fromx, int fromy, int tox, int toy);
	      void onGoods(int fromx, int fromy, int tox, int toy);
	      void onOre(int fromx, int fromy, int tox, int toy);
	      void onSteel(int fromx, int fromy, int tox, int toy);
	}

}
