// Stand-in for the game's score server (not the real one): keeps each player's best score in memory
// and answers in plain text on loopback, at the port given at its start.
//   /player?id=ID                          -> the number of players
//   /score?id=&name=&score=&role=&difficulty= -> the player's rank
//   /leaderboard?start=&max=&difficulty=   -> "name<TAB>score<TAB>role" lines, highest first
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class ScoreServer {
    class Entry { public string name = ""; public long score = -1; public string role = ""; public int difficulty; }

    readonly Dictionary<string, Entry> players = new Dictionary<string, Entry>();
    readonly HttpListener listener = new HttpListener();

    public static void Main(string[] args) {
        new ScoreServer(int.Parse(args[0]));
        Console.WriteLine("score server on http://127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public ScoreServer(int port) {
        this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        this.listener.Start();
        new Thread(this.serve) { IsBackground = true }.Start();
    }

    public void Stop() {
        this.listener.Close();
    }

    void serve() {
        while (this.listener.IsListening) {
            HttpListenerContext context;
            try { context = this.listener.GetContext(); } catch (Exception) { return; }
            string body;
            int status = 200;
            try {
                lock (this.players) body = this.answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
            } catch (Exception e) {
                status = 400;
                body = e.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    string answer(string path, System.Collections.Specialized.NameValueCollection q) {
        if (path == "/player") {
            this.player(q["id"]);
            return "" + this.players.Count;
        }
        if (path == "/score") {
            Entry entry = this.player(q["id"]);
            entry.name = q["name"];
            entry.role = q["role"];
            entry.difficulty = int.Parse(q["difficulty"]);
            entry.score = Math.Max(entry.score, long.Parse(q["score"]));
            return "" + (1 + this.players.Values.Count(e => e.score > entry.score));
        }
        if (path == "/leaderboard") {
            int difficulty = int.Parse(q["difficulty"]);
            return string.Concat(this.players.Values.Where(e => e.score >= 0 && e.difficulty == difficulty)
                .OrderByDescending(e => e.score).Skip(int.Parse(q["start"])).Take(int.Parse(q["max"]))
                .Select(e => e.name + "\t" + e.score + "\t" + e.role + "\n"));
        }
        throw new ArgumentException("unknown call " + path);
    }

    Entry player(string id) {
        if (string.IsNullOrEmpty(id)) throw new ArgumentException("no player id");
        if (!this.players.ContainsKey(id)) this.players[id] = new Entry();
        return this.players[id];
    }
}
