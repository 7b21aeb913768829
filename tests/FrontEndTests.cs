/*
 * Tests the front end by booting a FrontEndScene, pressing its buttons and touching the screen,
 * then checking which screens are active, what the shared GameContext holds, the audio category
 * volumes and the files written under the save folder. Most tests start from Boot or AtMainMenu.
 * The in-game settings, string table and user data tests build only the managers they need.
 * PickPirate and Volume are helpers the tests share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class FrontEndTests : EngineTest
{
    /// <summary>
    /// GameContext is the singleton the menus write their choices into, and the play scenes read
    /// them from it; the tests read numPlayers, avatarID0..3 and loadSavedGame here.
    /// </summary>
    static GameContext Context { get { return Singleton<GameContext>.Instance; } }

    static float Volume(string category)
    {
        // First throws if no category has this name, so a missing category fails the test instead
        // of reading as zero.
        return AudioController.Instance.AudioCategories.First(c => c.Name == category).Volume;
    }

    /// <summary>Waits for the cards to stop, taps the centre card and confirms; the pirate the dialog asked about.</summary>
    static int PickPirate(FrontEndScene fe)
    {
        // Waits two seconds so the cards have settled, since the spin clip given to each card by
        // FrontEndScene lasts one second.
        Engine.Run(2f);
        // A Began frame followed by an Ended frame at the same point counts as a tap on whatever
        // card lies under the centre of the screen.
        var centre = new Vector2(Screen.width / 2, Screen.height / 2);
        Input.SetTouches(new Touch { phase = TouchPhase.Began, position = centre });
        Engine.Step();
        Input.SetTouches(new Touch { phase = TouchPhase.Ended, position = centre });
        Engine.Step();
        Assert.True(fe.Dialog.gameObject.activeSelf);
        string asked = fe.Dialog.DialogTextLabel.text; // "$doYouWantPlayerLabel_N": no table is loaded
        World.Press(fe.Dialog.ConfirmationButton);
        // Subtracting the character '1' from the last character turns the number into a zero-based
        // pirate index: a label ending in '3' gives 2.
        return asked.Last() - '1';
    }

    [Fact]
    public void SplashFadesItsLogoThenShowsTheMainMenu()
    {
        FrontEndScene fe = FrontEndScene.Boot();
        // At 2.5 seconds the splash is still showing.
        Engine.Run(2.5f);
        Assert.True(fe.Splash.gameObject.activeSelf);

        Engine.Run(2f); // the rest of the three seconds, then the one-second fade

        // An alpha of zero shows that the TweenAlpha, whose target FrontEndScene set to 0, has
        // finished.
        Assert.Equal(0f, fe.Splash.slantLogo.GetComponent<UISprite>().alpha);
        Assert.False(fe.Splash.gameObject.activeSelf);
        Assert.True(fe.Menu.gameObject.activeSelf);
    }

    [Fact]
    public void NewGameTakesPlayerCountAndPiratesThenStartsPlay()
    {
        FrontEndScene fe = FrontEndScene.AtMainMenu();
        World.Press(fe.Menu.playButton);
        Assert.True(fe.Players.gameObject.activeSelf);

        // FrontEndScene renamed numButtons[1] to "Button_2", so the dialog reads a count of 2 from
        // that name.
        World.Press(fe.Players.numButtons[1]);
        Assert.Equal("2 $players", fe.Dialog.DialogTextLabel.text);
        World.Press(fe.Dialog.CancelButton);
        Assert.False(fe.Dialog.gameObject.activeSelf);
        Assert.True(fe.Players.gameObject.activeSelf);
        // Cancelling leaves numPlayers unset, so Get returns the default of -1 it was passed.
        Assert.Equal(-1, Context.Get("numPlayers", -1));

        World.Press(fe.Players.numButtons[1]);
        World.Press(fe.Dialog.ConfirmationButton);
        Assert.True(fe.Characters.gameObject.activeSelf);
        // One pick for each of the two humans; C# evaluates the two calls left to right, so first
        // belongs to player 0.
        int first = PickPirate(fe), second = PickPirate(fe);

        Assert.True(Engine.RunUntil(() => GameStateManager.Instance.CurrentState == GameStateManager.State.GamePlay
            && !GameStateManager.Instance.Loading, 10f));
        Assert.Equal(2, Context.Get("numPlayers", 0));
        int[] avatars = Enumerable.Range(0, 4).Select(i => Context.Get("avatarID" + i, -1)).ToArray();
        Assert.Equal(new[] { first, second }, avatars[..2]);
        // Four distinct ids, all within 0..4, mean no pirate was given to two players.
        Assert.Equal(4, avatars.Distinct().Count(a => a >= 0 && a < 5)); // the computer players take two others
    }

    [Fact]
    public void ASavedGameOffersResumeOrNewGame()
    {
        FrontEndScene fe = FrontEndScene.AtMainMenu();
        // With a Progress save on disk, the play button opens the Resume screen instead of the
        // player count.
        SaveLoadManager.Instance.Save((int)GameStateManager.SaveFile.Progress);

        World.Press(fe.Menu.playButton);
        Assert.True(fe.Resume.gameObject.activeSelf);
        World.Press(fe.Resume.newGameButton);
        Assert.False(fe.Resume.gameObject.activeSelf);
        Assert.True(fe.Players.gameObject.activeSelf);

        World.Press(fe.Players.backButton);
        Assert.False(fe.Players.gameObject.activeSelf);
        Assert.True(fe.Menu.gameObject.activeSelf);

        World.Press(fe.Menu.playButton);
        World.Press(fe.Resume.resumeButton);
        // Resuming sets the flag and changes state at once, before any frame runs.
        Assert.Equal(1, Context.Get("loadSavedGame", 0));
        Assert.Equal(GameStateManager.State.GamePlay, GameStateManager.Instance.CurrentState);
    }

    [Fact]
    public void SettingsToggleMusicAndSound()
    {
        FrontEndScene fe = FrontEndScene.AtMainMenu();
        Settings settings = fe.Settings;
        World.Press(fe.Menu.settingsButton);
        Assert.True(settings.gameObject.activeSelf);
        Assert.True(settings.MusicOn.enabled && !settings.MusicOff.enabled);

        World.Press(settings.MusicToggleButton);
        Assert.False(Options.Instance.MusicEnabled);
        Assert.True(!settings.MusicOn.enabled && settings.MusicOff.enabled);
        // A muted category is set to 0.001, not zero; the other category stays at 1.
        Assert.Equal(0.001f, Volume("_MUSIC"));
        Assert.Equal(1f, Volume("_SFX"));

        World.Press(settings.SoundToggleButton);
        // Sound is toggled off and music back on, so each category has been checked in both
        // states.
        World.Press(settings.MusicToggleButton);
        Assert.False(Options.Instance.SFXEnabled);
        Assert.True(!settings.SoundOn.enabled && settings.SoundOff.enabled);
        Assert.Equal(0.001f, Volume("_SFX"));
        Assert.True(Options.Instance.MusicEnabled);
        Assert.Equal(1f, Volume("_MUSIC"));
    }

    [Fact]
    public void InGameSettingsMenuTogglesSoundAndCloses()
    {
        // No front end is booted here, only what the SettingsMenu needs: the state manager, audio
        // and string tables.
        GameStateManager.CreateInstance();
        BootTests.AudioScene();
        Scene.Make<StringTableManager>(null, s => s.stringTables = new List<string>());
        SettingsMenu menu = Scene.Make<SettingsMenu>();
        GameObject go = menu.gameObject;
        // The menu hides itself on its first frame and stays hidden until Show is called.
        Engine.Step();
        Assert.False(go.activeSelf);

        menu.Show();
        World.Press(menu.SoundToggleButton);
        Assert.False(Options.Instance.SFXEnabled);
        Assert.True(!menu.SoundOn.enabled && menu.SoundOff.enabled);
        Assert.Equal(0.001f, Volume("_SFX"));
        World.Press(menu.CancelButton);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void HelpAndCreditsOpenFromSettingsAndGoBack()
    {
        FrontEndScene fe = FrontEndScene.AtMainMenu();
        World.Press(fe.Menu.settingsButton);

        World.Press(fe.Settings.RulesButton);
        Assert.True(fe.Help.gameObject.activeSelf);
        Assert.False(fe.Settings.gameObject.activeSelf);
        World.Press(fe.Help.BackButton);
        Assert.False(fe.Help.gameObject.activeSelf);
        Assert.True(fe.Settings.gameObject.activeSelf);

        World.Press(fe.Settings.CreditsButton);
        Engine.Run(10f);
        // Ten seconds at that rate give about 0.10; the range allows for frame timing.
        Assert.InRange(fe.Credits.scrollBar.scrollValue, 0.09f, 0.11f); // 1% a second
        World.Press(fe.Credits.backButton);
        Assert.False(fe.Credits.gameObject.activeSelf);
        Assert.True(fe.Settings.gameObject.activeSelf);

        World.Press(fe.Settings.BackButton);
        Assert.True(fe.Menu.gameObject.activeSelf);
    }

    [Fact]
    public void StringTableComesFromResourcesAndAnUnknownKeyShowsItself()
    {
        // A string table file is written under a Resources folder in the save folder, and
        // UNITY_RESOURCES_PATH points the resource loader at it.
        string folder = Path.Combine(World.SaveFolder, "Resources");
        Directory.CreateDirectory(Path.Combine(folder, "StringTables"));
        // Spaces around the separator are trimmed and an escaped \n becomes a newline; the blank
        // line and the line with no separator sit before "$Two", which must still load.
        File.WriteAllText(Path.Combine(folder, "StringTables", "FrontEnd_en.txt"),
            "$Play | Play \n\nno entry here\n$Two|Line one\\nline two\n");
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", folder);
        StringTableManager tables = World.Add<StringTableManager>("StringTables");
        tables.stringTables = new List<string> { "FrontEnd" };
        // One step lets the manager load the tables it was given.
        Engine.Step();

        Assert.Equal("Play", tables.GetText("$Play"));
        Assert.Equal("Line one\nline two", tables.GetText("$Two"));
        // A key with no entry comes back unchanged.
        Assert.Equal("$Unknown", tables.GetText("$Unknown"));
    }

    [Fact]
    public void UserDataIsCachedEncryptedWithItsVersionAndReadBackWhenTheServerIsDown()
    {
        GameStateManager.CreateInstance(); // the device key
        byte[] data = Encoding.UTF8.GetBytes("{\"coins\":12}");
        // The writer fills the stream and sets the version to 3; returning true lets the write go
        // ahead.
        ContentManager.FileSyncDetails upload = ContentManager.Instance.WriteUserData("user.json",
            (MemoryStream stream, ref int version) => { stream.Write(data); version = 3; return true; });
        // Waits until the upload has left the FileUploading state.
        Assert.True(World.RunUntilAnswered(() => upload.State != ContentManager.FileSyncDetails.SyncState.FileUploading));

        Assert.Equal(ContentManager.FileSyncDetails.SyncState.Error, upload.State); // nothing answers the upload
        byte[] cached = File.ReadAllBytes(World.SavePath("user.json"));
        // The cached file is stored encrypted with the device Key and IV, and decrypting it gives
        // the bytes that were written.
        Assert.Equal(data, Encryptor.DecryptBlock(cached, Encryptor.Key, Encryptor.IV));

        Engine.Reset(); // the next run reads versions.bin again
        GameStateManager.CreateInstance();
        byte[] read = null;
        // With no server answering, the download falls back to the cached copy and hands its
        // contents to the callback.
        ContentManager.FileSyncDetails download = ContentManager.Instance.DownloadOrReadCached("user.json", null,
            (contents, version) => { read = contents; return true; }, null);
        Assert.True(World.RunUntilAnswered(() => read != null));

        // The version 3 written with the data is read back with the cache.
        Assert.Equal(3, download.CachedVersion);
        Assert.Equal(data, read);
    }

    [Fact]
    public void BackOnTheFirstScreenKeepsItShown()
    {
        FrontEndScene fe = FrontEndScene.Boot();
        // Going back from the first screen leaves the splash shown, and it still goes on to the
        // main menu.
        fe.Manager.PreviousScreen();
        Assert.True(fe.Splash.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => fe.Menu.gameObject.activeSelf, 6f));
    }
}
