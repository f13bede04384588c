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

    [Theory]
    [InlineData("")]
    [InlineData(" \u3000")]
    public void BlankPlayerNamesAreRefused(string name)
    {
        Assert.False(SaveData.ValidatePlayerName(name));
    }
}
