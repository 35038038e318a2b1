/*
 * Drives one placed city asset in Unity and maps city tiles to asset paths. Each instance keeps
 * its asset's scale so that flatten and sharpen can squash the z axis and then restore it. It
 * spins a rotor and toggles a particle object only while hud is set or city.running is true. The
 * static getAsset reads a tile's group and type from engine.City's map and returns a
 * slash-separated path. Road and track tiles go through getTransportType, which turns the four-bit
 * neighbour mask from transportMask into an l/u/r/d suffix.
 */
using UnityEngine;

public class AssetScript : MonoBehaviour {
    public CityScript city;
    public int group;
    public int type;
    public int size;
    public int x;
    public int y;
    public GameObject root;
    public GameObject ground;
    public GameObject asset;
    public GameObject particule;
    public GameObject rotor;
    public Vector3 rotorAxe;
    public float rotate = 1.0f;
    /// <summary>
    /// Scale of asset captured in Start; sharpen restores it, and flatten keeps its x and y.
    /// </summary>
    Vector3 originalScale;
    /// <summary>
    /// Z scale set by flatten, so a scale of (1, 1, 1) becomes (1, 1, 0.1).
    /// </summary>
    const float flatenScale = 0.1f;
    /// <summary>
    /// Set by Start. Until then flatten and sharpen only change the flags, because originalScale is
    /// not yet known.
    /// </summary>
    public bool started;
    /// <summary>
    /// Kept opposite to sharpened by flatten and sharpen. Start re-applies whichever flag was set
    /// beforehand.
    /// </summary>
    public bool flattened;
    public bool sharpened;
    public bool fire;
    /// <summary>
    /// When true, the rotor and particule animate whatever the value of city.running.
    /// </summary>
    public bool hud;

    void Start() {
        started = true;

        if (asset) {
            // Captured before the pending flatten below, so originalScale holds the unflattened
            // size that sharpen returns to.
            originalScale = asset.transform.localScale;
        }

        // If both flags were set directly as public fields, flatten runs first and sharpen then
        // wins, leaving sharpened true.
        if (flattened) {
            flatten();
        }

        if (sharpened) {
            sharpen();
        }

        // With neither a rotor nor a particle object, Update has nothing to do, so the component
        // is disabled to skip it each frame.
        if (!rotor && !particule) {
            this.enabled = false;
        }
    }

    void Update() {
        if (rotor) {
            // Rotates by rotate degrees each frame about rotorAxe in local space, so the speed
            // depends on frame rate.
            if (hud || city.running) {
                rotor.transform.Rotate(rotorAxe, rotate);
            } else {
                // When stopped, the rotor snaps back to its rest orientation instead of pausing
                // mid-turn.
                rotor.transform.localRotation = Quaternion.identity;
            }
        }

        if (particule) {
            // Shown only under the same condition that spins the rotor.
            particule.SetActive(hud || city.running);
        }
    }

    public void flatten() {
        // Without an asset nothing changes, not even the flags.
        if (asset) {
            if (started) {
                // Only z is squashed; x and y come from originalScale, not from the current scale.
                asset.transform.localScale = new Vector3(originalScale.x, originalScale.y, flatenScale);
            }
            flattened = true;
            sharpened = false;
        }
    }

    public void sharpen() {
        if (asset) {
            if (started) {
                // Puts back the full scale captured in Start, undoing any flatten.
                asset.transform.localScale = originalScale;
            }
            sharpened = true;
            flattened = false;
        }
    }

