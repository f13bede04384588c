/*
 * Covers startup and the title and config screens: the first-launch name prompt, the version check
 * answered by a local HTTP listener, the title menu's refusals, and config saving. NewPlayer wipes
 * the save, and NamedPlayer also saves a name so a test starts as a returning player. Sources
 * reads the two SoundManager volumes, BGM first and SE second.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class StartTests
{
    static void NewPlayer()
    {
        File.Delete(SaveData.filePath);
        SaveData.Load();
    }

    static void NamedPlayer()
    {
        NewPlayer();
        SaveData.playerName = "れいむ";
        SaveData.Save();
    }

    [Fact]
    public void FirstLaunchAsksForANameRefusesABlankOneAndOpensTitle()
    {
        NewPlayer();
        Play.Start("Logo");
        Assert.True(Play.Until(() => Play.Find("Name Dialog") != null, 10f, realTime: true));
        // A name of only spaces must be refused like an empty one.
        Play.Find("Player Name").GetComponent<UIInput>().value = "  ";
        Play.Click("Submit");
        Assert.True(Play.Shows("不正なプレイヤー名"));
        Play.Click("OK");
        Play.Find("Player Name").GetComponent<UIInput>().value = "まりさ";
        Play.Click("Submit");
        Assert.True(Play.Until(() => Play.Scene == "Title" && Play.Find("Logo Menu") == null));
        Assert.True(Play.Shows("v5.0.0"));
        Assert.Equal(0.4f, Sources().Item1); // Logo's fade-out ends when Title's music starts
        SaveData.Load();
        Assert.Equal("まりさ", SaveData.playerName);
    }

    [Fact]
    public void ANewerVersionOnTheServerOffersTheDownloadPage()
    {
        NamedPlayer();
        // The listener answers exactly one request with a version string, then closes the
        // response.
        using var server = new HttpListener();
        server.Prefixes.Add("http://localhost:50080/");
        server.Start();
        Task.Run(() =>
        {
            var context = server.GetContext();
            var body = Encoding.ASCII.GetBytes("5.0.1");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        string opened = null;
        // Captures the URL the game asks to open, so no browser is started.
        System.Action<string> onOpen = url => opened = url;
        Engine.urlOpened += onOpen;
        try
        {
            Play.Start("Logo");
            Assert.True(Play.Until(() => Play.Shows("バージョンアップ！"), 10f, realTime: true));
            Play.Click("Yes");
            Assert.True(Play.Until(() => Engine.quitRequested));
            Assert.Equal(LogoScene.DownloadPageURL, opened);
        }
        finally
        {
            // Unsubscribing in finally keeps the handler from outliving the test even when an
            // assert fails.
            Engine.urlOpened -= onOpen;
        }
    }

    [Fact]
    public void TitleButtonsLeadOnOrExplainTheirRefusal()
    {
        NamedPlayer();
        Play.Start("Title");
        Play.Click("Party");
        Assert.True(Play.Shows("選択不可能"));
        Play.Click("OK");
        Play.Click("Onmyo");
        Assert.True(Play.Shows("体験版では使用できません"));
        Play.Click("OK");
        Play.Click("Config");
        Assert.True(Play.Until(() => Play.Scene == "Config"));
    }

    [Fact]
    public void ConfigSavesOnDecideAndAsksBeforeDroppingChanges()
    {
        NamedPlayer();
        Play.Start("Title");
        Play.Click("Config");
        Assert.True(Play.Until(() => Play.Scene == "Config"));
        Play.Find("SE Volume").GetComponent<UISlider>().value = 0.2f;
        Play.Find("BGM Volume").GetComponent<UISlider>().value = 0.5f;
        Engine.Step();
        // Both slider values reach the sources at once: BGM 0.5, SE 0.2.
        Assert.Equal((0.5f, 0.2f), Sources()); // heard at once
        Play.Click("Back");
        Assert.True(Play.Shows("変更されています"));
        // Answering No stays in Config with the changes kept.
        Play.Click("No");
        Play.Find("Player Name").GetComponent<UIInput>().value = "さくや";
        Play.Click("Decide");
        Assert.True(Play.Until(() => Play.Scene == "Title"));
        SaveData.Load();
        Assert.Equal("さくや", SaveData.playerName);
        Assert.Equal(0.2f, SaveData.volumeSE);
        // Resets the static volumes so only the saved values can restore them.
        SoundManager.volumeBGM = SoundManager.volumeSE = 1f; // as a new process starts
        Play.Start("Title"); // a restart: the saved volumes reach the sources, the BGM's with its fade
        Assert.Equal((0.5f, 0.2f), Sources());
        SoundManager.FadeBGM(0.5f, 0f);
        Engine.Step();
        // The fade's 0.5 scales the saved BGM volume of 0.5 to 0.25 after one step, while SE stays
        // at 0.2.
        Assert.Equal((0.25f, 0.2f), Sources());
    }

    /// <summary>The volumes of SoundManager's BGM and SE sources.</summary>
    static (float, float) Sources()
    {
        // Assumes SoundManager holds the BGM source first and the SE source second.
        var sources = Object.FindObjectOfType<SoundManager>().GetComponents<AudioSource>();
        return (sources[0].volume, sources[1].volume);
    }
}
