using UnityEngine;
using UnityEngine.UI;
using engine;

/// <summary>
/// The city panel: a title, rows of label and value, and the buttons that CityScript shows and
/// hides.
/// </summary>
public class CityUI : MonoBehaviour {
	public Text title;
	public Text[] labels;
	public Text[] values;

	public Button startButton;
	public Button pauseButton;
	public Button mainMenuButton;
	public Button rotateButton;
	public Button translateButton;
	public Button buldozeButton;
	public Button cancelButton;

	// figures shown while no cell is selected, saved with the city
	public CityStats data = new CityStats();

	public void clear() {
		this.title.text = "";
		for (int i = 0; i < this.labels.Length; i++) {
			this.labels[i].gameObject.SetActive(false);
			this.values[i].gameObject.SetActive(false);
		}
	}

	public void setData(int row, string label, string value) {
		this.labels[row].text = label;
		this.values[row].text = value;
		this.labels[row].gameObject.SetActive(true);
		this.values[row].gameObject.SetActive(true);
	}

	public void fillAssetInfo(AssetScript asset, City city) {
		MapInfo info = city.map.info[asset.x, asset.y];
		this.title.text = Group.main_groups[asset.group].name;

		int row = 0;
		this.setData(row++, "Position", asset.x + ", " + asset.y);
		if (info.population > 0) {
			this.setData(row++, "Population", "" + info.population);
		}
		if (info.coal_reserve > 0) {
			this.setData(row++, "Coal reserve", "" + info.coal_reserve);
		}
		if (info.ore_reserve > 0) {
			this.setData(row++, "Ore reserve", "" + info.ore_reserve);
		}
		if (info.stock != null) {
			string[] names = {"Food", "Jobs", "Goods", "Ore", "Steel", "Coal", "Waste"};
			for (int i = 0; i < names.Length; i++) {
				this.setData(row++, names[i], "" + info.stock[i]);
			}
		}
	}
}
