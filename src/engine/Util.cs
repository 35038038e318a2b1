using System;

namespace engine
{
	public class Util {
		private static Random random = new Random();

		public static int rand() {
			return random.Next();
		}
	}

	// An engine refusal or warning; its Message is shown to the player.
	public class MessageByException : Exception {
		public MessageByException(string message) : base(message) {
		}
	}
}
