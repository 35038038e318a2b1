using System;

namespace engine
{
	public class InitGame {
		// A new city: land with a river, desert, trees and reserves; random false gives the same map every time.
		public static City new_city(bool random) {
			Random r = random ? new Random() : new Random(1975);
			City city = new City();
			city.total_money = 50000;
			Map map = city.map;
			// a river from one edge to the other by a random walk
			bool across = r.Next(2) == 0;
			int p = 8 + r.Next(24);
			for (int t = 0; t < Map.SIZE; t++) {
				int next = Math.Clamp(p + r.Next(3) - 1, 3, Map.SIZE - 5);
				int last = Math.Max(p, next) + r.Next(2);
				for (int q = Math.Min(p, next); q <= last; q++) {
					map.group[across ? t : q, across ? q : t] = 21;
				}
				p = next;
			}
			for (int n = 3 + r.Next(3); n > 0; n--) {
				int cx = r.Next(Map.SIZE), cy = r.Next(Map.SIZE), rad = 1 + r.Next(2);
				for (int x = cx - rad; x <= cx + rad; x++) {
					for (int y = cy - rad; y <= cy + rad; y++) {
						if (Map.on_map(x, y) && map.group[x, y] == 0) set(map, x, y, 42);
					}
				}
			}
			for (int x = 0; x < Map.SIZE; x++) {
				for (int y = 0; y < Map.SIZE; y++) {
					if (map.group[x, y] == 21) {
						MapEdit.update_water(map, x, y);
						continue;
					}
					if (map.group[x, y] == 0 && r.Next(4) == 0) set(map, x, y, 43 + r.Next(3));
					map.info[x, y].ore_reserve = 500;
					if (r.Next(100) < 15) map.info[x, y].coal_reserve = 2000;
				}
			}
			return city;
		}

		// desert and trees: groups 42..45 are types 2..5
		private static void set(Map map, int x, int y, int g) {
			map.group[x, y] = g;
			map.type[x, y] = g - 40;
		}
	}
}
