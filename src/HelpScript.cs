/*
 * Looks up help data for a named building or tool, and keeps a HUD camera's viewport matched to
 * the screen orientation. The static getHelp maps a display name to a Help record holding type and
 * group codes plus resource paths for the help file, sound, tool image and asset; it needs no
 * component instance. Update runs every frame and switches the hud camera between two fixed
 * viewport rects, so the HUD follows rotation without any event handling. Of the public
 * references, only hud is read here.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpScript : MonoBehaviour {
	public Text helpText;
	public Button cancelButton;
	public Scrollbar scrollbar;
	public Image image;
	/// <summary>
	/// This field hides the inherited Object.name property, so inside this class name refers to the
	/// Text, not to the object's name.
	/// </summary>
	public Text name;
	public Camera hud;
	public GameObject hudRoot;
	public GameObject hudAsset;
	
	/// <summary>
	/// Viewport rects are normalised 0..1 screen fractions; both views end at the top edge of the
	/// screen.
	/// </summary>
	private Rect portraitRec = new Rect (0, 0.8f, 0.4f, 0.2f);
	/// <summary>
	/// The portrait view is 40% of the screen wide and 20% high; the landscape view is 30% wide and
	/// 40% high (0.6 + 0.4 = 1.0).
	/// </summary>
	private Rect landscapeRec = new Rect(0, 0.6f, 0.3f, 0.4f);
	
	// Use this for initialization
	
	void Start() {
	}

	// Update is called once per frame
	void Update () {
		// A square screen, where width equals height, gets the landscape rect. The rect is
		// reassigned every frame even when the orientation has not changed.
		if (Screen.width < Screen.height) {
			hud.rect = portraitRec;
		} else {
			hud.rect = landscapeRec;
		}
	}
	
	/// <summary>
	/// Returns a new Help on every call, never null. Matching is exact and case-sensitive, and a
	/// null or unlisted name matches no case. Example: getHelp("Farm") gives type 332, group 5,
	/// file "farm" and asset "farm/farm5"; an unknown name gives type and group -1 and null
	/// strings, so callers must check these before loading anything.
	/// </summary>
	public static Help getHelp(string name) {
		Help help = new Help();

		// These defaults remain for any field that the matched case does not set.
		int type = -1;
		string file = null;
		string sound = null;
		string image = null;
		int group = -1;
		string asset = null;

		switch (name) {
		case "Residential LL":
			type = 61;
			file = "residential";
			sound = "sounds/ResidentialLow3";
			image = "tools/tool-Residence_lowPopLowTech";
			group = 4;
			asset = "residences/residence";
			break;
		case "Residential ML":
			type = 62;
			file = "residential";
			sound = "sounds/ResidentialLow3";
			image = "tools/tool-Residence_medPopLowTech";
			group = 36;
			asset = "residences/residence2";
			break;
		case "Residential HL":
			type = 63;
			file = "residential";
			sound = "sounds/ResidentialLow3";
			image = "tools/tool-Residence_highPopLowTech";
			group = 37;
			asset = "residences/residence3";
			break;
		// This case and the next two set no asset, so Help.asset stays null for them.
		case "Residential LH":
			type = 64;
			file = "residential";
			sound = "sounds/ResidentialLow3";
			image = "tools/tool-Residence_LowPopHighTech";
			group = 38;
			break;
		case "Residential MH":
			type = 65;
			file = "residential";
			sound = "sounds/ResidentialLow3";
			image = "tools/tool-Residence_MedPopHighTech";
			group = 39;
			break;
		case "Residential HH":
			type = 66;
			file = "residential";
			sound = "sounds/ResidentialLow3";
			image = "tools/tool-Residence_HighPopHighTech";
			group = 40;
			break;
		case "Market":
			type = 72;
			file = "market";
			sound = "sounds/MarketFull1";
			image = "tools/tool-Market";
			group = 6;
			asset = "market";
			break;
		case "Farm":
			type = 332;
			file = "farm";
			sound = "sounds/Farm1";
			image = "tools/tool-Farm";
			group = 5;
			asset = "farm/farm5";
			break;
		case "Water well":
			type = 238;
			file = "waterwell";
			sound = "sounds/Water3";
			image = "tools/tool-Waterwell";
			group = 41;
			asset = "waterwell";
			break;
		case "Commune":
			type = 270;
			file = "commune";
			sound = "sounds/Commune3";
			image = "tools/tool-Commune";
			group = 14;
			asset = "commune/commune";
			break;
		case "Pottery":
			type = 210;
			file = "pottery";
			sound = "sounds/Pottery1";
			image = "tools/tool-Pottery";
			group = 29;
			asset = "pottery/pottery";
			break;
		case "Rubbish tip":
			type = 260;
			file = "tip";
			sound = "sounds/Tip3";
			image = "tools/tool-Tip";
			group = 16;
			asset = "tips/tips4";
			break;
		case "Ore mine":
			type = 150;
			file = "oremine";
			sound = "sounds/OreMine1";
			image = "tools/tool-Oremine";
			group = 15;
			asset = "oremine/oremine4";
			break;
		case "Coal mine":
			type = 100;
			file = "coalmine";
			sound = "sounds/CoalMine1";
			image = "tools/tool-Coalmine";
			group = 8;
			asset = "coalmine/coalmine1";
			break;
		case "Water":
			type = 221;
			file = "river";
			sound = "sounds/Water2";
			image = "tools/tool-Water";
			group = 21;
			asset = "water/water_lurd";
			break;
		case "Track":
			type = 80;
			file = "track";
			sound = "sounds/TraficLow1";
			image = "tools/tool-Track";
			group = 7;
			asset = "track/track_lr";
			break;
		case "Road":
			type = 130;
			file = "road";
			sound = "sounds/TraficLow1";
			image = "tools/tool-Road";
			group = 11;
			asset = "road/road_lr";
			break;
		case "Park":
			type = 92;
			file = "park";
			sound = "sounds/ParklandLake2";
			image = "tools/tool-Park";
			group = 19;
			asset = "land/park";
			break;
		case "Monument":
			type = 93;
			file = "monument";
			sound = "sounds/Monument2";
			image = "tools/tool-Monument";
			group = 25;
			asset = "monument/monument5";
			break;
		case "Windmill":
			type = 190;
			file = "windmill";
			sound = "sounds/WindMill1";
			image = "tools/tool-Windmill";
			group = 24;
			asset = "windmill";
			break;
		case "School":
			type = 156;
			file = "school";
			sound = "sounds/School2";
			image = "tools/tool-school";
			group = 26;
			asset = "school";
			break;
		case "University":
			type = 53;
			file = "university";
			sound = "sounds/University2";
			image = "tools/tool-university";
			group = 13;
			asset = "university";
			break;
		case "Health":
			type = 155;
			file = "health";
			sound = "sounds/Health2";
			image = "tools/tool-Hospital";
			group = 22;
			asset = "hospital";
			break;
		// Sets only sound and group; type stays -1, and file, image and asset stay null.
		case "Fire":
			sound = "sounds/Fire3";
			group = 34;
			break;
		// Carries only a help file and an image; type and group stay -1, and sound and asset stay
		// null.
		case "Welcome":
			file = "welcome";
			image = "tools/blank";
			break;
		case "Fire station":
			type = 250;
			file = "firestation";
			sound = "sounds/FireStation2";
			image = "tools/tool-FireStation";
			group = 30;
			asset = "firestation/firestation3";
			break;
		case "Mill":
			type = 162;
			file = "mill";
			sound = "sounds/Mill1";
			image = "tools/tool-Mill";
			group = 28;
			asset = "mill/mill1";
			break;
		case "Blacksmith":
			type = 202;
			file = "blacksmith";
			sound = "sounds/Blacksmith1";
			image = "tools/tool-Blacksmith";
			group = 27;
			asset = "blacksmith/blacksmith1";
			break;
		case "Sports field":
			type = 240;
			file = "cricket";
			sound = "sounds/SportsCroud1";
			image = "tools/tool-SportsStadium";
			group = 31;
			asset = "stadium";
			break;
		case "Port":
			type = 161;
			file = "port";
			sound = "sounds/Harbor1";
			image = "tools/tool-Port";
			group = 17;
			asset = "port";
			break;
		// This is the last case. A name that differs even in spacing or punctuation falls through
		// with all defaults.
		case "Lt. Industry":
			type = 315;
			file = "industryl";
			sound = "sounds/IndustryLight1";
			image = "tools/tool-LightIndustry";
			group = 12;
			asset = "industry/industry1";
			break;
		}

		// The locals are copied into the record in one place, so each case assigns only what it
		// knows and the other fields keep their defaults.
		help.type = type;
		help.file = file;
		help.sound = sound;
		help.image = image;
		help.group = group;
		help.asset = asset;

		return help;

	}
	/// <summary>
	/// A plain data record that is created fresh by each getHelp call, which fills in every one of
	/// its fields.
	/// </summary>
	public class Help {
		public string sound;
		public string file;
		public int type;
		public string image;
		public int group;
		public string asset;
	}

}
