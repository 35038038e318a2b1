/*
 * Drives the whole game from outside. Each test builds a Game, feeds it text commands such as
 * click, tap, drag, pinch, type and frames through game.command, and reads back game.screen(), the
 * popup type and the model under game.city.city. Private fields of the city view, such as the cell
 * grid and the dockyard, are read by reflection through field<T>. Each test gets its own temporary
 * persistentDataPath, deleted in Dispose, and the score server address is reset to null, so saves
 * and network calls from one test cannot reach another. These settings are static, which is why
 * parallel runs are disabled for the whole assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using engine;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the game does, through CityScript in the scene the example builds.
public class GameTests : IDisposable {
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets a fresh folder with a GUID name and
    /// saved city files never collide.
    /// </summary>
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "citytest-" + Guid.NewGuid().ToString("N"));

    public GameTests() {
        // Set before any Game is built, because a new Game loads its city from this folder, as the
        // save and load test shows.
        Application.persistentDataPath = this.dataPath;
        WWWManager.server = null;
    }

    public void Dispose() {
        if (Directory.Exists(this.dataPath)) Directory.Delete(this.dataPath, true);
    }

    /// <summary>
    /// GetField returns null for a wrong or public name, and the following GetValue call then
    /// throws, failing the test.
    /// </summary>
    static T field<T>(object o, string name) {
        return (T) o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    /// <summary>
    /// Most tests pass click close first to dismiss the welcome HELP popup that a new Game opens.
    /// </summary>
    static Game started(params string[] commands) {
        Game game = new Game();
        foreach (string command in commands) game.command(command);
        return game;
    }

    // clears a square of land and selects it
    static void select(Game game, int x, int y, int size) {
        // The square is cleared in the model only. x + size and y + size must stay inside the map.
        for (int i = 0; i < size; i++) for (int j = 0; j < size; j++) {
            game.city.city.map.group[x + i, y + j] = 0;
            game.city.city.map.type[x + i, y + j] = 1;
        }
        // onBulldozeEvent makes the view refresh those cells, one frame lets it update, and the
        // tap then selects the corner cell.
        game.city.onBulldozeEvent(x, y, size);
        game.command("frames 1");
        game.command("tap " + x + " " + y);
    }

    [Fact]
    public void StartLoadsTheStartingCityAndShowsWelcome() {
        Game game = new Game();
        Assert.Equal(PopupScript.PopupType.HELP, game.popup.type);
        Assert.Contains("Welcome", game.screen());
        Assert.True(game.city.city.population > 0);
        AssetScript[,] grid = field<AssetScript[,]>(game.city, "grid");
        for (int x = 0; x < Map.SIZE; x++) for (int y = 0; y < Map.SIZE; y++) Assert.NotNull(grid[x, y]);
    }

    [Fact]
    public void RunMovesTimeTurnsTheMapAndSpinsRotorsAndPauseStopsThem() {
        Game game = started("click close");
        game.city.city.tech_level = 3000;
        select(game, 10, 10, 2);
        game.command("click open Leisure");
        game.command("click Windmill");
        // The title is captured before play so that the later inequality shows time moving in the
        // displayed text.
        string title = game.cityPanel.title.text;
        game.command("click play");
        game.command("frames 25");
        Assert.NotEqual(title, game.cityPanel.title.text);
        // While running, both the city transform and the rotor at 10,10 turn away from identity.
        // Pause must reset both, and total_time must stay fixed through the 20 frames that follow.
        Assert.NotEqual(Quaternion.identity, game.city.transform.localRotation);
        Transform rotor = field<AssetScript[,]>(game.city, "grid")[10, 10].rotor.transform;
        Assert.NotEqual(Quaternion.identity, rotor.localRotation);
        game.command("click pause");
        Assert.Equal(Quaternion.identity, game.city.transform.localRotation);
        Assert.Equal(Quaternion.identity, rotor.localRotation);
        long time = game.city.city.total_time;
        game.command("frames 20");
        Assert.Equal(time, game.city.city.total_time);
    }

    [Fact]
    public void TapSelectsACellAndTapAgainUnselects() {
        Game game = started("click close");
        select(game, 10, 10, 4);
        AssetScript cell = field<AssetScript[,]>(game.city, "grid")[10, 10];
        // A 4 by 4 selection gives the dockyard object the name dock4.
        Assert.Equal("dock4", field<GameObject>(game.city, "dockyard").name);
        Assert.StartsWith("== Bare land ==", game.screen());
        Assert.Contains("raze", game.screen());
        // After two frames the selected cell is lifted above y 0; tapping it again drops it back
        // and the screen returns to the city summary.
        game.command("frames 2");
        Assert.NotEqual(0f, cell.transform.position.y);
        game.command("tap 10 10");
        Assert.Equal(0f, cell.transform.position.y);
        Assert.StartsWith("== City,", game.screen());
    }

    [Fact]
    public void BuildTakesMoneyAndRefusalsShowAsMessages() {
        Game game = started("click close", "click open Food");
        City city = game.city.city;
        select(game, 10, 10, 3);
        // Money is read after select, so the difference is exactly the cost listed at
        // Group.main_groups[5].
        long money = city.total_money;
        game.command("click Farm");
        Assert.Equal(5, city.map.group[10, 10]);
        Assert.Equal(35, city.map.group[12, 12]);
        Assert.Equal(money - Group.main_groups[5].cost, city.total_money);

        // With zero money the market refusal shows as an INFO popup instead of an exception, and
        // 20,20 stays bare.
        city.total_money = 0;
        select(game, 20, 20, 2);
        game.command("click Market");
        Assert.Equal(PopupScript.PopupType.INFO, game.popup.type);
        Assert.Equal(0, city.map.group[20, 20]);
    }

    [Fact]
    public void BuildingButtonWithNothingSelectedShowsItsHelp() {
        Game game = started("click close", "click open Food", "click Farm");
        Assert.Equal(PopupScript.PopupType.HELP, game.popup.type);
        // With nothing selected, a building button opens HELP, showing the building name with its
        // model object, here the cloned farm5.
        Assert.Contains("Farm (model farm5(Clone))", game.screen());
        Assert.Contains("food", game.popup.helpPanel.helpText.text);
    }

    [Fact]
    public void RazeClearsTheSelectedBuildingOrAsksForASquare() {
        Game game = started("click close");
        // the raze button shows only with a cell selected
        game.city.onRaze();
        game.command("frames 1");
        Assert.Equal(PopupScript.PopupType.INFO, game.popup.type);
        Assert.Contains("First select a square", game.screen());
        // After closing the message, a 1 by 1 park is placed and tapped so that it is selected,
        // and raze then clears 10,10.
        game.command("click close");
        select(game, 10, 10, 1);
        game.command("click open Leisure");
        game.command("click Park");
        game.command("tap 10 10");
        Assert.StartsWith("== Park ==", game.screen());
        game.command("click raze");
        Assert.Equal(0, game.city.city.map.group[10, 10]);
    }

    [Fact]
    public void TreesFlattensAllThenTheSelectedOne() {
        Game game = started("click close", "click trees");
        AssetScript[,] grid = field<AssetScript[,]>(game.city, "grid");
        // The first trees click flattens cells such as 5,5 and a second sharpens them. With 5,5
        // selected, the third click flattens only that cell, so 6,6 stays sharp.
        Assert.True(grid[5, 5].flattened);
        game.command("click trees");
        Assert.True(grid[5, 5].sharpened);
        game.command("tap 5 5");
        game.command("click trees");
        Assert.True(grid[5, 5].flattened);
        Assert.False(grid[6, 6].flattened);
    }

    [Fact]
    public void DragRotatesOrMovesTheCameraAndPinchZooms() {
        Game game = started("click close");
        Transform camera = Camera.main.transform;
        Vector3 start = camera.position;
        game.command("drag 10 0");
        Assert.NotEqual(start, camera.position);
        // A drag orbits the camera about 21,0,21, so the position changes while the distance to
        // that point stays equal to two decimal places.
        Assert.Equal(Vector3.Distance(start, new Vector3(21, 0, 21)), Vector3.Distance(camera.position, new Vector3(21, 0, 21)), 2);
        // Once rotate is toggled, the same drag leaves the camera rotation unchanged.
        game.command("click rotate");
        Quaternion rotation = camera.rotation;
        game.command("drag 10 0");
        Assert.Equal(rotation, camera.rotation);
        game.command("pinch 2");
        Assert.Equal(2.5f, Camera.main.orthographicSize);
    }

    [Fact]
    public void MenuOpensAndClosesAndSubmenusToggle() {
        Game game = started("click close", "click menu");
        Assert.Equal(PopupScript.PopupType.MAIN_MENU, game.popup.type);
        Assert.Contains("leaderboard", game.screen());
        game.command("click close");
        Assert.Equal(PopupScript.PopupType.NONE, game.popup.type);
        // Submenus toggle by name: open Homes lists the residential entries and close Homes
        // removes them from the screen.
        game.command("click open Homes");
        Assert.Contains("Residential HH", game.screen());
        game.command("click close Homes");
        Assert.DoesNotContain("Residential", game.screen());
    }

    [Fact]
    public void NewCityReplacesTheCity() {
        // A new city from the menu has zero population and brings the welcome HELP popup back.
        Game game = started("click close", "click menu", "click new");
        Assert.Equal(0, game.city.city.population);
        Assert.Equal(PopupScript.PopupType.HELP, game.popup.type);
    }

    [Fact]
    public void SaveThenLoadKeepsTheCityAndABadSaveGivesANewOne() {
        Game game = started("click close");
        select(game, 10, 10, 1);
        game.command("click open Leisure");
        game.command("click Park");
        // total_time is set by hand so that the reloaded city can be told apart from the starting
        // one, and group 19 at 10,10 is the saved park.
        game.city.city.total_time = 2750;
        game.command("click menu");
        game.command("click save");
        game = new Game();
        Assert.Equal(19, game.city.city.map.group[10, 10]);
        Assert.Equal(2750, game.city.city.total_time);

        // An unreadable city.data makes the next Game start a new city at time 0 with no
        // population, instead of failing.
        File.WriteAllText(Path.Combine(this.dataPath, "city.data"), "not a city");
        game = new Game();
        Assert.Equal(0, game.city.city.total_time);
        Assert.Equal(0, game.city.city.population);
    }

    [Fact]
    public void ScoreRankAndLeaderboardComeFromTheServer() {
        // The server is stopped in finally, so a failed assertion does not leave port 5199 bound
        // for later tests.
        ScoreServer server = new ScoreServer(5199);
        try {
            WWWManager.server = "http://127.0.0.1:5199";
            Game game = started("click close", "frames 2");
            // After two frames the rank shown is 1.
            Assert.Contains("Rank: 1", game.screen());
            game.command("click menu");
            game.command("click leaderboard");
            Assert.Contains("1. City", game.screen());
            // The typed name is confirmed and the city then plays for 150 frames before the
            // leaderboard is read again, which must list the new name first.
            game.command("type Springfield");
            game.command("click ok");
            game.command("click play");
            game.command("frames 150");
            game.command("click menu");
            game.command("click leaderboard");
            Assert.Contains("1. Springfield", game.screen());
        } finally {
            server.Stop();
        }
    }

    [Fact]
    public void UnreachableServerLeavesNoRank() {
        // Nothing listens on local port 1, so no rank line may appear after 20 frames of play.
        WWWManager.server = "http://127.0.0.1:1";
        Game game = started("click close", "click play", "frames 20");
        Assert.DoesNotContain("Rank", game.screen());
    }

    [Fact]
    public void ShareOpensAMailLinkWithTheFigures() {
        Game game = started("click close", "click menu");
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // The share link is written to standard output, so Console output is captured around the
        // click and restored in finally. The link must contain mailto: and the population figure.
        Console.SetOut(output);
        try {
            game.command("click share");
        } finally {
            Console.SetOut(console);
        }
        Assert.Contains("mailto:", output.ToString());
        Assert.Contains(game.city.city.population.ToString(), output.ToString());
    }

    [Fact]
    public void GoodsCubeAppearsAndGoes() {
        Game game = started("click close");
        // With freq at 1, the onFood event yields a Rigidbody object named F. It is destroyed
        // within 41 frames, and Unity's overloaded == makes a destroyed object compare equal to
        // null.
        game.city.freq = 1;
        game.city.onFood(10, 10, 12, 12);
        GameObject cube = GameObject.FindObjectOfType<Rigidbody>().gameObject;
        Assert.Equal("F", cube.name);
        game.command("frames 41");
        Assert.True(cube == null);
    }

    [Fact]
    public void DebtAtYearEndShowsAMessage() {
        Game game = started("click close", "click play");
        game.city.city.total_money = -1000000;
        // From time 1100, twelve running frames reach the year-end check. The game shows the debt
        // as an INFO popup rather than the exception that Engine.do_time_step throws.
        game.city.city.total_time = 1100;
        game.command("frames 12");
        Assert.Equal(PopupScript.PopupType.INFO, game.popup.type);
        Assert.Contains("debt", game.screen());
    }

    [Fact]
    public void EveryModelPathLoads() {
        // Every type from 0 to 399 that belongs to a listed group is placed at 10,10, with null
        // slots in main_groups skipped and each group's index taken from its position. All 32
        // combinations of a coal bit and four neighbour bits are tried, and getAsset must always
        // name a path that Resources.Load finds.
        City city = InitGame.new_city(false);
        foreach (Group group in Group.main_groups.Where(g => g != null)) {
            for (int type = 0; type < 400; type++) {
                if (Group.get_group_of_type(type) != Array.IndexOf(Group.main_groups, group)) continue;
                city.map.group[10, 10] = Array.IndexOf(Group.main_groups, group);
                city.map.type[10, 10] = type;
                for (int mask = 0; mask < 32; mask++) {
                    // Bit 16 gives coal_reserve 16 or 0; bits 1, 2, 4 and 8 put group 7 at x-1,
                    // y+1, x+1 and y-1.
                    city.map.info[10, 10].coal_reserve = mask & 16;
                    city.map.group[9, 10] = (mask & 1) != 0 ? 7 : 0;
                    city.map.group[10, 11] = (mask & 2) != 0 ? 7 : 0;
                    city.map.group[11, 10] = (mask & 4) != 0 ? 7 : 0;
                    city.map.group[10, 9] = (mask & 8) != 0 ? 7 : 0;
                    for (int i = 0; i < 20; i++) Assert.NotNull(Resources.Load(AssetScript.getAsset(city, 10, 10)));
                }
            }
        }
    }
}
