// Starts the game as the phone would, then reads the README's commands, one a line, and prints
// the screen after each.
using System;

public static class Program {
    public static void Main() {
        WWWManager.server = Environment.GetEnvironmentVariable("SCORE_SERVER");
        Game game = new Game();
        Console.Write(game.screen());
        string line;
        while ((line = Console.ReadLine()) != null) {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line);
            try {
                if (!game.command(line)) return;
            } catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException) {
                Console.WriteLine(e.Message);
            }
            Console.Write(game.screen());
        }
        // the input ends as the app would be left
        UnityEngine.PlayerLoop.Quit();
    }
}
