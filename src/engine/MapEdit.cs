/*
 * Places and removes buildings on the city map, and keeps each water cell's type matching its
 * watery neighbours. editMap checks the group, the map edge, the tech level and the ground, and
 * only then charges the city. A refused edit therefore throws a MessageByException before money or
 * cells change. A building's anchor cell holds its group and type, while its other cells get group
 * 35, which bulldoze leaves alone. Building and bulldozing both end by re-typing nearby water and
 * telling the city's handler which square changed.
 */
namespace engine
{
	public class MapEdit {
		// water type by the mask of water neighbours: l = 1, u = 2, r = 4, d = 8
		private static readonly int[] water_types = { 221, 225, 222, 228, 223, 226, 229, 233, 224, 230, 227, 232, 231, 234, 235, 236 };

		// Builds type's group with (x, y) as its top-left anchor, or bulldozes (x, y) when type is 0.
		public static bool editMap(City city, int x, int y, int type) {
			if (type == 0) return bulldoze(city, x, y);
			Map map = city.map;
			int g = Group.get_group_of_type(type);
			if (g < 0) throw new MessageByException("Unknown building");
			Group group = Group.main_groups[g];
			int size = group.size;
			// The whole square must leave at least one cell of margin on every side: with size 2,
			// x may only run from 1 to SIZE - 3.
			if (x <= 0 || y <= 0 || x + size >= Map.SIZE || y + size >= Map.SIZE) {
				throw new MessageByException(group.name + " can't be built on the edge of the map");
			}
			if (group.tech * 1000 > city.tech_level) {
				throw new MessageByException(group.name + " needs tech level " + group.tech * 1000);
			}
			// A one-cell group 7 or 11 put on a water cell becomes a bridge. A bridge skips the
			// free-ground check and is stored as group 46 or 47.
			bool bridge = size == 1 && map.group[x, y] == 21 && (g == 7 || g == 11);
			for (int dx = 0; dx < size && !bridge; dx++) {
				for (int dy = 0; dy < size; dy++) {
					if (!Group.is_free_land(map.group[x + dx, y + dy])) {
						throw new MessageByException("The ground is not free for " + group.name + ": bulldoze it first");
					}
				}
			}
			pay(city, group.cost, group.name);
			for (int dx = 0; dx < size; dx++) {
				for (int dy = 0; dy < size; dy++) {
					clear(map, x + dx, y + dy, 35, 8);
				}
			}
			if (bridge) {
				g = g == 7 ? 46 : 47;
				type = g == 46 ? 369 : 381;
			}
			map.group[x, y] = g;
			map.type[x, y] = type;
			if (g == 6) map.info[x, y].stock = new int[7];
			if (g == 21 || bridge) update_water(map, x, y);
			event_bulldoze(city, x, y, size);
			return true;
		}

		private static bool bulldoze(City city, int x, int y) {
			Map map = city.map;
			int g = map.group[x, y];
			if (g == 21) throw new MessageByException("Water can't be bulldozed");
			// Cells of group 0 or 35 are left as they are and cost nothing, so only a building's
			// anchor cell can be bulldozed; false means nothing was done.
			if (g == 0 || g == 35) return false;
			pay(city, Group.main_groups[1].cost, "Bulldozing");
			int size = Group.main_groups[g].size;
			for (int dx = 0; dx < size; dx++) {
				for (int dy = 0; dy < size; dy++) {
					clear(map, x + dx, y + dy, 0, 1);
				}
			}
			// A bulldozed bridge goes back to water; its type is then set from its neighbours,
			// since clear left type 1.
			if (g == 46 || g == 47) {
				map.group[x, y] = 21;
				update_water(map, x, y);
			}
			event_bulldoze(city, x, y, size);
			return true;
		}

		private static void pay(City city, int cost, string what) {
			if (city.total_money < cost) {
				throw new MessageByException("Not enough money: " + what + " costs " + cost + ", the city has " + city.total_money);
			}
			city.total_money -= cost;
		}

		// Keeps the cell's reserves.
		private static void clear(Map map, int x, int y, int g, int type) {
			map.group[x, y] = g;
			map.type[x, y] = type;
			MapInfo info = map.info[x, y];
			info.population = 0;
			info.store = 0;
			info.worked = 0;
			info.stock = null;
		}

		private static bool is_water(Map map, int x, int y) {
			if (!Map.on_map(x, y)) return false;
			int g = map.group[x, y];
			return g == 21 || g == 46 || g == 47;
		}

		private static void set_water_type(Map map, int x, int y) {
			if (!Map.on_map(x, y) || map.group[x, y] != 21) return;
			// Bridges count as water for a neighbour's mask. For example, water only on the left
			// and right gives mask 1 | 4 = 5 and type water_types[5] = 226.
			int mask = (is_water(map, x - 1, y) ? 1 : 0) | (is_water(map, x, y + 1) ? 2 : 0)
				| (is_water(map, x + 1, y) ? 4 : 0) | (is_water(map, x, y - 1) ? 8 : 0);
			map.type[x, y] = water_types[mask];
		}

		// Sets the water types of (x, y) and of its 4 neighbours.
		public static void update_water(Map map, int x, int y) {
			set_water_type(map, x, y);
			set_water_type(map, x - 1, y);
			set_water_type(map, x + 1, y);
			set_water_type(map, x, y - 1);
			set_water_type(map, x, y + 1);
		}

		private static void event_bulldoze(City city, int x, int y, int size) {
			if (city.handler != null) city.handler.onBulldozeEvent(x, y, size);
		}
	}
}
