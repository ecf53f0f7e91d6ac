using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class DoorLockSystemTests
{
    /// <summary>
    /// The main menu as first shown, with Add Building selected; later tests count their Ups and
    /// Downs against this order of five items.
    /// </summary>
    const string DoorManager = "[menu] Door Manager\n  > Add Building\n    Add Door\n    Toggle Preview\n    Buildings\n    Door List\n";
    // Adds the prop beside the player as the door Front and closes the menu on Add Door.
    static readonly string[] AddFront = { "prop 5 0 1 0", "key F6", "key Down", "key Enter", "Front", "key F6" };
    // From the main menu closed on Add Door: Door List, then the first door's Door Options.
    static readonly string[] OpenFirstDoor = { "key F6", "key Down", "key Down", "key Down", "key Enter", "key Enter" };
    /// <summary>
    /// From Rename Door, five Downs reach the sixth Door Options item, which flips the lock, as
    /// StatusFollowsEachLockUnlock shows.
    /// </summary>
    static readonly string[] LockUnlock = { "key Down", "key Down", "key Down", "key Down", "key Down", "key Enter" };

    [Fact]
    public void TheGameLoadsTheScriptAndF6OpensAndClosesDoorManager()
    {
        string output = new GameFolder().Play("key F6", "key F6");

        Assert.Contains("[game] loaded DoorLockSystem", output);
        Assert.EndsWith(DoorManager + "[menu] closed\n", output);
    }

    [Fact]
    public void StartWritesTheDefaultIniAndShowsTheStartupNotification()
    {
        var game = new GameFolder();
        // One empty line runs a single frame with no action, which is enough for the script to
        // start in a folder with no ini and write its defaults.
        string output = game.Play("");

        Assert.Equal("[KEYBINDS]\r\nMenuKey=F6\r\nToggleKey=E", game["DoorGateLock.ini"]);
        Assert.Contains("[notification] ~b~DoorGateLock Loaded~s~ | Menu Key: ~y~F6~s~ | Toggle Key: ~y~E~s~ | Sound: ~g~Loaded", output);
        Assert.Contains("Icons loaded successfully", game["icons.log"]);
    }

    [Fact]
    public void TheKeysOfTheIniAreTheKeysThatAct()
    {
        var game = new GameFolder();
        // With toggle key G, the E press must do nothing and G alone unlocks Front; if E also
        // toggled, the two presses would leave the door locked.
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
        // Front sits at 0 1 0, so a player at 6.9 1 0 is 6.9m away, inside the 7m default radius,
        // and one at 7.1 1 0 is outside it. Each of these Play calls is a new start that places
        // the saved door's prop again.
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

    [Fact]
    public void AddBuildingSavesTheTypedNameAndListsItUnderBuildings()
    {
        var game = new GameFolder();
        // The menu stays on Add Building after Shop is typed, so two Ups wrap from the first item
        // to the fifth and then the fourth, Buildings.
        string output = game.Play("key F6", "key Enter", "Shop", "key Up", "key Up", "key Enter");

        Assert.Contains("[notification] ~g~Building created: ~s~Shop", output);
        Assert.Contains("\"Name\": \"Shop\"", game["buildings.json"]);
        Assert.Equal("[menu] Buildings\n  > Shop\n", LastMenu(output));
    }

    [Fact]
    public void AddDoorSavesTheNearestPropWithinSixMetres()
    {
        var game = new GameFolder();
        // The only prop stands 6.1m from the player at the origin, so no door is found, no name is
        // asked for and no doors.json is written.
        Assert.DoesNotContain("[input]", game.Play("prop 5 0 6.1 0", "key F6", "key Down", "key Enter"));
        Assert.False(File.Exists(Path.Combine(game.Root, "scripts", "DoorGateLock", "doors.json")));

        // The model 7 prop is 2.1m from the player at 0 1.9 0 and the model 5 prop 0.9m, so the
        // nearer one is saved, with the 45 degrees given as its third rotation value.
        game.Play("prop 7 0 4 0", "prop 5 0 1 0 0 0 45", "goto 0 1.9 0", "key F6", "key Down", "key Enter", "Front");

        Assert.Contains("\"Name\": \"Front\",\n    \"Model\": \"5\",\n    \"Building\": \"None\",\n    \"Group\": 0,\n"
            + "    \"X\": 0.0,\n    \"Y\": 1.0,\n    \"Z\": 0.0,\n    \"RotX\": 0.0,\n    \"RotY\": 0.0,\n    \"RotZ\": 45.0,", game["doors.json"]);
    }

    [Fact]
    public void ThePreviewBoxIsDrawnAroundTheNearestPropOnlyWhileItIsOnAndTheMenuOpen()
    {
        string output = new GameFolder().Play("prop 5 0 1 0", "key F6", "key Down", "key Down", "key Enter", "", "key Enter", "", "key Enter", "key F6", "");

        Assert.Contains("[box] -0.5 0.95 0 0.5 1.05 2.2 0 255 0 120\n", output);
        Assert.Equal(3, Regex.Matches(output, @"\[box\]").Count);
    }

    [Fact]
    public void DoorListShowsEveryDoorAndOpensItsOptions()
    {
        // Back is placed at 0 -10 0 and the player moves there, so it is the nearest prop and the
        // only door in range of E; the list then shows Front red for locked and Back green for
        // unlocked.
        string output = new GameFolder().Play(AddFront, "prop 6 0 -10 0", "goto 0 -10 0", "key F6", "key Enter", "Back", "key F6", "key E",
            "key F6", "key Down", "key Down", "key Down", "key Enter", "key Down", "key Enter");

        Assert.Contains("[menu] Door List\n  > ~r~Front\n    ~g~Back\n", output);
        Assert.StartsWith("[menu] Door Options\n  > Rename Door\n    ~g~Status: UNLOCKED\n    Group: 0 (2 doors)\n    Building: None\n    Radius: 7m\n", LastMenu(output));
    }

    [Fact]
    public void ABuildingListsOnlyItsDoorsAndTakesTheDoorsAddedAfter()
    {
        var game = new GameFolder();
        // Front is added before Shop exists; Back is added later, and the final Door List, reached
        // through Shop, must show only Back.
        string output = game.Play(AddFront, "key F6", "key Up", "key Enter", "Shop", "key Up", "key Up", "key Enter", "key Enter", "key Back",
            "prop 6 0 -10 0", "goto 0 -10 0", "key Up", "key Up", "key Enter", "Back", "key Down", "key Down", "key Enter", "key Enter");

        Assert.Contains("\"Name\": \"Back\",\n    \"Model\": \"6\",\n    \"Building\": \"Shop\"", game["doors.json"]);
        Assert.Equal("[menu] Door List\n  > ~r~Back\n", LastMenu(output));
    }

    [Fact]
    public void DoorOptionsChangeTheDoorAndSaveEachChange()
    {
        var game = new GameFolder();
        // The typed 12 sets the group, Right raises it to 13, Enter on Building picks Shop, Left
        // lowers the radius from 7 to 6, and Enter on the sixth item unlocks. The marker's 12 by
        // 12 scale is twice that 6m radius.
        string output = game.Play(AddFront, "key F6", "key Up", "key Enter", "Shop", "key Up", "key Enter", "key Enter",
            "key Enter", "Gate", "key Down", "key Down", "key Enter", "12", "key Right", "key Down", "key Enter", "key Down", "key Left", "key Down", "key Enter", "key Back");

        Assert.Contains("[marker] VerticalCylinder at 0 1 -0.5 scale 12 12 0.15 color 80 255 255 0", output);
        Assert.Contains("\"Name\": \"Gate\",\n    \"Model\": \"5\",\n    \"Building\": \"Shop\",\n    \"Group\": 13,", game["doors.json"]);
        Assert.Contains("\"Radius\": 6.0,\n    \"Locked\": false", game["doors.json"]);
        Assert.StartsWith("[menu] Door List\n  > ~g~Gate\n", LastMenu(output));

        // A new start: six Downs reach the seventh Door Options item, which deletes the door,
        // leaving an empty json array and closing the menus.
        output = game.Play("key F6", "key Up", "key Enter", "key Enter", "key Down", "key Down", "key Down", "key Down", "key Down", "key Down", "key Enter", "");
        Assert.EndsWith("[menu] closed\n", output);
        Assert.Equal("[]", game["doors.json"]);
    }

    [Fact]
    public void TheToggleKeyFlipsTheDoorInRange()
    {
        var game = new GameFolder();
        // The first E unlocks Front 1m away; at 0 8.1 0 the player is 7.1m from it, past the 7m
        // radius, so the second E changes nothing.
        game.Play(AddFront, "key E", "goto 0 8.1 0", "key E");

        Assert.Equal("false", Locks(game));
    }

    [Fact]
    public void AGroupFlipsTogetherInItsBuildingAndGroupZeroAlone()
    {
        var game = new GameFolder();
        // Missing fields take defaults; B is never toggled and ends true, so a missing Locked
        // reads as locked. The first E flips only A, since group 0 doors act alone. At C, the
        // group 1 doors outside any building all take C's new unlocked state, so D stays unlocked
        // rather than flipping, and E, in Shop, is untouched.
        game["doors.json"] = "[{'Name':'A','Model':'5','Y':1},{'Name':'B','Model':'5','Y':2},{'Name':'C','Model':'5','Y':-20,'Group':1},"
            + "{'Name':'D','Model':'5','Y':-40,'Group':1,'Locked':false},{'Name':'E','Model':'5','Y':-60,'Group':1,'Building':'Shop'}]";
        game.Play("prop 5 0 1 0", "prop 5 0 -20 0", "key E", "goto 0 -20 0", "key E");

        Assert.Equal("false true false false true", Locks(game));
    }

    [Fact]
    public void ALockedDoorIsHeldInItsSavedPoseAndAnUnlockedOneIsFree()
    {
        // Each move happens before that frame's tick. By the next props line the locked door is
        // back at 0 1 0, unrotated and frozen, while after E unlocks it the same move stays.
        string output = new GameFolder().Play(AddFront, "move 1 2 1 0 0 0 30", "props", "key E", "move 1 2 1 0 0 0 30", "props");

        Assert.Contains("[prop] 1 model 5 at 0 1 0 rotation 0 0 0 frozen\n", output);
        Assert.Contains("[prop] 1 model 5 at 2 1 0 rotation 0 0 30 free\n", output);
    }

    [Fact]
    public void DoorsAndBuildingsComeBackOnTheNextStart()
    {
        var game = new GameFolder();
        game.Play(AddFront, "key F6", "key Up", "key Enter", "Shop");
        // The door and the building come back only from the saved files, and the prop placed again
        // at 0 1 0 is frozen at once.
        string output = game.Play("prop 5 0 1 0", "props", "key F6", "key Up", "key Enter", "key Back", "key Up", "key Enter");

        Assert.Contains("[prop] 1 model 5 at 0 1 0 rotation 0 0 0 frozen\n", output);
        Assert.Contains("[menu] Door List\n  > ~r~Front\n", output);
        Assert.Equal("[menu] Buildings\n  > Shop\n", LastMenu(output));
    }

    [Fact]
    public void GroupsAndRadiiStayWithinTheirBounds()
    {
        // From the 7m default, nine Rights and fourteen Lefts must stop the radius at 15 and 2.
        // The typed group 150 must end at 100, Right must not lift it to 101, and the typed -5
        // must never show as a negative group.
        string[] right = Enumerable.Repeat("key Right", 9).ToArray(), left = Enumerable.Repeat("key Left", 14).ToArray();
        string output = new GameFolder().Play(AddFront, OpenFirstDoor, "key Down", "key Down", "key Enter", "150", "key Right",
            "key Enter", "-5", "key Left", "key Down", "key Down", right, left);

        Assert.Contains("Group: 100 (1 doors)", output);
        Assert.Contains("Radius: 15m", output);
        Assert.Contains("Radius: 2m", output);
        Assert.DoesNotMatch("Group: (-|101|150)|Radius: (1|16)m", output);
    }

    [Fact]
    public void AnUnknownKeyNameInTheIniFallsBackAlone()
    {
        var game = new GameFolder();
        game["DoorGateLock.ini"] = "[KEYBINDS]\r\nMenuKey=Nope\r\nToggleKey=G";

        // Only MenuKey is unreadable, so it alone falls back to F6 while ToggleKey keeps G.
        Assert.Contains("Menu Key: ~y~F6~s~ | Toggle Key: ~y~G~s~", game.Play(""));
    }

    [Fact]
    public void TheBuildingCycleWrapsAndNeedsABuilding()
    {
        // The first Enter on Building, with no buildings yet, only notifies. Once A and B are
        // added, further Enters step through them and wrap round to A.
        string output = new GameFolder().Play(AddFront, OpenFirstDoor, "key Down", "key Down", "key Down", "key Enter",
            "key Back", "key Back", "key Down", "key Enter", "A", "key Enter", "B", "key Up", "key Enter", "key Enter", "key Enter", "key Enter", "key Enter");

        Assert.Contains("[notification] ~r~No buildings created!", output);
        Assert.Contains("  > Building: B\n", output);
        Assert.Contains("  > Building: A\n", LastMenu(output));
    }

    [Fact]
    public void BlankTypedTextChangesNothing()
    {
        var game = new GameFolder();
        // A space as the building name and an empty door name create nothing, so no json file is
        // written at all.
        string output = game.Play("prop 5 0 1 0", "key F6", "key Enter", " ", "key Down", "key Enter", "", "key F6");

        Assert.DoesNotContain("[notification] ~g~Building created", output);
        Assert.Empty(Directory.GetFiles(Path.Combine(game.Root, "scripts", "DoorGateLock"), "*.json"));

        // On the saved door, an empty rename and a blank group keep the name Front and group 0.
        game.Play(AddFront, OpenFirstDoor, "key Enter", "", "key Down", "key Down", "key Enter", " ");
        Assert.Contains("\"Name\": \"Front\",", game["doors.json"]);
        Assert.Contains("\"Group\": 0,", game["doors.json"]);
    }

    [Fact]
    public void ARemovedDoorPlacedAgainIsFoundByModelNearItsSavedPlace()
    {
        // The model 9 prop at the door's saved place stays free, while the model 5 prop placed 2m
        // off is pulled back to 0 1 0 and frozen.
        string output = new GameFolder().Play(AddFront, "remove 1", "prop 9 0 1 0", "prop 5 0 3 0", "props");

        Assert.Contains("[prop] 2 model 9 at 0 1 0 rotation 0 0 0 free\n", output);
        Assert.Contains("[prop] 3 model 5 at 0 1 0 rotation 0 0 0 frozen\n", output);
    }

    /// <summary>The locked state of each saved door, in order.</summary>
    static string Locks(GameFolder game) => string.Join(" ", Regex.Matches(game["doors.json"], "\"Locked\": (\\w+)").Cast<Match>().Select(m => m.Groups[1].Value));

    /// <summary>The menus as last shown, and what was drawn after.</summary>
    static string LastMenu(string output) => output.Substring(output.LastIndexOf("[menu]"));
}
