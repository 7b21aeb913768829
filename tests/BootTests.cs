/*
 * Boots the game from a LaunchGame component with the FrontEndAudio scene registered, runs the
 * engine until loading ends, then checks the front-end state, the session and event singletons,
 * the hidden loading screen, the reset player count and the audio volumes.
 */
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
    /// <summary>The FrontEndAudio scene holds the AudioController with the game's categories.</summary>
    public static AudioController AudioScene()
    {
        AudioController audio = World.Add<AudioController>("AudioController");
        // Volumes start at 0.5 so the final checks for 1 show booting raised them.
        audio.AudioCategories.Add(new AudioCategory { Name = "_MUSIC", Volume = 0.5f });
        audio.AudioCategories.Add(new AudioCategory { Name = "_SFX", Volume = 0.5f });
        return audio;
    }

    [Fact]
    public void LaunchGameBootsToTheFrontEnd()
    {
        Engine.Scenes["FrontEndAudio"] = () => AudioScene();
        // Set to 3 so the final check for 0 shows booting cleared it.
        Singleton<GameContext>.Instance.Set("numPlayers", 3);

        new GameObject("Boot").AddComponent<LaunchGame>();
        Assert.True(GameStateManager.Instance.Loading);
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);

        Assert.Equal(GameStateManager.State.FrontEnd, GameStateManager.Instance.CurrentState);
        Assert.True(SessionManager.DoesInstanceExist());
        Assert.True(EventTracker.DoesInstanceExist());
        Assert.False(LoadingScreen.Instance.visible);
        Assert.Equal(0, Singleton<GameContext>.Instance.Get("numPlayers", 0));
        AudioController audio = AudioController.Instance;
        Assert.Equal(1f, audio.AudioCategories[0].Volume);
        Assert.Equal(1f, audio.AudioCategories[1].Volume);
    }
}
