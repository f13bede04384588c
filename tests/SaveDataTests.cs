/*
 * Checks that the player name survives a save and load round trip, that a launcher run in a home
 * not yet made still writes its save file under that home, and that empty or whitespace-only names
 * are refused.
 */
using System.IO;
using Xunit;

public class SaveDataTests
{
    [Fact]
    public void PlayerNameIsSavedAndLoadedBack()
    {
        SaveData.playerName = "れいむ";
        SaveData.Save();
        SaveData.playerName = "まりさ";
        SaveData.Load();
        Assert.Equal("れいむ", SaveData.playerName);
    }

    [Fact]
    public void ALauncherInAHomeNotMadeYetKeepsItsSaveThere()
    {
        Play.Launch("Config", "wait 1", "type \"Player Name\" まりさ", "click Decide", "wait 1");
        Assert.True(File.Exists(Path.Combine(Play.launchHome, "Documents/UTG/gstsav.dat")));
    }

    [Theory]
    [InlineData("")]
    [InlineData(" \u3000")]
    public void BlankPlayerNamesAreRefused(string name)
    {
        Assert.False(SaveData.ValidatePlayerName(name));
    }
}