    /// <summary>
    /// Returns an asset path for the tile at x, y. Group selects the family and type selects a
    /// variant, with a fallback for each group when type matches no listed case. No asset is loaded
    /// here; only the path is built.
    /// </summary>
    public static string getAsset(engine.City city, int x, int y) {
        int group = city.map.group[x, y];
        int type = city.map.type[x, y];

        switch (group) {
            case 38: {
                return "residences/residence4";
            }
            case 39: {
                return "residences/residence5";
            }
            case 40: {
                return "residences/residence6";
            }
            case 4: {
                return "residences/residence";
            }
            case 36: {
                return "residences/residence2";
            }
            case 37: {
                return "residences/residence3";
            }
            case 6: {
                return "market";
            }
            case 26: {
                return "school";
            }
            case 13: {
                return "university";
            }
            case 41: {
                return "waterwell";
            }
            case 31: {
                return "stadium";
            }
            case 22: {
                return "hospital";
            }
            // For groups with a single listed type, that type gets the alternate path and every
            // other type gets the default. For example, group 14 with type 270 gives
            // commune/commune0.
            case 14: {
                switch (type) {
                    case 270: {
                        return "commune/commune0";
                    }
                }
                return "commune/commune";
            }
            case 29: {
                switch (type) {
                    case 210: {
                        return "pottery/pottery0";
                    }
                }
                return "pottery/pottery";
            }
            // Here the listed type 202 gets the unsuffixed path, and every other type gets
            // blacksmith1.
            case 27: {
                switch (type) {
                    case 202: {
                        return "blacksmith/blacksmith";
                    }
                }
                return "blacksmith/blacksmith1";
            }
            case 12: {
                switch (type) {
                    case 315: {
                        return "industry/industry0";
                    }
                }
                return "industry/industry1";
            }
            case 28: {
                switch (type) {
                    case 162: {
                        return "mill/mill";
                    }
                }
                return "mill/mill1";
            }
            // Farm types come in runs of three after 332. For example, type 340 falls in 339 to
            // 341 and yields farm/farm3, while unlisted types yield farm1.
            case 5: {
                switch (type) {
                    case 332: {
                        return "farm/farm0";
                    }
                    case 333:
                    case 334:
                    case 335: {
                        return "farm/farm1";
                    }
                    case 336:
                    case 337:
                    case 338: {
                        return "farm/farm2";
                    }
                    case 339:
                    case 340:
                    case 341: {
                        return "farm/farm3";
                    }
                    case 342:
                    case 343:
                    case 344: {
                        return "farm/farm4";
                    }
                    case 345:
                    case 346:
                    case 347: {
                        return "farm/farm5";
                    }
                }
                return "farm/farm1";
            }
            // Types 260 and 268 and any unlisted type all give tips0.
            case 16: {
                switch (type) {
                    case 261:
                    case 262: {
                        return "tips/tips1";
                    }
                    case 263:
                    case 264: {
                        return "tips/tips2";
                    }
                    case 265:
                    case 266: {
                        return "tips/tips3";
                    }
                    case 267: {
                        return "tips/tips4";
                    }
                    case 260:
                    case 268: {
                        return "tips/tips0";
                    }
                }
                return "tips/tips0";
            }
            case 42: {
                // A coal_reserve above zero picks the coal-bearing variant; zero or below gives
                // plain sand.
                if (city.map.info[x, y].coal_reserve > 0) {
                    return "land/sandcoal";
                }
                return "land/sand";
            }
            case 43: {
                // rand() is drawn on every call, so the same tile can map to a different tree
                // variant each time. The _1 variant is chosen when the value is a multiple of 5.
                return "land/tree1_" + (engine.Util.rand() % 5 == 0 ? "1" : "0");
            }
            case 44: {
                return "land/tree2_" + (engine.Util.rand() % 5 == 0 ? "1" : "0");
            }
            case 45: {
                return "land/tree3_" + (engine.Util.rand() % 5 == 0 ? "1" : "0");
            }
            // Types 146 and 153 share oremine2, and unlisted types fall back to the base path
            // shared with 150.
            case 15: {
                switch (type) {
                    case 150: {
                        return "oremine/oremine";
                    }
                    case 151:
                    case 152: {
                        return "oremine/oremine1";
                    }
                    case 146:
                    case 153: {
                        return "oremine/oremine2";
                    }
                    case 147:
                    case 148: {
                        return "oremine/oremine3";
                    }
                    case 149: {
                        return "oremine/oremine4";
                    }
                }
                return "oremine/oremine";
            }
            case 8: {
                switch (type) {
                    case 100: {
                        return "coalmine/coalmine";
                    }
                }
                return "coalmine/coalmine1";
            }
            // Water suffixes come straight from the stored type, not from the neighbours. For
            // example, type 232 gives water/water_lud.
            case 21: {
                switch (type) {
                    case 236: {
                        return "water/water_lurd";
                    }
                    case 234: {
                        return "water/water_lrd";
                    }
                    case 235: {
                        return "water/water_urd";
                    }
                    case 233: {
                        return "water/water_lur";
                    }
                    case 232: {
                        return "water/water_lud";
                    }
                    case 230: {
                        return "water/water_ld";
                    }
                    case 228: {
                        return "water/water_lu";
                    }
                    case 229: {
                        return "water/water_ur";
                    }
                    case 231: {
                        return "water/water_rd";
                    }
                    case 227: {
                        return "water/water_ud";
                    }
                    case 226: {
                        return "water/water_lr";
                    }
                    case 222: {
                        return "water/water_u";
                    }
                    case 225: {
                        return "water/water_l";
                    }
                    case 224: {
                        return "water/water_d";
                    }
                    case 223: {
                        return "water/water_r";
                    }
                }
                return "water/water";
            }
            // Listed track types get a suffix from the current neighbour mask, and bridge types do
            // the same under the bridge prefix. Any other type falls back to the four-way piece.
            case 7: {
                switch (type) {
                    case 80:
                    case 81:
                    case 82:
                    case 83:
                    case 84:
                    case 85:
                    case 86:
                    case 87:
                    case 88:
                    case 89:
                    case 90: {
                        return getTrack(city, x, y);
                    }
                    case 369:
                    case 370:
                    case 371:
                    case 372:
                    case 373:
                    case 374:
                    case 375:
                    case 376: {
                        return getTrackBridge(city, x, y);
                    }
                }
                return "track/track_lurd";
            }
            // Group 46 is always drawn as a track bridge, whatever its type.
            case 46: {
                return getTrackBridge(city, x, y);
            }
            case 11: {
                switch (type) {
                    case 130:
                    case 131:
                    case 132:
                    case 133:
                    case 134:
                    case 135:
                    case 136:
                    case 137:
                    case 138:
                    case 139:
                    case 140: {
                        return getRoad(city, x, y);
                    }
                    case 381:
                    case 382:
                    case 383:
                    case 384:
                    case 385:
                    case 386:
                    case 387:
                    case 388:
                    case 389:
                    case 390: {
                        return getRoadBridge(city, x, y);
                    }
                }
                return "road/road_lurd";
            }
            // Group 47 is always drawn as a road bridge, whatever its type.
            case 47: {
                return getRoadBridge(city, x, y);
            }
            case 30: {
                switch (type) {
                    case 250: {
                        return "firestation/firestation";
                    }
                    case 251:
                    case 252:
                    case 253: {
                        return "firestation/firestation1";
                    }
                    case 254:
                    case 255:
                    case 256: {
                        return "firestation/firestation2";
                    }
                    case 257:
                    case 258:
                    case 259: {
                        return "firestation/firestation3";
                    }
                }
                return "firestation/firestation";
            }
            case 34: {
                return "fire/fire";
            }
            case 32: {
                return "fire/burnt";
            }
            case 17: {
                return "port";
            }
            case 19: {
                return "land/park";
            }
            case 24: {
                return "windmill";
            }
            // Unlisted monument types fall back to grass rather than to a monument path.
            case 25: {
                switch (type) {
                    case 93:
                        return "monument/monument0";
                    case 94:
                        return "monument/monument1";
                    case 95:
                        return "monument/monument2";
                    case 96:
                        return "monument/monument3";
                    case 97:
                        return "monument/monument4";
                    case 98:
                        return "monument/monument5";
                }
                return "land/grass";
            }
            // Any group not listed above becomes coal or grass according to coal_reserve.
            default: {
                if (city.map.info[x, y].coal_reserve > 0) {
                    return "land/coal";
                }
                return "land/grass";
            }
        }
    }

