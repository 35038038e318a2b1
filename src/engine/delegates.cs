/*
 * Declares delegate types for callbacks that carry a message list, a score list, a rank, a count,
 * or nothing.
 */
using System.Collections.Generic;

namespace engine
{
	public delegate void ThreadHandler (List<Message> msg);
	public delegate void LeaderboardHandler (List<ScoreData> scores);
	public delegate void ScoreHandler (int rank);
	public delegate void PlayerHandler (int count);
	public delegate void SystemManagerDelegate ();
}
