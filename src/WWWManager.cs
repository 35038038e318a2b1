using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using engine;

public class Message {
}

public class PlayerData {
	public PlayerHandler handler;
}

public class ScoreData {
	public string name;
	public long score;
	public string role;
	public int difficulty;
	public ScoreHandler handler;
}

public class LeaderboardData {
	public int start;
	public int max;
	public int difficulty;
	public LeaderboardHandler handler;
}

/// <summary>
/// The score server's client. Answers are plain text: a number for player and score, one line of
/// name, score and role split by tabs for each leaderboard row. A failed call leaves its handler
/// uncalled.
/// </summary>
public class WWWManager {
	// the score server's address, such as http://host:port
	public static string server;

	public string getPlayerId() {
		// made once, then kept with the player's preferences
		if (!PlayerPrefs.HasKey("playerId")) {
			PlayerPrefs.SetString("playerId", Guid.NewGuid().ToString("N").Substring(0, 8));
			PlayerPrefs.Save();
		}
		return PlayerPrefs.GetString("playerId");
	}

	public IEnumerator player(PlayerData data) {
		return this.call("/player?id=" + this.getPlayerId(), text => data.handler(int.Parse(text)));
	}

	public IEnumerator score(ScoreData data) {
		return this.call("/score?id=" + this.getPlayerId() + "&name=" + WWW.EscapeURL(data.name) + "&score=" + data.score
			+ "&role=" + WWW.EscapeURL(data.role) + "&difficulty=" + data.difficulty, text => data.handler(int.Parse(text)));
	}

	public IEnumerator leaderboard(LeaderboardData data) {
		return this.call("/leaderboard?start=" + data.start + "&max=" + data.max + "&difficulty=" + data.difficulty, text => {
			List<ScoreData> scores = new List<ScoreData>();
			foreach (string line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
				string[] fields = line.Split('\t');
				scores.Add(new ScoreData { name = fields[0], score = long.Parse(fields[1]), role = fields[2] });
			}
			data.handler(scores);
		});
	}

	private IEnumerator call(string query, Action<string> handler) {
		WWW www = new WWW(server + query);
		yield return www;
		if (www.error == null) {
			handler(www.text);
		} else {
			Debug.Log(www.error);
		}
	}
}
