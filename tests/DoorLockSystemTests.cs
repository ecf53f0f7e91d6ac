using Xunit;

public class DoorLockSystemTests
{
    const string DoorManager = "[menu] Door Manager\n  > Add Building\n    Add Door\n    Toggle Preview\n    Buildings\n    Door List\n";
    // Adds the prop beside the player as the door Front and closes the menu on Add Door.
    static readonly string[] AddFront = { "prop 5 0 1 0", "key F6", "key Down", "key Enter", "Front", "key F6" };
    // From the main menu closed on Add Door: Door List, then the first door's Door Options.
    static readonly string[] OpenFirstDoor = { "key F6", "key Down", "key Down", "key Down", "key Enter", "key Enter" };
    static readonly string[] LockUnlock = { "key Down", "key Down", "key Down", "key Down", "key Down", "key Enter" };

    [Fact]
    public void TheGameLoadsTheScriptAndF6OpensDoorManager()
    {
        string output = new GameFolder().Play("key F6");

        Assert.Contains("[game] loaded DoorLockSystem", output);
        Assert.Contains(DoorManager, output);
    }

    [Fact]
    public void StartWritesTheDefaultIniAndShowsTheStartupNotification()
    {
        var game = new GameFolder();
        string output = game.Play("");

        Assert.Equal("[KEYBINDS]\r\nMenuKey=F6\r\nToggleKey=E", game["DoorGateLock.ini"]);
        Assert.Contains("[notification] ~b~DoorGateLock Loaded~s~ | Menu Key: ~y~F6~s~ | Toggle Key: ~y~E~s~ | Sound: ~g~Loaded", output);
        Assert.Contains("Icons loaded successfully", game["icons.log"]);
    }

    [Fact]
    public void TheKeysOfTheIniAreTheKeysThatAct()
    {
        var game = new GameFolder();
        game["DoorGateLock.ini"] = "[KEYBINDS]\r\nMenuKey=F7\r\nToggleKey=G";
        string output = game.Play("prop 5 0 1 0", "key F6", "key F7", "key Down", "key Enter", "Front", "key F7", "key E", "key G");

        Assert.Contains("Menu Key: ~y~F7~s~ | Toggle Key: ~y~G~s~", output);
        Assert.Contains("\"Locked\": false", game["doors.json"]);
    }

    [Fact]
    public void IconsAreDrawnOnTheDoorsWithinTheirRadius()
    {
        var game = new GameFolder();
        string output = game.Play(AddFront, OpenFirstDoor, LockUnlock, "");

        Assert.Contains("[sprite] locked.png at 0 1 0.95", output);
        Assert.Contains("[sprite] unlocked.png at 0 1 0.95", output);
        Assert.Contains("[sprite] unlocked.png", game.Play("prop 5 0 1 0", "goto 6.9 1 0"));
        Assert.DoesNotContain("[sprite]", game.Play("goto 7.1 1 0", "prop 5 0 1 0"));
    }

    [Fact]
    public void StatusFollowsEachLockUnlock()
    {
        string output = new GameFolder().Play(AddFront, OpenFirstDoor, LockUnlock, "key Enter");

        Assert.Contains("    ~g~Status: UNLOCKED\n", output);
        Assert.Contains("    ~r~Status: LOCKED\n", LastMenu(output));
    }

    /// <summary>The menus as last shown, and what was drawn after.</summary>
    static string LastMenu(string output) => output.Substring(output.LastIndexOf("[menu]"));
}
