/*
 * Runs a city-builder scene: it holds the simulated City, builds a grid of 3D assets from the city
 * map, and lets the player select cells, build, raze, save and load. Start places the camera,
 * hooks up touch input and starts two coroutines. LoadCityCoroutine restores or creates the city
 * and rebuilds the grid, and runCoroutine steps the engine while the city is running. The event
 * methods, registered through setEventHandler, swap assets in the shared grid. The hovered cell
 * and dockyardSize, both set on tap, decide which build buttons are allowed, and the loading and
 * saving flags pause simulation, input and most of Update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Lean;
using engine;
using System;
using System.IO;

public partial class CityScript : MonoBehaviour, CityEventsHandler {
		
	// state of the city
	[NonSerialized] public City city;

	// UI elemets
	public CityUI cityPanel;
	public ButtonScript buttonsPanel;
	public PopupScript popupPanel;

	/// <summary>
	/// Indexed by the month value in cityPanel.data (0 to 11) when the title line is built in
	/// updateCityInfo.
	/// </summary>
	private readonly string[] monthes = new string[] {"Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};

	// grid for cell assets
	private AssetScript[,] grid;

	// control vars
	private bool toggledMap = true;
	private bool toggleMusic = true;

	/// <summary>
	/// While true, runCoroutine advances the engine and Update spins the city. While false, the
	/// city snaps back to its starting rotation.
	/// </summary>
	public bool running = true;
	/// <summary>
	/// Selects what a drag does: true orbits the camera around the map centre, false pans the
	/// camera.
	/// </summary>
	public bool rotating = true;

	/// <summary>
	/// While either flag is set, Update only shows a system popup, and taps, drags and simulation
	/// steps are ignored.
	/// </summary>
	public bool loading = false;
	public bool saving = false;
		
	// control some state 
	private bool animating = false;
	/// <summary>
	/// Offset in milliseconds that lets the city's real_time continue from its saved value even
	/// though Unity time restarts at zero.
	/// </summary>
	private long cityLoadTime = 0;

	// vars to rotate everything
	public float rotate = 0.5f;
	private Quaternion original_rotation;

	// control UI interaction
	private AssetScript hovered;
	/// <summary>
	/// The previously selected asset. Event handlers move this reference to a replacement asset
	/// whenever they rebuild the asset it points to.
	/// </summary>
	private AssetScript oldHovered;

	private bool screenOrientationPortrait;
	/// <summary>
	/// Set when a popup or menu button handles a tap, so OnFingerTap can ignore that same tap
	/// instead of treating it as a map selection.
	/// </summary>
	private bool userTapedButton = false;

	private GameObject dockyard;
	/// <summary>
	/// Size of the largest square that can be built at the selected cell (1 to 4), or -1 when there
	/// is no dockyard.
	/// </summary>
	private int dockyardSize = -1;
	private int dockyardX;
	private int dockyardY;

	private string dataPath;

	private Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();
	private Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();

  private AudioSource fxAudioSOurce;

  private GameObject origin;

	private WWWManager wwwManager;

	/// <summary>
	/// Tuning for the cubes that onStuff throws between cells: lifetime in seconds, forces, body
	/// mass, and how many transfers are skipped between cubes.
	/// </summary>
	public float timeToDie = 4f;
	public float power = 1000f;
	public float gravityFactor = 500f;
	public float mass = 100f;
	public int freq = 500;
	private int stuffCount = 0;

	// Use this for initialization
	void Start () {
		// init anything
    	this.wwwManager = new WWWManager();
		
		// Kept so Update can restore this rotation when the simulation is paused.
		this.original_rotation = this.transform.localRotation;
    this.origin = new GameObject();
    // The pivot sits at map cell (21, 21). The camera looks at it and orbits around it, and every
    // dock is parented under it.
    this.origin.transform.position = this.getPosition(21, 21, 1);
    // the map hangs under the city object, so it turns with it while the city runs
    this.origin.transform.SetParent(this.transform, true);
    Camera.main.transform.position = new Vector3(0, 20, 0);
    
    Camera.main.transform.LookAt(this.origin.transform);

    this.dataPath = Application.persistentDataPath;

		// set touch mgmt
		LeanTouch.OnFingerTap = OnFingerTap;
		LeanTouch.OnDrag = OnDrag;

		// Read once at start and not updated later.
		this.screenOrientationPortrait = Screen.width < Screen.height;
        // load previous city
		StartCoroutine(LoadCityCoroutine(false));

      // start run coroutine
      StartCoroutine(runCoroutine());

      // audio source fo fx
      this.fxAudioSOurce = gameObject.AddComponent<AudioSource>();

      // Whatever Light component is on this object is dimmed to half intensity.
      GetComponent<Light>().intensity = 0.5f;
  }

  /// <summary>
  /// Saves whenever the app is sent to the background, because a paused mobile app may be closed
  /// without OnApplicationQuit running.
  /// </summary>
  void OnApplicationPause(bool paused) {
    if (paused) {
      this.stopAndSave();
    }
  }

  void OnApplicationQuit() {
      this.stopAndSave();
  }

  /// <summary>
  /// Calls SaveCity directly instead of through the coroutine, so the save finishes before the
  /// pause or quit handler returns.
  /// </summary>
  public void stopAndSave() {
      SaveCity();
  }
 		
  // Update is called once per frame
	void Update () {
		
    // Button visibility is refreshed before the loading and saving checks, so it stays current
    // even while a popup covers the scene.
    this.updateButtons();

    if (this.loading) {
			// Called on every frame while loading, so the popup stays up until LoadCityCoroutine
			// clears the flag.
			this.showMessage("Loading...", PopupScript.PopupType.SYSTEM);
			return;
		}
		
    if (this.saving) {
			this.showMessage("Saving...", PopupScript.PopupType.SYSTEM);
			return;
		}

		this.updateCityInfo();

		// zoom
		if (Camera.main != null && LeanTouch.PinchScale > 0) {
			// A pinch scale above 1 shrinks the orthographic size and zooms in. For example, size
			// 10 with a pinch of 1.25 becomes 8, and the clamp keeps the result between 1 and 30.
			Camera.main.orthographicSize /= LeanTouch.PinchScale;
			Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize, 1f, 30f);
		}

		// change the hovered cell hight so that it appears
		this.updateHovered();

		// city is running
		if (this.running) {
      // make city rotate
      this.transform.Rotate(Vector3.up, this.rotate);
		} else {
			// stop city rotation
			this.transform.localRotation = original_rotation;
		}
	}
	
	/// <summary>
	/// Makes the selected asset bob vertically, and drops the dockyard once nothing is selected.
	/// </summary>
	void updateHovered() {
		// The height runs from 0 to 1 along 0.5 * (1 + sin(2πt)), so one full bob takes about a
		// second.
		if (this.hovered != null) {
			// animate the hovered cell hight so to show that it's selected
			this.hovered.transform.position = new Vector3(this.hovered.transform.position.x,
														  0.5f * (1f + Mathf.Sin(6.28f * Time.time)) * 1f,
														  this.hovered.transform.position.z);
		} else {
			// hide the dockyard if no cell is hovered
			if (this.dockyard) {
				Destroy(this.dockyard);
				// Resetting to -1 before the refresh turns the button borders back from green to
				// their plain or red look.
				this.dockyardSize = -1;
				this.checkTechLevelAndDockyardSize();
			}
		}
	}

	// control the drag to rotate the city
	public void OnDrag(Vector2 delta) {
        // A drag is ignored while any popup is open, so swipes on the popup do not move the
        // camera.
        if (this.loading || this.saving || this.popupPanel.type != PopupScript.PopupType.NONE) {
            return;
        }
        if (this.rotating) {
		    // rotate around the face
		    Camera.main.transform.RotateAround(this.origin.transform.position, Camera.main.transform.right, -LeanTouch.DragDelta.y);
		    // rotate around the up bottom
		    Camera.main.transform.RotateAround(this.origin.transform.position, Vector3.up, LeanTouch.DragDelta.x);
        } else {
            // In pan mode the drag is negated, so the view follows the finger.
            LeanTouch.MoveObject(Camera.main.transform, -LeanTouch.DragDelta, null);
        }
	}

  private float signof(float f) {
    return f == 0 ? 0 : (f > 0 ? 1 : -1);
  }

	// control the tap on the city to select the hovered cell
	public void OnFingerTap(LeanFinger finger) {
      
	  // Taps are dropped while loading or saving.
	  if (this.loading || this.saving) {
		  return;
	  }

      // This swallows exactly one tap after a button or popup has set the flag.
      if (this.userTapedButton) {
          this.userTapedButton = false;
          return;
      }

	  if (!finger.IsOverGui) {
		  // unhilight lastly hovered
		  AssetScript newone = this.getTouchedAsset();
        
		  // Before the selection changes, the old selection is put back to ground level so it does
		  // not stay raised where the bob left it.
		  if (this.hovered != newone && this.hovered != null) {
			  this.hovered.transform.position = new Vector3(this.hovered.transform.position.x, 0.0f, this.hovered.transform.position.z);
		  }
          
		  // Tapping the selected asset again deselects it: the asset is lowered and the new
		  // selection becomes null.
		  if (this.hovered && this.hovered == newone) {
			  newone.transform.position = new Vector3(newone.transform.position.x, 0.0f, newone.transform.position.z);
			  newone = null;
		  }
          
		  if (this.hovered) {
			  this.oldHovered = hovered;
		  }
          
		  this.hovered = newone;
		  
          // dockyard
          if (this.hovered) {
			  // The dockyard is worked out again for each new selection, and
			  // checkTechLevelAndDockyardSize then recolours the build buttons to match.
			  dockyardSize = this.getDockyard(this.hovered.x, this.hovered.y);
              this.checkTechLevelAndDockyardSize();

              // sound new build
              HelpScript.Help help = HelpScript.getHelp(Group.main_groups[this.hovered.group].name);
              if (help.sound != null) {
                  StartCoroutine(playSoundCoroutine(help.sound));
              }
		  }
      }
	}
    
	/// <summary>
	/// The raycast hits the BoxCollider on a dock made by fillGrid, and the AssetScript lives on
	/// that dock's first child, the instantiated model. Returns null when nothing is hit within
	/// 1000 units.
	/// </summary>
	private AssetScript getTouchedAsset() {
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 1000.0f)) {
            return hit.collider.transform.GetChild(0).GetComponent<AssetScript>();
        } else {
          return null;
        }
	}

	// build the assets grid
	private AssetScript[,] buildGrid() {
		// Replaces any previous array. clearGrid must run first, or the old dock objects stay in
		// the scene with nothing pointing to them.
		this.grid = new AssetScript[Map.SIZE, Map.SIZE];

		for (int y = 0; y < Map.SIZE; y++) {
			for (int x = 0; x < Map.SIZE; x++) {
				int group = this.city.map.group[x, y];
				// Cells whose group is 35 get no asset here.
				if (group == 35) continue;
				string asset = AssetScript.getAsset(this.city, x, y);
				// fillGrid writes the asset into every cell it covers. Later cells of a multi-cell
				// asset are then filled again by this loop only if their own group is not 35.
				this.fillGrid(x, y, asset);								
			}
		}
		
		return grid;
	}

	// clears the assets grid
	private void clearGrid() {
		if (this.grid == null) return;

		for (int y = 0; y < Map.SIZE; y++) {
			for (int x = 0; x < Map.SIZE; x++) {
				// Destroying root removes the dock, together with its collider and the model under
				// it.
				if (this.grid[y, x] != null) {
					Destroy(this.grid[y, x].root);
					this.grid[y, x] = null;
				}
			}
		}
	}

	/// <summary>
	/// Empties a size by size block whose corner is at (x, y). A multi-cell asset reached through
	/// any of its cells has its dock destroyed only once, because the first pass clears its
	/// entries.
	/// </summary>
	private void clearGrid(int x, int y, int size) {
		for (int dy = 0; dy < size; dy++) {
			for (int dx = 0; dx < size; dx++) {
				if (this.grid[x+dx, y+dy] != null) {
					Destroy(this.grid[x+dx, y+dy].root);
					this.grid[x+dx, y+dy] = null;
				}
			}
		}
	}
    
	// add an asset to the assets grid
	private AssetScript fillGrid(int atX, int atY, string asset) {
		
		// get group
		int group = this.city.map.group[atX, atY];

		// get type
		int type = this.city.map.type[atX, atY];

		// get size
		int size = Group.main_groups[group].size;

		// create the dock of the asset
		GameObject dock = new GameObject();

		// add collider to the root for mouse clicking
		BoxCollider collider = dock.AddComponent<BoxCollider>();
		// The dock's pivot sits at the asset's corner cell, and the centre offset (size - 2) / 2
		// on x and z moves the collider over the whole footprint. For size 3, that is (0.5, 0.5,
		// 0.5).
		collider.size = new Vector3(size, 1, size);
		switch (size) {
			case 1: collider.center = new Vector3(-0.5f, 0.5f, -0.5f); break;
			case 2: collider.center = new Vector3(0.0f, 0.5f, 0.0f); break;
			case 3: collider.center = new Vector3(0.5f, 0.5f, 0.5f); break;
			case 4: collider.center = new Vector3(1.0f, 0.5f, 1.0f); break;
		}
        
		// set the dock position
		dock.transform.position = this.getPosition(atX, atY, size);

        // set root as child
        dock.transform.SetParent(this.origin.transform, true);
        
		// instantiate the asset
		GameObject instance = GameObject.Instantiate(this.loadAsset<GameObject>(asset));
		instance.name = asset;
		instance.transform.parent = dock.transform;
		instance.transform.localPosition = Vector3.zero;
        
		// get the script
		AssetScript script = instance.GetComponent<AssetScript>();
        // The script keeps its dock so that clearing the grid can destroy the whole hierarchy from
        // the model side.
        script.root = dock;

		// set the valuables
		script.city = this;
		script.x = atX;
		script.y = atY;
		script.group = group;
		script.type = type;
		script.size = size;
        
		// place into the grid
		for (int y = 0; y < size; y++) {
			for (int x = 0; x < size; x++) {
				this.grid[x + atX, y + atY] = script;
			}
		}

		return script;
	}

	// events produced by the simulation
	public void onFireStartEvent(int x, int y, int size) {
		// A fire rebuilds the affected cells the same way a bulldoze does, so the burned asset
		// name from AssetScript.getAsset replaces the old model.
		StartCoroutine(playSoundCoroutine("sounds/FireStation3"));
		this.onBulldozeEvent(x, y, size);
	}
	
    /// <summary>
    /// Rebuilds the changed block and then the one-cell ring around it, because a neighbour's asset
    /// can depend on what sits next to it.
    /// </summary>
    public void onBulldozeEvent(int x, int y, int size) {
		clearGrid(x, y, size);
        
        var asset = AssetScript.getAsset(this.city, x, y);
		
        // main asset first
		var script = this.fillGrid(x, y, asset);
		if (script != null) {
			// The rebuilt main asset is always shown sharpened and becomes oldHovered, whatever
			// the map toggle is set to.
			script.sharpen();
			this.oldHovered = script;
		}
		
		// then cross assets
		for (int dy = -1; dy <= size; dy++) {
			for (int dx = -1; dx <= size; dx++) {
				if (dy == 0 && dx == 0) continue; // main asset already done
				// Cells past the far map edge are skipped.
				if ((x + dx) >= Map.SIZE || (y + dy) >= Map.SIZE) continue;
				// Neighbours that belong to a multi-cell asset are left alone, so only one-cell
				// assets are rebuilt.
				if (this.grid[x + dx, y + dy] && this.grid[x + dx, y + dy].size != 1) continue;
				if (this.grid[x + dx, y + dy]) {
					Destroy(this.grid[x + dx, y + dy].root);
				}
				asset = AssetScript.getAsset(this.city, x + dx, y + dy);
				script = this.fillGrid(x + dx, y + dy, asset);
                if (script != null && !this.toggledMap) {
					// New neighbours follow the whole-map toggle, so they stay flat while the map
					// is flattened.
					script.flatten();
				}
			}
		}
	}
	
    /// <summary>
    /// Starts the coroutine, which does all its work before its first yield, so the swap finishes
    /// within this call.
    /// </summary>
    public void onAnimateEvent(int x, int y, int size) {
		StartCoroutine(animateCoroutine(x, y, size));
	}
	
    public IEnumerator animateCoroutine(int x, int y, int size) {
		// The flag is set before the early exits and cleared on each of them, so runCoroutine is
		// never left blocked.
		this.animating = true;
        
		// get animatedasset
		AssetScript animated = this.grid[x, y];
        
		// not for burned asset
		if (animated.fire == true) {
			this.animating = false;
			yield break;
		}
        
		// if same asset do nothing
		var assetName = AssetScript.getAsset(this.city, x, y);
		// AssetScript.getAsset returns a prefab path, and fillGrid names each instance by that
		// path, so a matching name means the right model is already shown.
		if (assetName == animated.name) {
			this.animating = false;
			yield break;
		}
        
		// destroy the current asset
		clearGrid(x, y, size);
        
		// create a new one
		var asset = this.fillGrid(x, y, assetName);
		
		// change ole hovered if needed
		if (this.oldHovered == animated) {
			this.oldHovered = asset;
		}
        
		// change hovered if needed
		if (this.hovered == animated) {
			this.hovered = asset;
		}
        
		// inherit old attributes
		if (animated.flattened) {
			asset.flatten();
		}
        
		if (animated.sharpened) {
			asset.sharpen();
		}
        
  		updateHovered();
		this.animating = false;
    }

	// buttons menu
	public void onSimulate() {
		// Toggles between running and paused.
		this.setRunning(!this.running);
		StartCoroutine(playSoundCoroutine("sounds/Click"));
	}
	
	private void setRunning(bool status) {
		this.running = status;
	}
    
	/// <summary>
	/// Cancel and bulldoze are shown only while a cell is selected. Main menu and the rotate or
	/// translate button are shown only while none is.
	/// </summary>
	private void updateButtons() {
        this.cityPanel.startButton.gameObject.SetActive(!this.running);
        this.cityPanel.pauseButton.gameObject.SetActive(this.running);
        this.cityPanel.mainMenuButton.gameObject.SetActive(!this.hovered);
        this.cityPanel.rotateButton.gameObject.SetActive(!this.hovered && this.rotating);
        this.cityPanel.translateButton.gameObject.SetActive(!this.hovered && !this.rotating);
        this.cityPanel.buldozeButton.gameObject.SetActive(this.hovered);
        this.cityPanel.cancelButton.gameObject.SetActive(this.hovered);
	}

	public void onRaze() {
		// Type 0 is passed to MapEdit.editMap for the selected cell.
		EditMap(0);
		StartCoroutine(playSoundCoroutine("sounds/Raze3"));
    }

	/// <summary>
	/// Returns true only when MapEdit.editMap accepts the change. With no selection, a hint naming
	/// the group of the requested type is shown and false is returned.
	/// </summary>
	private bool EditMap(int type) {
		try {
			if (this.hovered != null) {
				return MapEdit.editMap(this.city, this.hovered.x, this.hovered.y, type);
            } else {
				int group = Group.get_group_of_type(type);
				string groupName = Group.main_groups[group].name;
				this.showMessage(String.Format("{0}:\n\nFirst select a square to build on map\nThen click on {0} button", groupName), PopupScript.PopupType.INFO);
				return false;
			}
		} catch (MessageByException e) {
            this.showMessage(e.Message, PopupScript.PopupType.INFO);
			return false;
		}
	}
	
	public void onToggleTrees() {
		StartCoroutine(playSoundCoroutine("sounds/WindowOpen"));
		// With a selection, only that asset is toggled and the map-wide flag stays as it is.
		if (this.hovered) {
			if (this.hovered.flattened) {
				this.hovered.sharpen();
			} else {
				this.hovered.flatten();
			}
		} else {
			this.toggledMap = !this.toggledMap;
			for (int y = 0; y < Map.SIZE; y++) {
				for (int x = 0; x < Map.SIZE; x++) {
					// The x and y check matches only the corner entry of each asset, so a
					// multi-cell asset is toggled once and not once for each cell it covers.
					if (this.grid[x, y] && this.grid[x, y].asset && this.grid[x, y].x == x && this.grid[x, y].y == y ) {
						// The selected asset stays sharpened even when the rest of the map is
						// flattened.
						if (this.toggledMap || this.grid[x, y] == this.hovered) {
							this.grid[x, y].sharpen();	
						} else {
							this.grid[x, y].flatten();
						}
					} 
				}
			}			
		}
	}
	
    public void onToggleRotate() {
        rotating = !rotating;
    }

	/// <summary>
	/// Runs for the lifetime of the component. It yields only when paused or after a 100-tick
	/// boundary, so steps between boundaries all run within a single frame.
	/// </summary>
	private IEnumerator runCoroutine() {
		while (true) {
  
          // copy unity time to city time but taking into account the load time
          if (this.running && !animating && !loading && !saving) {
			  // For example, a city saved at real_time 50000 and loaded at Time.time 3 s has
			  // cityLoadTime 47000, so at Time.time 10 s real_time is 57000.
			  this.city.real_time = (long)(cityLoadTime + Time.time * 1000);

			  // do engine simulation step
			  try {
				  Engine.do_time_step(this.city);
			  } catch (MessageByException e) {
                  this.showMessage(e.Message, PopupScript.PopupType.INFO);
			  }

			  // update city info
			  if (this.city.total_time % 100 == 0) {
				  this.fillCityInfo();
				  this.checkTechLevelAndDockyardSize();
                  yield return new WaitForSeconds(1);

                  if (this.city.total_time % 1000 == 0) {
                    StartCoroutine(pingCoroutine());
                  }

                  if (this.city.total_time % 1200 == 0) {
                    this.doScore();
                  }
			  }
          } else {
              // Waits one frame while paused, loading, saving or animating.
              yield return true;     
          }
		}
	}

    /// <summary>
    /// Drops any stored rank, requests the player record, and once that request reports back,
    /// submits a score whose handler stores the new rank.
    /// </summary>
    private void doPlayer() {
        if (PlayerPrefs.HasKey("cityRank")) {
            PlayerPrefs.DeleteKey("cityRank");
        }

        PlayerData playerData = new PlayerData();
        playerData.handler = (int rank) => {
            this.doScore();
        };

        StartCoroutine(this.wwwManager.player(playerData));
    }

    /// <summary>
    /// The city's population is sent as the score and its tech level as the role, under the stored
    /// or generated city name.
    /// </summary>
    private void doScore() {
        ScoreData scoreData = new ScoreData();
        scoreData.name = this.cityName();
        scoreData.score = this.city.population;
        scoreData.role = this.city.tech_level.ToString();
        scoreData.difficulty = 1;

        scoreData.handler = (int rank) => {
            PlayerPrefs.SetInt("cityRank", rank);
        };

        StartCoroutine(this.wwwManager.score(scoreData));  
    }

    private IEnumerator pingCoroutine() {
        // Sends a request carrying the escaped operating-system name and logs the reply text.
        WWW www = new WWW("http://stats-server.example/greencity/ping?os=" + WWW.EscapeURL(SystemInfo.operatingSystem));
        yield return www;
        
        Debug.Log(www.text);    
    }

    public void OnAdError(string error) {
        StartCoroutine(adsErrCoroutine(error));
    }

    private IEnumerator adsErrCoroutine(string error) {
        // Sends the ad error text and the operating-system name, both URL-escaped, and logs the
        // reply.
        WWW www = new WWW("http://stats-server.example/greencity/aderr?err=" + WWW.EscapeURL(error) + "&os=" + WWW.EscapeURL(SystemInfo.operatingSystem));
        yield return www;
        
        Debug.Log(www.text);    
    }

    private void fillCityInfo() {

      // With no markets, the stats are reset to a fresh CityStats, which also avoids dividing by
      // zero below.
      if (this.city.numof_markets == 0) {
        this.cityPanel.data = new CityStats();          
      } else {
        // update stats                
        this.cityPanel.data.setFood(this.city.stats.tfood_in_markets * 100 / this.city.numof_markets / (256 * 1024));
        this.cityPanel.data.setGoods(this.city.stats.tgoods_in_markets * 100 / this.city.numof_markets / (200 * 1024));
        this.cityPanel.data.setJobs(this.city.stats.tjobs_in_markets * 100 / this.city.numof_markets / (75 * 1024));
        this.cityPanel.data.setOre(this.city.stats.tore_in_markets * 100 / this.city.numof_markets / (128 * 1024));
        this.cityPanel.data.setSteel(this.city.stats.tsteel_in_markets * 100 / this.city.numof_markets / (4 * 1024));
        this.cityPanel.data.setCoal(this.city.stats.tcoal_in_markets * 100 / this.city.numof_markets / (8 * 1024));
        this.cityPanel.data.setWaste(this.city.stats.twaste_in_markets * 100 / this.city.numof_markets / (75 * 1024));
          
      }

      this.cityPanel.data.setPopulation(this.city.population);
      this.cityPanel.data.setTech(this.city.tech_level);
      // The city's total_time counts 1200 ticks per year and 100 per month. At total_time 2550,
      // the year is 2 and the month is (2550 - 2400) / 100 = 1, which is "Feb".
      this.cityPanel.data.setYear((int) (this.city.total_time / 1200));
      this.cityPanel.data.setMonth(((int) ((this.city.total_time - (this.cityPanel.data.getYear() * 100 * 12) )) / (100)));
    }
	
	// get position in local coordinates
	private Vector3 getPosition(int atX, int atY, int size) {
		return new Vector3(
			atX,
			0,
			atY
			);
	}
	
	// update infotext
	public void updateCityInfo() {
      // Rebuilt on every frame from cached stats, showing either the selected asset's details or
      // the city summary.
      this.cityPanel.clear();
		
        if (this.hovered) {
          this.cityPanel.fillAssetInfo(this.hovered, this.city);
        } else {
          // The month and year come from the stats cached by fillCityInfo, not from the live city.
          this.cityPanel.title.text = "City, " + this.monthes[cityPanel.data.getMonth()] + " " + cityPanel.data.getYear();

          this.cityPanel.setData(0, "Population", "" + cityPanel.data.getPopulation());
          this.cityPanel.setData(1, "Tech. Level", "" + cityPanel.data.getTech());
          this.cityPanel.setData(2, "Money", "" + this.city.total_money);
          this.cityPanel.setData(3, "Food", Mathf.Floor(cityPanel.data.getFood()) + "%");
          this.cityPanel.setData(4, "Goods", Mathf.Floor(cityPanel.data.getGoods()) + "%");
          this.cityPanel.setData(5, "Jobs (manpower)", Mathf.Floor(cityPanel.data.getJobs()) + "%");
          this.cityPanel.setData(6, "Ore", Mathf.Floor(cityPanel.data.getOre()) + "%");
          this.cityPanel.setData(7, "Steel", Mathf.Floor(cityPanel.data.getSteel()) + "%");
          this.cityPanel.setData(8, "Coal", Mathf.Floor(cityPanel.data.getCoal()) + "%");
          this.cityPanel.setData(9, "Waste", Mathf.Floor(cityPanel.data.getWaste()) + "%");

          // The rank row appears only after a score request has stored a rank.
          if (PlayerPrefs.HasKey("cityRank")) {
            this.cityPanel.setData(10, "Rank", PlayerPrefs.GetInt("cityRank").ToString());
          }
        }
	}
	
    public void OnNewCity() {
    
        // Pauses the simulation, then loads with isnew set to true so that any saved city is
        // skipped.
        this.setRunning(false);

        StartCoroutine(LoadCityCoroutine(true));
	}

    public void OnSaveCity() {
      StartCoroutine(SaveCityCoroutine());
    }

    /// <summary>
    /// Waits one frame after setting saving, so Update can show the "Saving..." popup before the
    /// blocking save runs.
    /// </summary>
    public IEnumerator SaveCityCoroutine() {
        this.setRunning(false);
        this.saving = true;
        yield return true;
        SaveCity();
        this.hideMessage();
    }
    
    public void SaveCity() {
        // Nothing is written before a city has been loaded or created.
        if (this.city == null) {
            return;
        }

        // The simulation stays paused after a save. The player has to press start again.
        this.setRunning(false);
        this.saving = true;

      string path = this.dataPath + "/city.data";
      // Any existing file is deleted first, so the new file is written from scratch.
      if (StorageManager.fsm.FileExists(path)) {
        StorageManager.fsm.FileDelete(path);
      }
      
      SavedCity savedCity = new SavedCity();
      savedCity.city = this.city;
      // The cached panel stats are saved with the city, so the UI numbers can be restored without
      // recomputing them.
      savedCity.stats = this.cityPanel.data;
      using (Stream stream = StorageManager.fsm.FileCreate(path)) {
        StorageManager.fsm.serialize<SavedCity>(savedCity, stream);
      }

      this.saving = false;
    }

    public IEnumerator LoadCityCoroutine(bool isnew) {
		this.loading = true;
		this.setRunning(false);

        // Waits one frame so Update shows the "Loading..." popup before deserialising.
        yield return true;

        // A new city is created when one was requested or when the saved file fails to
        // deserialise. isnew then also makes fillCityInfo build fresh stats.
        if (isnew || !LoadCity()) {
          this.city = InitGame.new_city(false);
          isnew = true;
        }

        // intit player
        doPlayer();

        // set load time
        this.cityLoadTime = this.city.real_time - (long) (Time.time * 1000);
        
        // Registers this component as the city's event handler for the event methods below.
        this.city.setEventHandler(this);

        // The old docks are destroyed before the grid is rebuilt from the new city's map.
        this.clearGrid();
		this.buildGrid();
        
        if (isnew) {
            this.fillCityInfo();
        }
        
		this.updateCityInfo();

		// The selection is cleared because it pointed into the grid that was just destroyed.
		this.hovered = null;
		this.loading = false;

		this.checkTechLevelAndDockyardSize();

        // Each load ends on the welcome help popup, which hides the map until it is closed.
        this.showHelp(HelpScript.getHelp("Welcome"));

        yield return null;
	}

    /// <summary>
    /// Returns false only when a saved file exists but deserialising it throws. With no saved file,
    /// the bundled "StartingCity" text asset is used and true is returned.
    /// </summary>
    public bool LoadCity() {
        this.setRunning(false);

        string path = this.dataPath + "/city.data";

        if (!StorageManager.fsm.FileExists(path)) {
            TextAsset textAsset = Resources.Load("StartingCity") as TextAsset;
            using (Stream stream = new MemoryStream(textAsset.bytes)) {
                SavedCity startingCity = StorageManager.fsm.deserialize<SavedCity>(stream, false);
                this.city = startingCity.city;
                this.cityPanel.data = startingCity.stats;
            }
            return true;
        }

        using (Stream file = StorageManager.fsm.FileOpen(path)) {
            // Reading starts from the beginning of the stream.
            file.Position = 0;
            try {
                SavedCity savedCity = StorageManager.fsm.deserialize<SavedCity>(file, true);
                this.city = savedCity.city;
                this.cityPanel.data = savedCity.stats;
            } catch (Exception e) {
                Debug.Log(e);
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Replaces any previous dockyard, records its corner for isAllowed, and returns the largest
    /// square size from 4 down to 1 that passes isConstructable. The shown marker is named "dock"
    /// plus that size.
    /// </summary>
    private int getDockyard(int x, int y) {
      if (this.dockyard) {
        Destroy(this.dockyard);
      }

      this.dockyardX = x;
      this.dockyardY = y;

      if (this.isConstructable(x, y, 4)) {
        this.dockyard = (GameObject) GameObject.Instantiate(Resources.Load("dockyard/dockyard4"));
        this.dockyard.transform.position = this.getPosition(x, y, 4);
        this.dockyard.name = "dock4";
        this.dockyard.transform.SetParent(this.origin.transform);
			  return 4;
      } else if (this.isConstructable(x, y, 3)) {
        this.dockyard = (GameObject) GameObject.Instantiate(Resources.Load("dockyard/dockyard3"));
        this.dockyard.transform.position = this.getPosition(x, y, 3);
        this.dockyard.name = "dock3";
        this.dockyard.transform.SetParent(this.origin.transform);
			  return 3;
      } else if (this.isConstructable(x, y, 2)) {
        this.dockyard = (GameObject) GameObject.Instantiate(Resources.Load("dockyard/dockyard2"));
        this.dockyard.transform.position = this.getPosition(x, y, 2);
        this.dockyard.name = "dock2";
        this.dockyard.transform.SetParent(this.origin.transform);
			  return 2;
      } else if (this.isConstructable(x, y, 1)) {
        this.dockyard = (GameObject) GameObject.Instantiate(Resources.Load("dockyard/dockyard1"));
        this.dockyard.transform.position = this.getPosition(x, y, 1);
        this.dockyard.name = "dock1";
        this.dockyard.transform.SetParent(this.origin.transform);
			  return 1;
      }
      // -1 means nothing can be built at the selected cell.
      return -1;
    }

    private bool isConstructable(int atX, int atY, int size) {
      // Cells in row 0 or column 0 are rejected, and so are squares that would reach the last row
      // or column. For example, with size 4, x must be below Map.SIZE - 4.
      if (atX == 0 ||
          atY == 0 ||
          atX + size >= Map.SIZE ||
          atY + size >= Map.SIZE) {
        return false;
      }

      // A lone cell of group 21 is accepted for size 1 only.
      if (size == 1 && this.city.map.group[atX, atY] == 21) {
        return true;
      }

      for (int y = 0; y < size; y++) {
        for (int x = 0; x < size; x++) {
          // Every cell in the square must be in group 0 or in groups 42 to 45.
          if (this.city.map.group[atX + x, atY + y] != 0
              && this.city.map.group[atX + x, atY + y] != 42
              && this.city.map.group[atX + x, atY + y] != 43
              && this.city.map.group[atX + x, atY + y] != 44
              && this.city.map.group[atX + x, atY + y] != 45) {
              return false;
          }
        }
      }
      
      return true;
   }

    private void showHelp(HelpScript.Help help) {
        // The popup is raised by a tap, so the flag keeps OnFingerTap from also selecting a map
        // cell with that tap.
        this.userTapedButton = true;
        this.buttonsPanel.gameObject.SetActive(false);
        this.cityPanel.gameObject.SetActive(false);

        StartCoroutine(playSoundCoroutine("sounds/WindowOpen"));

        this.popupPanel.showHelp(help);
        // The whole map under origin is hidden while the popup is up.
        this.origin.SetActive(false);
    }

    private void showMessage(string text, PopupScript.PopupType type) {
        this.userTapedButton = true;
        this.buttonsPanel.gameObject.SetActive(false);
        this.cityPanel.gameObject.SetActive(false);

        // System popups such as "Loading..." are shown on every frame, so they play no sound.
        if (type != PopupScript.PopupType.SYSTEM) {
          StartCoroutine(playSoundCoroutine("sounds/WindowOpen"));
        }

        this.popupPanel.showMessage(text, type);
        this.origin.SetActive(false);
    }

    private void hideMessage() {
      this.userTapedButton = true;
      // Panels are restored and the close sound plays only if the popup is active. The map is
      // shown again either way.
      if (this.popupPanel.isActiveAndEnabled) {
          this.buttonsPanel.gameObject.SetActive(true);
          this.cityPanel.gameObject.SetActive(true);
          this.popupPanel.showMessage(null, PopupScript.PopupType.NONE);
          StartCoroutine(playSoundCoroutine("sounds/WindowClose"));
      }
      this.origin.SetActive(true);
    }

    public void OnHideMessage() {
        this.hideMessage();
    }

    public void OnUnselect() {
        if (this.hovered) {
			    // The deselected asset is lowered back to ground level, because the bob stops once
			    // hovered is null.
			    this.hovered.transform.position = new Vector3(this.hovered.transform.position.x, 0.0f, this.hovered.transform.position.z);
          StartCoroutine(playSoundCoroutine("sounds/WindowClose"));
        }
        this.hovered = null;
    }

    public void OnMainMenu() {
        this.showMessage("", PopupScript.PopupType.MAIN_MENU);
    }
    
    public void OnLeaderboard() {
      LeaderboardData data = new LeaderboardData();
      data.start = 0;
      data.max = 10;
      data.difficulty = 1;

      data.handler = (List<ScoreData> scores) => {
          foreach (ScoreData score in scores) {
              // City names are cut to at most 15 characters for the list.
              this.popupPanel.leaderboardPnel.addScore(score.name.Substring(0, Math.Min(15, score.name.Length)), score.score.ToString(), score.role);
          }
      };

      String cityName = this.cityName();
      this.popupPanel.leaderboardPnel.clear();
      this.popupPanel.showLeaderboard(cityName);

      StartCoroutine(this.wwwManager.leaderboard(data));
    }

    public void OnLeaderboardClosed() {
        String name = this.popupPanel.leaderboardPnel.nameText.text;
        
        // Only a non-empty name replaces the stored city name.
        if (name != null && name.Length > 0) {
          PlayerPrefs.SetString("cityName", name);
          PlayerPrefs.Save();
        }

        this.hideMessage();
    }

    private string cityName() {
      // Without a stored name, the name is "City" followed by the player id from WWWManager.
      return PlayerPrefs.HasKey("cityName") ? PlayerPrefs.GetString("cityName") : "City" + this.wwwManager.getPlayerId();
    }

    public void OnContruction(Button button) {
        
        // extract type from button
        HelpScript.Help help = HelpScript.getHelp(button.name);

        // Buttons whose help entry has no positive type do nothing here.
        if (help.type > 0) {    
            // A build is tried only with a selection, a valid dockyard and an allowed button.
            // Otherwise the button shows its help text.
            if (this.hovered != null && this.dockyardSize != -1 && this.isAllowed(button.name)) {
                if (this.EditMap(help.type)) {
                    StartCoroutine(playSoundCoroutine("sounds/Build1"));
                }
            } else {
                this.showHelp(help);

                // sound new build
                if (help.sound != null) {
                    StartCoroutine(playSoundCoroutine(help.sound));
                }
            }
        }
    }

    public void OnSubMenuOpen(Button button) {
      this.userTapedButton = true;

      // The tapped button's parent is the group. Child 0 is hidden and all the others are shown.
      Transform parent = button.transform.parent;
      for(int i = 0; i < parent.gameObject.transform.childCount; i++) {
        Transform child = parent.gameObject.transform.GetChild(i);
        child.gameObject.SetActive(i == 0 ? false : true);
      }
    }

    public void OnSubMenuClose(Button button) {
      this.userTapedButton = true;
      Transform parent = button.transform.parent;
      for(int i = 0; i < parent.gameObject.transform.childCount; i++) {
        Transform child = parent.gameObject.transform.GetChild(i);
        // The reverse of OnSubMenuOpen: only child 0 stays visible.
        child.gameObject.SetActive(i == 0 ? true : false);
      }
    }

    public void OnShareCity() {
      StorageManager.fsm.share(this.city.tech_level, this.city.population);
    }

    private IEnumerator playSoundCoroutine(string sound) {
        AudioClip clip = this.loadClip(sound);

        // One AudioSource serves all effects, so a new sound cuts off any sound still playing.
        this.fxAudioSOurce.Stop();
        this.fxAudioSOurce.clip = clip;
        this.fxAudioSOurce.Play();

        yield break;
    }

    private AudioClip loadClip(string sound) {
        // Clips are cached by path. A path that fails to load is cached as null and is not loaded
        // again.
        if (this.sounds.ContainsKey(sound)) {
            return this.sounds[sound];
        }
 
        AudioClip clip = Resources.Load(sound) as AudioClip;
        this.sounds[sound] = clip;
        return clip;
    }
    
    private T loadAsset<T>(string path) where T : UnityEngine.Object {
        // Models are cached by path as clips are in loadClip, so each resource is loaded only once.
        if (!this.assets.ContainsKey(path)) {
            this.assets[path] = Resources.Load<T>(path);
        }
        return this.assets[path] as T;
    }

    /// <summary>
    /// A build button is red when isAllowed rejects it. Otherwise it is green while a dockyard
    /// exists, and plain when there is none.
    /// </summary>
    private void checkTechLevelAndDockyardSize() {
      // fet red border sprite
      Sprite sprite = Resources.Load<Sprite>(this.dockyardSize != -1 ? "ui_button_border_green" : "ui_button_border");
      Sprite spriteRed = Resources.Load<Sprite>("ui_button_border_red");

      for(int i = 0; i < this.buttonsPanel.gameObject.transform.childCount; i++) {
        var child = this.buttonsPanel.gameObject.transform.GetChild(i);
          
        // poarent group menu
        for(int j = 2; j < child.gameObject.transform.childCount; j++) {
          var buttonTransform = child.gameObject.transform.GetChild(j);
          if (isAllowed(buttonTransform.name)) {
            buttonTransform.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sprite;
            buttonTransform.gameObject.GetComponent<UnityEngine.UI.Image>().type = UnityEngine.UI.Image.Type.Sliced;
          } else {
            buttonTransform.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = spriteRed;
            buttonTransform.gameObject.GetComponent<UnityEngine.UI.Image>().type = UnityEngine.UI.Image.Type.Sliced;
          }
        }
      }
    }

    /// <summary>
    /// Returns false for entries without a positive type, and for groups whose tech value times
    /// 1000 is above the city's tech level. With no dockyard, any group the tech level allows is
    /// accepted.
    /// </summary>
    private bool isAllowed(string name) {
        HelpScript.Help help = HelpScript.getHelp(name);
        if (help.type > 0) {
            int tech = Group.main_groups[help.group].tech * 1000;
            int size = Group.main_groups[help.group].size;

            if (tech > this.city.tech_level) {
                return false;
            }

            if (this.dockyardSize == -1) {
                return true;
            }

            // On a one-cell dockyard over a group-21 cell, only groups 11, 7 and 9 are allowed.
            if (this.dockyardSize == 1 && this.city.map.group[this.dockyardX, this.dockyardY] == 21 &&  help.group != 11 && help.group != 7 && help.group != 9) {
                return false;
            }
            
            if (this.dockyardSize == 4 && help.group == 17) {
                // Group 17 on a 4 by 4 dockyard also needs all four cells of the column just past
                // the square's far x edge to be group 21.
                if (this.city.map.group[this.dockyardX + 4, this.dockyardY] != 21 || 
                    this.city.map.group[this.dockyardX + 4, this.dockyardY + 1] != 21 || 
                    this.city.map.group[this.dockyardX + 4, this.dockyardY + 2] != 21 || 
                    this.city.map.group[this.dockyardX + 4, this.dockyardY + 3] != 21) { 
                    return false;
                }                
            }

            // Otherwise the building fits when its size is at most the dockyard size.
            return size <= this.dockyardSize;
        }
        return false;
    }

    /// <summary>
    /// Each transfer kind goes through onStuff with its own colour and a one-letter name for the
    /// cube.
    /// </summary>
    public void onFood(int fromx, int fromy, int tox, int toy) {
        this.onStuff(fromx, fromy, tox, toy, PrimitiveType.Cube, Color.green, "F");
    }

    public void onJob(int fromx, int fromy, int tox, int toy) {
        this.onStuff(fromx, fromy, tox, toy, PrimitiveType.Cube, Color.blue, "J");
    }

    public void onCoal(int fromx, int fromy, int tox, int toy) {
        this.onStuff(fromx, fromy, tox, toy, PrimitiveType.Cube, Color.black, "C");
    }

    public void onGoods(int fromx, int fromy, int tox, int toy) {
        this.onStuff(fromx, fromy, tox, toy, PrimitiveType.Cube, Color.white, "G");
    }

    public void onOre(int fromx, int fromy, int tox, int toy) {
        this.onStuff(fromx, fromy, tox, toy, PrimitiveType.Cube, Color.magenta, "O");
    }

    public void onSteel(int fromx, int fromy, int tox, int toy) {
        this.onStuff(fromx, fromy, tox, toy, PrimitiveType.Cube, Color.red, "S");
    }

    public void onStuff(int fromx, int fromy, int tox, int toy, PrimitiveType type, Color color, string text) {
        // Only one transfer in freq is shown, so the map is not flooded with cubes.
        if (this.stuffCount++ % this.freq != 0) {
            return;
        }
        Vector3 from = this.grid[fromx, fromy].transform.position;
        Vector3 to = this.grid[tox, toy].transform.position;

        GameObject stuff = GameObject.CreatePrimitive(type);
        stuff.name = text;
        stuff.GetComponent<Renderer>().material.color = color;
        stuff.transform.position = from + Vector3.up;

        // thrown toward the taking cell, and up so that it arcs over the map
        Rigidbody body = stuff.AddComponent<Rigidbody>();
        body.mass = this.mass;
        // The horizontal push has a fixed strength of power whatever the distance, plus a constant
        // upward push of gravityFactor.
        body.AddForce((to - from).normalized * this.power + Vector3.up * this.gravityFactor);
        // Each cube is destroyed after timeToDie seconds whether or not it lands.
        Destroy(stuff, this.timeToDie);
	}
}
