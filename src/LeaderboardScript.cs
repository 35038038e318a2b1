/*
 * Fills a fixed table of up to ten leaderboard rows, each a mayor name, population and tech Text,
 * in the order that addScore is called. clear hides every row and restarts filling from the first.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScript : MonoBehaviour {
	public Text[] mayors;
	public Text[] pops;
	public Text[] techs;
	public InputField nameText;
	
	private int count = 0;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void clear() {
		count = 0;
		foreach (Text text in mayors) {
			text.gameObject.SetActive(false);
		}
		foreach (Text text in pops) {
			text.gameObject.SetActive(false);
		}
		foreach (Text text in techs) {
			text.gameObject.SetActive(false);
		}
	}
	
	public void addScore(string name, string pop, string tech) {
		// Scores after the tenth are dropped silently, and each array needs at least ten entries.
		if (count < 10) {
			mayors[count].text = name;
			mayors[count].gameObject.SetActive(true);
			pops[count].text = pop;
			pops[count].gameObject.SetActive(true);
			techs[count].text = tech;
			techs[count].gameObject.SetActive(true);
			
			count++;
		}
	}
}
