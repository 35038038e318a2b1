using System;

namespace engine
{
	[Serializable]
	public class City {
		public Map map = new Map();
		public long real_time;
		public long total_time;
		public int population;
		public int tech_level;
		public long total_money;
		public int numof_markets;
		public Stats stats = new Stats();
		[NonSerialized] public CityEventsHandler handler;

		public void setEventHandler(CityEventsHandler h) {
			this.handler = h;
		}
	}

	// All 40x40, indexed [x, y].
	[Serializable]
	public class Map {
		public const int SIZE = 40;
		public int[,] group = new int[SIZE, SIZE];
		public int[,] type = new int[SIZE, SIZE];
		public MapInfo[,] info = new MapInfo[SIZE, SIZE];

		public Map() {
			for (int x = 0; x < SIZE; x++) {
				for (int y = 0; y < SIZE; y++) {
					this.type[x, y] = 1;
					this.info[x, y] = new MapInfo();
				}
			}
		}

		public static bool on_map(int x, int y) {
			return x >= 0 && y >= 0 && x < SIZE && y < SIZE;
		}
	}

	[Serializable]
	public class MapInfo {
		public int population;
		public int coal_reserve;
		public int ore_reserve;
		public int worked;
		// a tip's waste, a fire's start tick
		public int store;
		// a market's food, jobs, goods, ore, steel, coal, waste
		public int[] stock;
	}

	// Sums of the markets' stocks.
	[Serializable]
	public class Stats {
		public long tfood_in_markets, tjobs_in_markets, tgoods_in_markets, tore_in_markets,
			tsteel_in_markets, tcoal_in_markets, twaste_in_markets;
	}
}