    /// <summary>
    /// The four helpers share getTransportType, so they pick the same suffix for the same
    /// neighbours. For example, a road with neighbours at x - 1 and y - 1 gives road/road_ld.
    /// </summary>
    private static string getTrack(engine.City city, int x, int y) {
        return "track/track" + getTransportType(city, x, y);
    }

    private static string getTrackBridge(engine.City city, int x, int y) {
        return "track/track_bridge" + getTransportType(city, x, y);
    }

    private static string getRoad(engine.City city, int x, int y) {
        return "road/road" + getTransportType(city, x, y);
    }

    private static string getRoadBridge(engine.City city, int x, int y) {
        return "road/road_bridge" + getTransportType(city, x, y);
    }

    /// <summary>
    /// Maps the mask to a suffix: bit 1 is l (x - 1), 2 is u (y + 1), 4 is r (x + 1) and 8 is d (y
    /// - 1). Masks with two or more bits name exactly those sides, so 13 = 1 + 4 + 8 gives _lrd. A
    /// single neighbour is drawn as a straight piece through it, so 1 and 4 give _lr, and 2 and 8
    /// give _ud.
    /// </summary>
    private static string getTransportType(engine.City city, int x, int y) {
        switch(transportMask(city, x, y)) {
            case 15: {
                return "_lurd";
            }
            case 7: {
                return "_lur";
            }
            case 14: {
                return "_urd";
            }
            case 13: {
                return "_lrd";
            }
            case 11: {
                return "_lud";
            }
            case 1:
            case 4:
            case 5: {
                return "_lr";
            }
            case 2:
            case 8:
            case 10: {
                return "_ud";
            }
            case 6: {
                return "_ur";
            }
            case 12: {
                return "_rd";
            }
            case 9: {
                return "_ld";
            }
            case 3: {
                return "_lu";
            }
        }
        // All fifteen masks from 1 to 15 are matched above, so this is reached only for mask 0, a
        // tile with no neighbours, which is drawn as a horizontal straight.
        return "_lr";
    }

    /// <summary>
    /// A side counts when engine.Transport reports its neighbour as transport or transportable. The
    /// bits are not in l-r-u-d order: y + 1 sets 2 and y - 1 sets 8.
    /// </summary>
    private static uint transportMask(engine.City city, int x, int y) {
        uint result = 0;
        if (engine.Transport.XY_IS_TRANSPORT(city, x - 1, y)
            || engine.Transport.XY_IS_TRANSPORTABLE(city, x - 1, y)) {
            result |= 1;
        }
        if (engine.Transport.XY_IS_TRANSPORT(city, x + 1, y)
            || engine.Transport.XY_IS_TRANSPORTABLE(city, x + 1, y)) {
            result |= 4;
        }
        if (engine.Transport.XY_IS_TRANSPORT(city, x, y - 1)
            || engine.Transport.XY_IS_TRANSPORTABLE(city, x, y - 1)) {
            result |= 8;
        }
        if (engine.Transport.XY_IS_TRANSPORT(city, x, y + 1)
            || engine.Transport.XY_IS_TRANSPORTABLE(city, x, y + 1)) {
            result |= 2;
        }
        return result;
    }
}
