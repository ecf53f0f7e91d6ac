using Xunit;

public class DoorLockSystemTests
{
    const string DoorManager = "[menu] Door Manager\n  > Add Building\n    Add Door\n    Toggle Preview\n    Buildings\n    Door List\n";

    [Fact]
    public void TheGameLoadsTheScriptAndF6OpensDoorManager()
    {
        string output = new GameFolder().Play("key F6");

        Assert.Contains("[game] loaded DoorLockSystem", output);
        Assert.Contains(DoorManager, output);
    }
}
