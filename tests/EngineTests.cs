/*
 * Exercises the engine directly, with no UI: map edits go through MapEdit.editMap, the simulation
 * runs through Engine.do_time_step, and a city reports events to a registered handler. The helpers
 * build a city with its interior cleared to bare land and then place four buildings on it. Each
 * test builds its own city, so no state is shared between tests. Refusals come back as
 * MessageByException, and the tests match on the text of its message.
 */
using System;
using System.Collections.Generic;
using engine;
using Xunit;

public class EngineTests {
	/// <summary>
	/// Stores each kind of callback it receives as a name in a set, so a test can check that a kind
	/// arrived at least once, whatever the count or order; the coal, goods, ore and steel callbacks
	/// are ignored.
	/// </summary>
	class Recorder : CityEventsHandler {
		public HashSet<string> seen = new HashSet<string>();
		public void onFireStartEvent(int x, int y, int size) { seen.Add("fire"); }
		public void onBulldozeEvent(int x, int y, int size) { seen.Add("bulldoze"); }
		public void onAnimateEvent(int x, int y, int size) { seen.Add("animate"); }
		public void onFood(int fx, int fy, int tx, int ty) { seen.Add("food"); }
		public void onJob(int fx, int fy, int tx, int ty) { seen.Add("job"); }
		public void onCoal(int fx, int fy, int tx, int ty) { }
		public void onGoods(int fx, int fy, int tx, int ty) { }
		public void onOre(int fx, int fy, int tx, int ty) { }
		public void onSteel(int fx, int fy, int tx, int ty) { }
	}

	// A new city with its interior cleared to bare land.
	static City bare_city() {
		City city = InitGame.new_city(false);
		// Only 1 to 38 on each axis is cleared, so the outer row and column on every side keep
		// what new_city put there.
		for (int x = 1; x < 39; x++) {
			for (int y = 1; y < 39; y++) {
				city.map.group[x, y] = 0;
				city.map.type[x, y] = 1;
			}
		}
		return city;
	}

	// Market, farm, residence and a fire station with a month of jobs in the market.
	static City farm_town() {
		City city = bare_city();
		// 1000 is the figure quoted in the tech refusal that build_bulldoze_and_refusals checks.
		city.tech_level = 1000;
		MapEdit.editMap(city, 5, 5, 72);
		MapEdit.editMap(city, 8, 5, 332);
		MapEdit.editMap(city, 5, 8, 61);
		MapEdit.editMap(city, 8, 8, 250);
		// The jobs sit in the info of corner cell 5,5, and farm_feeds_a_growing_population later
		// expects tjobs_in_markets to rise above this 2000.
		city.map.info[5, 5].stock[Engine.JOBS] = 2000;
		return city;
	}

	static void refused(City city, int x, int y, int type, string reason) {
		// Asserts that the edit throws, not that it returns false, and that the message contains
		// the given fragment.
		var e = Assert.Throws<MessageByException>(() => MapEdit.editMap(city, x, y, type));
		Assert.Contains(reason, e.Message);
	}

	[Fact]
	public void build_bulldoze_and_refusals() {
		City city = bare_city();
		Assert.True(MapEdit.editMap(city, 2, 2, 332));
		Assert.Equal(48000, city.total_money);
		Assert.Equal(5, city.map.group[2, 2]);
		// Building at 2,2 covers 2..4 on both axes: the corner gets group 5 and the far cell 4,4
		// gets 35. Bulldozing at 2,2 later clears 4,4 as well.
		Assert.Equal(35, city.map.group[4, 4]);
		refused(city, 0, 5, 72, "edge");
		refused(city, 38, 5, 72, "edge");
		refused(city, 10, 10, 130, "tech level 1000");
		refused(city, 3, 3, 72, "not free");
		// Group 21 is set by hand, so bulldozing with type 0 is refused with a water message;
		// building type 80 on the same cell then succeeds.
		city.map.group[10, 10] = 21;
		refused(city, 10, 10, 0, "Water can't be bulldozed");
		Assert.True(MapEdit.editMap(city, 10, 10, 80));
		Assert.Equal(46, city.map.group[10, 10]);
		Assert.Equal(369, city.map.type[10, 10]);
		Assert.True(MapEdit.editMap(city, 2, 2, 0));
		Assert.Equal(0, city.map.group[4, 4]);
		// A second bulldoze of the now bare corner returns false rather than throwing.
		Assert.False(MapEdit.editMap(city, 2, 2, 0));
		city.total_money = 10;
		refused(city, 2, 2, 72, "Not enough money");
	}

	[Fact]
	public void farm_feeds_a_growing_population() {
		City city = farm_town();
		for (int i = 0; i < 500; i++) Engine.do_time_step(city);
		Assert.Equal(50, city.population);
		Assert.True(city.stats.tfood_in_markets > 0);
		Assert.True(city.stats.tjobs_in_markets > 2000);
		Assert.Equal(1, city.numof_markets);
	}

	[Fact]
	public void month_events_and_fires() {
		City city = farm_town();
		Recorder rec = new Recorder();
		city.setEventHandler(rec);
		// parks out of the fire station's reach
		city.total_money = 1000000;
		for (int x = 20; x < 38; x++) {
			for (int y = 20; y < 38; y++) MapEdit.editMap(city, x, y, 92);
		}
		// Runs at least two batches of 100 steps and stops once a fire has been seen, with at most
		// 100 batches, that is 10000 steps.
		for (int month = 0; month < 100 && (month < 2 || !rec.seen.Contains("fire")); month++) {
			for (int i = 0; i < 100; i++) Engine.do_time_step(city);
		}
		// Subset requires all four kinds to appear; bulldoze may or may not have appeared too.
		Assert.Subset(rec.seen, new HashSet<string> { "animate", "food", "job", "fire" });
	}

	[Fact]
	public void debt_at_year_end_throws() {
		City city = InitGame.new_city(false);
		city.total_money = -5;
		// One step from 1199 reaches the year-end check, where negative money throws.
		city.total_time = 1199;
		var e = Assert.Throws<MessageByException>(() => Engine.do_time_step(city));
		Assert.Contains("debt", e.Message);
	}
}
