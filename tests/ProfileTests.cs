/*
 * Checks that the profile survives a restart. Launch mimics a fresh start: it resets the engine
 * and the social state, adds LaunchGame and runs until loading is done. Each test saves or writes
 * a profile, launches again and checks which values came back.
 */
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class ProfileTests : EngineTest
{
    /// <summary>A start of the game as the device makes it: a new engine, a signed-out user, LaunchGame.</summary>
    static void Launch()
    {
        Engine.Reset();
        Social.Reset();
        new GameObject("Boot").AddComponent<LaunchGame>();
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);
    }

    [Fact]
    public void ProfileIsSavedEncryptedAndLoadsIntoTheNextLaunch()
    {
        Launch();
        Options.Instance.MusicEnabled = false;
        SaveLoadManager.Instance.Save((int)GameStateManager.SaveFile.Profile);

        byte[] file = File.ReadAllBytes(World.SavePath("profile.dat"));
        Assert.Equal(new byte[] { 1, 1 }, file[..2]); // version, encrypted
        // The key name must not appear as ASCII text, so the saved body is not plain text.
        Assert.DoesNotContain("musicEnabled", Encoding.ASCII.GetString(file));

        Launch();
        Assert.False(Options.Instance.MusicEnabled);
        // Values that were never changed keep their defaults after loading.
        Assert.True(Options.Instance.SFXEnabled);
    }

    [Fact]
    public void AProfileThatDoesNotDecryptLeavesTheDefaults()
    {
        // The file has the two header bytes that mark it as encrypted, but its body is plain text.
        // Launching must still reach the front end with the default music setting.
        File.WriteAllBytes(World.SavePath("profile.dat"), Encoding.ASCII.GetBytes("\x01\x01musicEnabled>System.Int32:0\n"));

        Launch();

        Assert.Equal(GameStateManager.State.FrontEnd, GameStateManager.Instance.CurrentState);
        Assert.True(Options.Instance.MusicEnabled);
    }

    [Fact]
    public void StatsAndAchievementsComeBackAndProgressIsSentAtSignIn()
    {
        Launch();
        StatsManager.Instance.Increment(StatsManager.Field.DuelsWon, 1);
        StatsManager.Instance.Increment(StatsManager.Field.DuelsWon, 1);
        SocialManager.Instance.ReportAchievement(SocialManager.ID.Duels, 3, 15);
        // Progress of 3 out of 15 is reported first, then 2 out of 15. Nothing is sent while the
        // user is signed out.
        SocialManager.Instance.ReportAchievement(SocialManager.ID.Duels, 2, 15); // progress never goes down
        Assert.Empty(Social.Reported);
        SaveLoadManager.Instance.Save((int)GameStateManager.SaveFile.Profile);

        Launch();

        Assert.Equal(2, StatsManager.Instance.Get(StatsManager.Field.DuelsWon));
        Assert.Equal(0, StatsManager.Instance.Get(StatsManager.Field.BatKills));
        var sent = Assert.Single(Social.Reported);
        Assert.Equal("Duels", sent.Key);
        // Only the higher progress comes back: 3 out of 15 is 20 percent.
        Assert.Equal(20.0, sent.Value, 3);
    }
}
