using UnityEngine;
using UnityEngine.UI;
using engine;

/// <summary>
/// The popup over the city: a message (with a close button unless it is a system message), the
/// main menu, a building's help page or the leaderboard. Its own object stays active; type NONE
/// hides every panel.
/// </summary>
public class PopupScript : MonoBehaviour {
	public enum PopupType { NONE, SYSTEM, INFO, MAIN_MENU, HELP, LEADERBOARD }

	public PopupType type = PopupType.NONE;

	public GameObject messagePanel;
	public Text messageText;
	public Button closeButton;
	public GameObject mainMenuPanel;
	public HelpScript helpPanel;
	public LeaderboardScript leaderboardPnel;

	public void showMessage(string text, PopupType type) {
		this.show(type);
		this.messageText.text = text;
		this.closeButton.gameObject.SetActive(type == PopupType.INFO);
	}

	public void showHelp(HelpScript.Help help) {
		this.show(PopupType.HELP);
		HelpScript panel = this.helpPanel;

		panel.name.text = help.group >= 0 ? Group.main_groups[help.group].name : help.file;
		TextAsset text = Resources.Load("help/" + help.file) as TextAsset;
		panel.helpText.text = text != null ? text.text : "";
		panel.scrollbar.value = 1;
		panel.image.sprite = Resources.Load<Sprite>(help.image);

		// the building's model turns under the help camera
		if (panel.hudAsset) {
			Destroy(panel.hudAsset);
		}
		panel.hudAsset = null;
		GameObject model = help.asset != null ? Resources.Load<GameObject>(help.asset) : null;
		if (model) {
			panel.hudAsset = Instantiate(model);
			panel.hudAsset.transform.SetParent(panel.hudRoot.transform, false);
			panel.hudAsset.GetComponent<AssetScript>().hud = true;
		}
	}

	public void showLeaderboard(string cityName) {
		this.show(PopupType.LEADERBOARD);
		this.leaderboardPnel.nameText.text = cityName;
	}

	private void show(PopupType type) {
		this.type = type;
		this.messagePanel.SetActive(type == PopupType.SYSTEM || type == PopupType.INFO);
		this.mainMenuPanel.SetActive(type == PopupType.MAIN_MENU);
		this.helpPanel.gameObject.SetActive(type == PopupType.HELP);
		this.leaderboardPnel.gameObject.SetActive(type == PopupType.LEADERBOARD);
	}
}
