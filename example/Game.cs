// The host's part of the game: it builds what the game's main scene holds, wires each button to the
// CityScript handler the scene would, runs frames, feeds input and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lean;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Game {
    // the building-button panel's submenus: an opener, a closer, then a button per building
    static readonly string[][] submenus = {
        new[] {"Homes", "Residential LL", "Residential ML", "Residential HL", "Residential LH", "Residential MH", "Residential HH"},
        new[] {"Food", "Market", "Farm", "Commune", "Water well", "Mill"},
        new[] {"Industry", "Coal mine", "Ore mine", "Pottery", "Blacksmith", "Lt. Industry", "Rubbish tip"},
        new[] {"Transport", "Track", "Road", "Water", "Port"},
        new[] {"Services", "School", "University", "Health", "Fire station"},
        new[] {"Leisure", "Park", "Sports field", "Monument", "Windmill"},
    };

    public CityScript city;
    public CityUI cityPanel;
    public PopupScript popup;
    readonly List<Button> buttons = new List<Button>();

    public Game() {
        PlayerLoop.Reset();
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        // the city turns about the middle of the map
        GameObject cityObject = new GameObject("City");
        cityObject.transform.position = new Vector3(20, 0, 20);
        cityObject.AddComponent<Light>();
        this.city = cityObject.AddComponent<CityScript>();

        GameObject panel = new GameObject("City panel");
        this.cityPanel = panel.AddComponent<CityUI>();
        this.cityPanel.title = text(panel, "title");
        this.cityPanel.labels = Enumerable.Range(0, 11).Select(i => text(panel, "label")).ToArray();
        this.cityPanel.values = Enumerable.Range(0, 11).Select(i => text(panel, "value")).ToArray();
        this.cityPanel.startButton = this.button(panel, "play", this.city.onSimulate);
        this.cityPanel.pauseButton = this.button(panel, "pause", this.city.onSimulate);
        this.cityPanel.mainMenuButton = this.button(panel, "menu", this.city.OnMainMenu);
        this.cityPanel.rotateButton = this.button(panel, "rotate", this.city.onToggleRotate);
        this.cityPanel.translateButton = this.button(panel, "translate", this.city.onToggleRotate);
        this.cityPanel.buldozeButton = this.button(panel, "raze", this.city.onRaze);
        this.cityPanel.cancelButton = this.button(panel, "cancel", this.city.OnUnselect);
        this.button(panel, "trees", this.city.onToggleTrees);
        this.city.cityPanel = this.cityPanel;

        GameObject menus = new GameObject("Buttons panel");
        this.city.buttonsPanel = menus.AddComponent<ButtonScript>();
        foreach (string[] submenu in submenus) {
            GameObject group = child(menus, submenu[0]);
            Button opener = null, closer = null;
            opener = this.button(group, "open " + submenu[0], () => this.city.OnSubMenuOpen(opener));
            closer = this.button(group, "close " + submenu[0], () => this.city.OnSubMenuClose(closer));
            closer.gameObject.SetActive(false);
            foreach (string name in submenu.Skip(1)) {
                Button building = null;
                building = this.button(group, name, () => this.city.OnContruction(building));
                building.gameObject.AddComponent<Image>();
                building.gameObject.SetActive(false);
            }
        }

        GameObject popupObject = new GameObject("Popup");
        this.popup = popupObject.AddComponent<PopupScript>();
        this.popup.messagePanel = child(popupObject, "message");
        this.popup.messageText = text(this.popup.messagePanel, "text");
        this.popup.closeButton = this.button(this.popup.messagePanel, "close", this.city.OnHideMessage);
        this.popup.mainMenuPanel = child(popupObject, "main menu");
        this.button(this.popup.mainMenuPanel, "new", this.city.OnNewCity);
        this.button(this.popup.mainMenuPanel, "save", this.city.OnSaveCity);
        this.button(this.popup.mainMenuPanel, "leaderboard", this.city.OnLeaderboard);
        this.button(this.popup.mainMenuPanel, "share", this.city.OnShareCity);
        this.button(this.popup.mainMenuPanel, "close", this.city.OnHideMessage);

        GameObject helpObject = child(popupObject, "help");
        HelpScript help = helpObject.AddComponent<HelpScript>();
        help.name = text(helpObject, "name");
        help.helpText = text(helpObject, "text");
        help.cancelButton = this.button(helpObject, "close", this.city.OnHideMessage);
        help.scrollbar = helpObject.AddComponent<Scrollbar>();
        help.image = helpObject.AddComponent<Image>();
        help.hud = child(helpObject, "help camera").AddComponent<Camera>();
        help.hudRoot = child(helpObject, "model");
        this.popup.helpPanel = help;

        GameObject boardObject = child(popupObject, "leaderboard");
        LeaderboardScript board = boardObject.AddComponent<LeaderboardScript>();
        board.mayors = Enumerable.Range(0, 10).Select(i => text(boardObject, "mayor")).ToArray();
        board.pops = Enumerable.Range(0, 10).Select(i => text(boardObject, "population")).ToArray();
        board.techs = Enumerable.Range(0, 10).Select(i => text(boardObject, "tech")).ToArray();
        board.nameText = child(boardObject, "name").AddComponent<InputField>();
        this.button(boardObject, "ok", this.city.OnLeaderboardClosed);
        this.popup.leaderboardPnel = board;
        this.popup.showMessage(null, PopupScript.PopupType.NONE);
        this.city.popupPanel = this.popup;

        // the first frames start the scripts and load the city
        do {
            PlayerLoop.Frame();
        } while (this.city.loading);
    }

    static GameObject child(GameObject parent, string name) {
        GameObject result = new GameObject(name);
        result.transform.SetParent(parent.transform, false);
        return result;
    }

    static Text text(GameObject parent, string name) {
        return child(parent, name).AddComponent<Text>();
    }

    Button button(GameObject parent, string name, UnityAction action) {
        Button result = child(parent, name).AddComponent<Button>();
        result.onClick.AddListener(action);
        this.buttons.Add(result);
        return result;
    }

    // carries out one command; false when the game is over
    public bool command(string line) {
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        float[] numbers = words[0] == "type" || words[0] == "click" ? null
            : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray();
        switch (words[0]) {
            case "frames":
                for (int i = 0; i < numbers[0]; i++) PlayerLoop.Frame();
                return true;
            case "tap":
                // the middle of the cell: a cell's box runs from x-1 to x on the ground
                LeanTouch.Tap(new Vector2(numbers[0] - 0.5f, numbers[1] - 0.5f));
                break;
            case "drag":
                LeanTouch.Drag(new Vector2(numbers[0], numbers[1]));
                break;
            case "pinch":
                LeanTouch.PinchScale = numbers[0];
                PlayerLoop.Frame();
                LeanTouch.PinchScale = 1;
                return true;
            case "click":
                Button button = this.buttons.FirstOrDefault(b => b.name == rest && b.gameObject.activeInHierarchy);
                if (button == null) throw new ArgumentException("no button " + rest + " on screen");
                // the finger that presses a button taps the screen too
                button.onClick.Invoke();
                LeanTouch.Tap(Input.mousePosition, true);
                break;
            case "type":
                InputField field = this.popup.leaderboardPnel.nameText;
                if (!field.gameObject.activeInHierarchy) throw new ArgumentException("no name field on screen");
                field.text = rest;
                break;
            case "quit":
                PlayerLoop.Quit();
                return false;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
        PlayerLoop.Frame();
        return true;
    }

    public string screen() {
        StringBuilder s = new StringBuilder();
        if (this.cityPanel.gameObject.activeInHierarchy) {
            s.AppendLine("== " + this.cityPanel.title.text + " ==");
            for (int i = 0; i < this.cityPanel.labels.Length; i++) {
                if (this.cityPanel.labels[i].gameObject.activeSelf) {
                    s.AppendLine(this.cityPanel.labels[i].text + ": " + this.cityPanel.values[i].text);
                }
            }
        }
        if (this.popup.type != PopupScript.PopupType.NONE) {
            s.Append("[" + this.popup.type + "] ");
            if (this.popup.type == PopupScript.PopupType.HELP) {
                HelpScript help = this.popup.helpPanel;
                s.AppendLine(help.name.text + (help.hudAsset ? " (model " + help.hudAsset.name + ")" : ""));
                s.AppendLine(help.helpText.text.Trim());
            } else if (this.popup.type == PopupScript.PopupType.LEADERBOARD) {
                LeaderboardScript board = this.popup.leaderboardPnel;
                s.AppendLine("name: " + board.nameText.text);
                for (int i = 0; i < board.mayors.Length && board.mayors[i].gameObject.activeSelf; i++) {
                    s.AppendLine((i + 1) + ". " + board.mayors[i].text + "  " + board.pops[i].text + "  tech " + board.techs[i].text);
                }
            } else {
                s.AppendLine(this.popup.messageText.text);
            }
        }
        s.AppendLine("buttons: " + string.Join(", ", this.buttons.Where(b => b.gameObject.activeInHierarchy).Select(b => b.name)));
        return s.ToString();
    }
}
