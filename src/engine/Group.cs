namespace engine
{
	public class Group {
		public string name;
		public int size;
		// tech * 1000 is the tech_level needed
		public int tech;
		public int cost;
		public int first_type;
		public int last_type;

		public static Group[] main_groups = new Group[48];

		static Group() {
			add(0, "Bare land", 1, 0, 0, 1, 1);
			add(1, "Bulldozer", 1, 0, 100, 0, 0);
			add(4, "Residential LL", 2, 0, 1000, 61, 61);
			add(36, "Residential ML", 2, 0, 2000, 62, 62);
			add(37, "Residential HL", 2, 1, 3000, 63, 63);
			add(38, "Residential LH", 2, 5, 4000, 64, 64);
			add(39, "Residential MH", 2, 6, 5000, 65, 65);
			add(40, "Residential HH", 2, 8, 6000, 66, 66);
			add(5, "Farm", 3, 0, 2000, 332, 347);
			add(6, "Market", 2, 0, 1500, 72, 72);
			add(7, "Track", 1, 0, 50, 80, 90);
			add(8, "Coal mine", 2, 2, 5000, 100, 101);
			add(11, "Road", 1, 1, 100, 130, 140);
			add(12, "Lt. Industry", 3, 4, 8000, 315, 316);
			add(13, "University", 3, 2, 8000, 53, 53);
			add(14, "Commune", 3, 0, 500, 270, 271);
			add(15, "Ore mine", 3, 1, 4000, 146, 153);
			add(16, "Rubbish tip", 3, 0, 1000, 260, 268);
			add(17, "Port", 4, 3, 10000, 161, 161);
			add(19, "Park", 1, 0, 200, 92, 92);
			add(21, "Water", 1, 0, 300, 221, 236);
			add(22, "Health", 2, 2, 4000, 155, 155);
			add(24, "Windmill", 2, 3, 3000, 190, 190);
			add(25, "Monument", 2, 0, 2000, 93, 98);
			add(26, "School", 2, 0, 2500, 156, 156);
			add(27, "Blacksmith", 2, 1, 2500, 202, 203);
			add(28, "Mill", 2, 1, 2500, 162, 163);
			add(29, "Pottery", 2, 0, 1500, 210, 211);
			add(30, "Fire station", 2, 1, 3000, 250, 259);
			add(31, "Sports field", 3, 2, 3000, 240, 240);
			add(32, "Burnt land", 1, 0, 0, 7, 7);
			add(34, "Fire", 1, 0, 0, 6, 6);
			add(35, "Covered", 1, 0, 0, 8, 8);
			add(41, "Water well", 1, 0, 300, 238, 238);
			add(42, "Desert", 1, 0, 0, 2, 2);
			add(43, "Trees", 1, 0, 0, 3, 3);
			add(44, "Trees", 1, 0, 0, 4, 4);
			add(45, "Trees", 1, 0, 0, 5, 5);
			add(46, "Track bridge", 1, 0, 50, 369, 376);
			add(47, "Road bridge", 1, 1, 100, 381, 390);
		}

		private static void add(int g, string name, int size, int tech, int cost, int first, int last) {
			main_groups[g] = new Group { name = name, size = size, tech = tech, cost = cost, first_type = first, last_type = last };
		}

		public static int get_group_of_type(int type) {
			for (int g = 0; g < main_groups.Length; g++) {
				if (main_groups[g] != null && type >= main_groups[g].first_type && type <= main_groups[g].last_type) {
					return g;
				}
			}
			return -1;
		}

		// Land, water, transport, fire and covered cells are not buildings.
		public static bool is_building(int g) {
			return g > 0 && g != 7 && g != 11 && g != 21 && g != 32 && g != 34 && g != 35 && g < 42;
		}

		public static bool is_free_land(int g) {
			return g == 0 || g >= 42 && g <= 45;
		}
	}

	public class Transport {
		public static bool XY_IS_TRANSPORT(City city, int x, int y) {
			if (!Map.on_map(x, y)) return false;
			int g = city.map.group[x, y];
			return g == 7 || g == 11 || g == 46 || g == 47;
		}

		// A building that trades through a market.
		public static bool XY_IS_TRANSPORTABLE(City city, int x, int y) {
			return Map.on_map(x, y) && Engine.trades(city.map.group[x, y]);
		}
	}
}
