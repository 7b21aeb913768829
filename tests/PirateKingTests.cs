/*
 * Walks the game through its final fight with the pirate king. Each test first calls Finale, which
 * registers the gameplay scene, adds builders for the king, the thrown ball, five gold piles and
 * the stage, and starts a turn with player 0 holding four treasures. The two human tests then call
 * ToTheFight to pass through the screens before the fight. The first throws the ball at the king
 * until his health is zero, then checks the win screen and the return to the front end. The second
 * throws nothing and waits for the try-again screen, while the computer test sets the computer's
 * win odds to 0 and then to 1.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class PirateKingTests : EngineTest
{
    /// <summary>Play where player 0's turn comes with four treasures, the king's stage among the props.</summary>
    static GamePlayManager Finale(int humans)
    {
        GamePlayScene.Register();
        var props = GamePlayScene.Props;
        props["PirateKing"] = () =>
        {
            // The king needs an Animator because the fight test plays his animator states itself
            // every frame.
            GameObject king = DuelTests.Body<PirateKing>("PirateKing", new Vector3(1, 2, 1), "PirateKing");
            king.AddComponent<Animator>();
            return king;
        };
        props["Projectile"] = () =>
        {
            // The ball is a 0.2-unit trigger body with a shadow child, and the shadow gets a
            // MeshRenderer and is set as ballShadow on the Projectile.
            GameObject ball = DuelTests.Body<Projectile>("Projectile", Vector3.one * 0.2f, trigger: true);
            GameObject shadow = World.Child(ball, "shadow");
            shadow.AddComponent<MeshRenderer>();
            ball.GetComponent<Projectile>().ballShadow = shadow.transform;
            return ball;
        };
        for (int i = 0; i < 5; i++)
        {
            // name is a new variable on each pass, so each of the five builders keeps its own
            // name, GoldPile0 to GoldPile4; a lambda reading i would see 5, its value once the
            // loop ends.
            string name = "GoldPile" + i;
            props[name] = () =>
            {
                GameObject pile = DuelTests.Body<GoldPile>(name, Vector3.one, "ProjectileCatcher");
                // Each pile can take three hits.
                pile.GetComponent<GoldPile>().healthMax = 3;
                return pile;
            };
        }
        // The king runs to and fro in front of the piles; the throws go from a dock between him and the camera.
        props["PirateKingStage"] = () => Scene.Prefab<PirateKingStage>("PirateKingStage", s =>
        {
            // The camera dock sits 6 units behind the stage centre and the projectile dock 3
            // behind, so the king is in front of both; the ground lies half a unit down and is 20
            // by 20 units.
            s.cameraDock.localPosition = new Vector3(0, 1, -6);
            s.projectileDock.localPosition = new Vector3(0, 0, -3);
            s.ground.transform.localPosition = new Vector3(0, -0.5f, 0);
            ((BoxCollider)s.ground).size = new Vector3(20, 0.1f, 20);
            for (int i = 0; i < 5; i++)
            {
                // The piles stand at x = -2 to 2, 3 units deep; the lower path runs from x = -0.6
                // to 0.6 at depth 0 and the upper path from 0.6 back to -0.6 at depth 0.5, so for
                // i = 0 the points are -0.6 and 0.6 and for i = 4 they are 0.6 and -0.6.
                s.goldPiles[i].localPosition = new Vector3(i - 2, 0, 3);
                s.lowerPath[i].localPosition = new Vector3(0.3f * i - 0.6f, 0, 0);
                s.upperPath[i].localPosition = new Vector3(0.6f - 0.3f * i, 0, 0.5f);
            }
        });
        GamePlayManager game = DuelTests.Turn(humans);
        // The current player is set to -1 before player 0's treasure count is raised.
        game.CurrentPlayerID = -1;
        game.Players[0].TreasureCollected = 4;
        return game;
    }

    /// <summary>A panel with an animation of two seconds, played when it shows, stays shown while it plays.</summary>
    static void Plays(Component panel, Animation animation)
    {
        // With automatic play off, the panel must start the two-second "show" clip itself.
        // Checking at 1.5 seconds, inside the clip's length, shows that the panel is not hidden
        // before the clip ends.
        animation.playAutomatically = false;
        animation.AddClip(new AnimationClip { length = 2f }, "show");
        Assert.True(Engine.RunUntil(() => World.Shown(panel), 40f));
        Engine.Run(1.5f);
        Assert.True(World.Shown(panel));
    }

    /// <summary>From the ready prompt through the four-treasure screen and the king's intro, shown while his
    /// voice lasts, to his fight.</summary>
    static void ToTheFight()
    {
        // A three-second boss voice line is registered, so the intro's time on screen can follow
        // its length.
        AudioController.Instance.AudioItems.Add(new AudioItem { Name = "vo_boss_first", clipLength = 3f });
        Assert.True(Engine.RunUntil(() => World.Shown(ReadyPromptPanel.Instance), 5f));
        World.Press(ReadyPromptPanel.Instance.ConfirmationButton);
        Assert.True(Engine.RunUntil(() => World.Shown(FourTreasureWin.Instance), 5f));
        Plays(PirateKingIntro.Instance, PirateKingIntro.Instance.PanelAnimation);
        Assert.True(Engine.RunUntil(() => World.Shown(MiniGameTutorial.Instance), 10f));
        World.Press(MiniGameTutorial.Instance.readyButton);
        // Runs 3.5 seconds after the tutorial's ready button is pressed, before the caller starts
        // looking at the fight.
        Engine.Run(3.5f);
    }

    [Fact]
    public void FourTreasuresTakeAHumanToThePirateKingAndThreeHitsWinTheGame()
    {
        Finale(1);
        ToTheFight();
        // These find the objects made by the prop builders that Finale registered.
        var king = (PirateKing)UnityEngine.Object.FindObjectOfType(typeof(PirateKing));
        var ball = (Projectile)UnityEngine.Object.FindObjectOfType(typeof(Projectile));
        var stage = (PirateKingStage)UnityEngine.Object.FindObjectOfType(typeof(PirateKingStage));
        Camera camera = HUDCamera.Instance.myCamera;
        // The king's animator enters its hit reaction when told of a hit, and leaves it once told it is over.
        Func<Func<bool>, bool> run = done => Engine.RunUntil(() =>
        {
            // Each frame plays Hit Reaction while the Hit bool is set and Run otherwise, then
            // tests done; run returns false after 20 seconds.
            king.myAnimator.Play(king.myAnimator.GetBool("Hit") ? "Hit Reaction" : "Run");
            return done();
        }, 20f);
        while (king.Health > 0)
        {
            // Waits until the ball is active and still in hand, ready for the next throw.
            Assert.True(run(() => ball.IsActive() && !ball.IsThrown()));
            // The swipe starts at the projectile dock's screen point and ends at the king, aimed
            // 0.05 above him and 0.1 beyond.
            DuelTests.Touch(camera.WorldToScreenPoint(stage.projectileDock.position),
                            camera.WorldToScreenPoint(king.myTransform.position + new Vector3(0, 0.05f, 0.1f)));
            // Waits for the throw to finish before the king's health is checked.
            Assert.True(run(() => !ball.IsThrown()));
            // After the last hit he is not expected to run again, so the loop stops here.
            if (king.Health == 0) break;
            // Over his hit, he runs on with his run animation playing.
            Vector3 hit = king.myTransform.position;
            Assert.True(run(() => king.myTransform.position != hit));
            // His Speed parameter must be positive once he has moved off the spot where he was
            // hit.
            Assert.True(king.myAnimator.GetFloat("Speed") > 0f);
        }
        Assert.True(run(() => World.Shown(GameWin.Instance)));
        // No save.dat may remain once the game has been won.
        Assert.False(File.Exists(World.SavePath("save.dat")));
        Assert.True(Engine.RunUntil(() => World.Shown(ReadyPromptPanel.Instance), 10f));
        World.Press(ReadyPromptPanel.Instance.ConfirmationButton);
        Assert.True(Engine.RunUntil(() => GameStateManager.Instance.CurrentState == GameStateManager.State.FrontEnd, 5f));
    }

    [Fact]
    public void ALossToThePirateKingGivesTryAgainThenThePlayerReturnsAndNewTreasuresAppear()
    {
        GamePlayManager game = Finale(1);
        int treasures = game.Treasures.Count;
        ToTheFight();
        // No throw is made, so the fight is lost and the try-again panel must play its clip.
        Plays(TryAgainScreen.Instance, TryAgainScreen.Instance.PanelAnimation);
        // Two treasures more than before the fight must appear.
        Assert.True(Engine.RunUntil(() => game.Treasures.Count == treasures + 2, 20f));
        // At least one renderer under player 0 is enabled again, which shows the player has
        // returned.
        Assert.Contains(game.Players[0].GetComponentsInChildren<Renderer>(), r => r.enabled);
    }

    [Fact]
    public void AComputersFightWithThePirateKingIsDecidedAtRandom()
    {
        GamePlayManager game = Finale(0);
        // Player 1 also has four treasures, so the computers can reach the king.
        game.Players[1].TreasureCollected = 4;
        PirateKingMiniGame.Setting odds = GameSettings.Instance.PirateKingMiniGameSetting;
        // With odds 0 the computer loses, which the notification label reports.
        odds.aiWinOdds = 0f;
        int treasures = game.Treasures.Count;
        Assert.True(Engine.RunUntil(() => AINotification.Instance.notificationLabel0.text == "$BaracleBillBeatsAI0", 20f));
        Assert.True(Engine.RunUntil(() => game.Treasures.Count == treasures + 2, 20f));
        // The odds are raised to 1 so that the next computer fight is won.
        odds.aiWinOdds = 1f;
        Assert.True(Engine.RunUntil(() => World.Shown(GameWin.Instance), 30f));
        // Player 1 must hold the turn when the game is won.
        Assert.Equal(1, game.CurrentPlayerID);
        Assert.False(File.Exists(World.SavePath("save.dat")));
    }
}
