using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The board game: new game and turns, the globe, event cards, portals and treasure, save and resume, tutorials.</summary>
public class GamePlayTests : EngineTest
{
    static GamePlayManager Game { get { return GamePlayManager.Instance; } }

    /// <summary>A touch at each point in turn, a frame each: it begins at the first and ends at the last.</summary>
    static void Touch(Camera camera, params Vector3[] world)
    {
        for (int i = 0; i <= world.Length; i++)
        {
            Vector3 p = camera.WorldToScreenPoint(world[System.Math.Min(i, world.Length - 1)]);
            Input.SetTouches(new Touch { position = p, phase = i == 0 ? TouchPhase.Began : i == world.Length ? TouchPhase.Ended : TouchPhase.Moved });
            Engine.Step();
        }
    }

    /// <summary>Answers the prompt (ready or skip) once it shows; gives its label.</summary>
    static string Confirm()
    {
        Assert.True(Engine.RunUntil(() => ReadyPromptPanel.Instance.gameObject.activeSelf, 20f));
        string label = ReadyPromptPanel.Instance.ConfirmationLabel.text;
        World.Press(ReadyPromptPanel.Instance.ConfirmationButton);
        return label;
    }

    /// <summary>Skips the intro tutorial, the game's first action; gives the prompt's label.</summary>
    static string SkipIntro()
    {
        string label = Confirm();
        Assert.True(Engine.RunUntil(() => Game.CurrentPlayerID == -1, 1f));
        return label;
    }

    /// <summary>The human's ready prompt and spin: a tap on the spinner's button, or a flick of its wheel.</summary>
    static int ReadyAndSpin(bool flick = false)
    {
        Confirm();
        Spinner spinner = null;
        Assert.True(Engine.RunUntil(() => (spinner = (Spinner)Object.FindObjectOfType(typeof(Spinner))) != null, 5f));
        Engine.Run(1f);
        Transform wheel = spinner.wheel.transform;
        if (flick) Touch(HUDCamera.Instance.myCamera, wheel.position + 0.8f * wheel.right, wheel.position + 0.8f * wheel.forward);
        else Touch(HUDCamera.Instance.myCamera, spinner.button.transform.position);
        Assert.True(Engine.RunUntil(() => Game.Path.Count > 0, 20f));
        return Singleton<GameContext>.Instance.Get("diceRoll", 0);
    }

    /// <summary>Taps the cells one by one on the globe as the human picks a path.</summary>
    static void Walk(params int[] cells)
    {
        foreach (int cell in cells)
        {
            Engine.Run(1f);
            Touch(Camera.main, Planet.Instance.GetCell(cell).center);
        }
    }

    /// <summary>A path of the given steps from the cell over free cells, away from players and treasures.</summary>
    static int[] FreePath(int from, int steps)
    {
        var path = new System.Collections.Generic.List<int> { from };
        while (path.Count <= steps)
        {
            Cell c = Planet.Instance.GetCell(path[path.Count - 1]);
            path.Add(c.n.Take(c.sides).First(n => !path.Contains(n) && Planet.Instance.GetCell(n).walkable && Planet.Instance.GetCell(n).playerID == -1
                && !Game.Treasures.Any(t => t.CellID == n) && !Game.CardLocations.Contains(n) && !Game.PortalLocations.Contains(n)));
        }
        return path.Skip(1).ToArray();
    }

    [Fact]
    public void NewGameTurnsGoRoundThePlayers()
    {
        Random.seed = 6;
        GamePlayManager game = GamePlayScene.Start(numPlayers: 1);

        Engine.Step();
        Assert.Equal(new[] { false, true, true, true }, game.Players.Select(p => p.IsAI));
        Assert.Equal(new[] { 0, 1, 2, 3 }, game.Players.Select(p => p.AvatarID));
        Assert.Equal(GamePlayScene.Hideouts, game.Players.Select(p => p.CellID));
        Assert.Equal(4, game.Treasures.Select(t => t.CellID).Distinct().Count());

        Assert.Equal("$Skip", SkipIntro());
        int roll = ReadyAndSpin();
        Assert.InRange(roll, 1, 4);
        int[] path = FreePath(game.Players[0].CellID, roll);
        Walk(path);
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == 1, 20f));
        Assert.Equal(path.Last(), game.Players[0].CellID);
        Assert.Equal(1, game.Round);

        Assert.True(Engine.RunUntil(() => game.Round == 2, 200f));
        Assert.Equal(0, game.CurrentPlayerID);
        for (int i = 1; i < 4; i++) Assert.NotEqual(GamePlayScene.Hideouts[i], game.Players[i].CellID);
    }

    [Fact]
    public void GlobeCellsNeighboursAndPaths()
    {
        GamePlayScene.Start(numPlayers: 1);
        Planet planet = Planet.Instance;
        Cell[] cells = Enumerable.Range(0, 162).Select(planet.GetCell).ToArray();
        Assert.Equal(12, cells.Count(c => c.sides == 5));
        Assert.Equal(150, cells.Count(c => c.sides == 6));
        foreach (Cell c in cells)
        {
            int[] n = c.n.Take(c.sides).ToArray();
            Assert.Equal(c.sides, n.Distinct().Count(i => i != c.id));
            Assert.All(n, i => Assert.True(planet.IsNeighbor(i, c.id)));
            Assert.All(n, i => Assert.InRange(Vector3.Distance(c.center, cells[i].center), 0.1f, 0.35f));
        }
        Assert.Equal(53, cells.Count(c => planet.IsLand(c.id)));
        Assert.All(GamePlayScene.Hideouts, h => Assert.True(planet.IsLand(h)));

        // Cells 0 and 2 are opposite corners of the icosahedron, twelve steps apart.
        var path = planet.FindPath(0, 2, -1);
        Assert.Equal(13, path.Count);
        Assert.Equal(new[] { 0, 2 }, new[] { path[0], path[12] });
        for (int i = 1; i < path.Count; i++) Assert.True(planet.IsNeighbor(path[i - 1], path[i]));
        Assert.Equal(path, planet.FindPath(0, 2, 12));
        Assert.Null(planet.FindPath(0, 2, 11));
    }

    /// <summary>Lands the human on the turn's card and taps the last of the three dealt; gives their types.</summary>
    static CardType[] DrawCard()
    {
        var path = Planet.Instance.FindPath(Game.GetCurrentPlayer().CellID, Game.CardLocations.Single(), -1);
        Walk(path.Skip(1).ToArray());
        Card[] cards = null;
        Assert.True(Engine.RunUntil(() => (cards = Object.FindObjectsOfType(typeof(Card)).Cast<Card>().ToArray()).Length == 3, 10f));
        Engine.Run(1.2f);
        Touch(HUDCamera.Instance.myCamera, cards[2].myCollider.bounds.center);
        return cards.Select(c => c.Type).ToArray();
    }

    [Fact]
    public void EventCardsDealtByTreasureWeightMoveOrSendHome()
    {
        Random.seed = 6;
        GamePlayManager game = GamePlayScene.Start(numPlayers: 2);
        // A player with no treasure draws only moves of one to three, one with a treasure only back to base.
        foreach (CardManager.CardData card in CardManager.Instance.cardList)
            card.weight = new[] { card.type <= CardType.MovementPlusThree ? 1f : 0, card.type == CardType.MovementBackToBase ? 1f : 0, 0, 0, 0 };
        game.Players[1].TreasureCollected = 1;
        SkipIntro();

        ReadyAndSpin(flick: true);
        Assert.Equal(new[] { CardType.MovementPlusTwo, CardType.MovementPlusThree, CardType.MovementPlusOne }, DrawCard());
        Assert.True(Engine.RunUntil(() => game.Path.Count > 0, 10f));
        Assert.Equal(1, Singleton<GameContext>.Instance.Get("diceRoll", 0));
        int[] path = FreePath(game.Players[0].CellID, 1);
        Walk(path);
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == 1, 20f));
        Assert.Equal(path.Last(), game.Players[0].CellID);

        ReadyAndSpin();
        Assert.Equal(new[] { CardType.MovementBackToBase, CardType.MovementBackToBase, CardType.MovementBackToBase }, DrawCard());
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == 2, 20f));
        Assert.Equal(GamePlayScene.Hideouts[1], game.Players[1].CellID);
        Assert.Equal(0, game.Players[1].TreasureCollected);
    }

    [Fact]
    public void EveryPlayerRollsTheDuelOddsAndOnlyALosingHumanIsOfferedTheSuperCard()
    {
        Random.seed = 6;
        GamePlayManager game = GamePlayScene.Start(numPlayers: 2);
        typeof(GamePlayManager).GetProperty("Round").SetValue(game, 5);
        // Only the super card weighs: a draw gives the duel card from a duel deck, the super card if
        // the deck holds it, else the deck's first card.
        foreach (CardManager.CardData data in CardManager.Instance.cardList)
            data.weight = Enumerable.Repeat(data.type == CardType.SuperCard ? 1f : 0, 5).ToArray();
        Card card = PropManager.Instance.CreateProp("CardCenter", Vector3.zero, Quaternion.identity).GetComponent<Card>();
        CardType Draw(int player, bool duelOdds)
        {
            game.CurrentPlayerID = player;
            if (duelOdds) Assert.True(CardManager.Instance.ShouldPlayerDrawCard(player));
            else CardManager.Instance.GenerateCardPool(player, false);
            CardManager.Instance.DrawCard(card);
            return card.Type;
        }

        foreach (Player p in game.Players) p.TreasureCollected = 3;
        for (int p = 0; p < 4; p++)
            Assert.InRange(Enumerable.Range(0, 200).Count(_ => Draw(p, true) == CardType.PlayerDuel), 50, 110);

        // Players 1 (a human) and 3 (a computer) have no treasure: each is the losing player on its own turn.
        // Their decks are built without the duel roll, which a player with no treasure always wins.
        for (int p = 0; p < 4; p++) game.Players[p].TreasureCollected = p % 2 == 0 ? 1 : 0;
        Assert.Equal(new[] { CardType.MovementPlusOne, CardType.SuperCard, CardType.MovementPlusOne, CardType.MovementPlusOne },
            Enumerable.Range(0, 4).Select(p => Draw(p, false)));
    }

    [Fact]
    public void ARollAtTheTopOfItsRangeDrawsTheLastPooledCard()
    {
        GamePlayManager game = GamePlayScene.Start(numPlayers: 1);
        game.CurrentPlayerID = 0;
        CardManager.Instance.GenerateCardPool(0, false);
        Card card = PropManager.Instance.CreateProp("CardCenter", Vector3.zero, Quaternion.identity).GetComponent<Card>();
        Random.seed = 24917099; // its first value is 1
        CardManager.Instance.DrawCard(card);
        Assert.Equal(CardType.PlayerDuel, card.Type);
    }

    /// <summary>Treasures round the human's hideout before its first spin: on every neighbour, or on
    /// all but one and the cells behind it, so that the one free cell lies on a treasure's path.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NoCardIsShownWhenNoFreeCellIsNear(bool oneFree)
    {
        Random.seed = 6;
        GamePlayManager game = GamePlayScene.Start(numPlayers: 1);
        SkipIntro();
        Cell home = Planet.Instance.GetCell(game.Players[0].CellID);
        int[] near = home.n.Take(home.sides).ToArray();
        Cell free = Planet.Instance.GetCell(near[0]);
        var blocked = oneFree ? near.Skip(1).Concat(free.n.Take(free.sides).Where(c => c != home.id && !near.Contains(c))) : near;
        foreach (int cell in blocked) game.SpawnTreasure(Planet.Instance.GetCell(cell));

        // The analysis of the move threw or never ended, so it runs apart, in a time limit.
        var spin = System.Threading.Tasks.Task.Run(() => ReadyAndSpin());
        Assert.True(spin.Wait(60000));
        Assert.InRange(spin.Result, 2, 4);
        Assert.Empty(game.CardLocations);
    }

    /// <summary>A new game where the human has spun, with a portal beside it, as the move analysis shows
    /// one from the second round on; gives the portal's cell.</summary>
    static int SpunBesideAPortal()
    {
        Random.seed = 6;
        GamePlayScene.Start(numPlayers: 1);
        SkipIntro();
        ReadyAndSpin();
        int portal = FreePath(Game.Players[0].CellID, 1)[0];
        Game.ShowPortal(Planet.Instance.GetCell(portal));
        return portal;
    }

    [Fact]
    public void PortalTeleportsAndNewTreasureTakesAFreeLandCell()
    {
        int portal = SpunBesideAPortal();
        GamePlayManager game = Game;
        game.QueueAction(new NewTreasureAction(true));
        int[] before = game.Treasures.Select(t => t.CellID).ToArray();
        Walk(portal);
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == 1, 30f));

        int cell = game.Players[0].CellID;
        Assert.NotEqual(portal, cell);
        Assert.True(Vector3.Distance(Planet.Instance.GetCell(portal).center, Planet.Instance.GetCell(cell).center) < 1.2f); // near, not across the globe
        Assert.DoesNotContain(cell, GamePlayScene.Hideouts.Concat(game.Treasures.Select(t => t.CellID)));
        Assert.Equal(1, game.Players[0].TeleportsUsed);
        Assert.Empty(game.PortalLocations);

        Assert.Equal(before, game.Treasures.Take(4).Select(t => t.CellID));
        int added = game.Treasures[4].CellID;
        Assert.True(Planet.Instance.IsLand(added));
        Assert.False(Planet.Instance.GetCell(added).empty);
        Assert.All(before.Concat(GamePlayScene.Hideouts), c => Assert.Null(Planet.Instance.FindPath(c, added, 2)));
    }

    static string[] Board(GamePlayManager game)
    {
        return game.Players.Select(p => $"{p.AvatarID} {p.CellID} {p.IsAI} {p.TreasureCollected} {p.TeleportsUsed}")
            .Concat(game.Treasures.Select(t => "treasure " + t.CellID)).Append($"round {game.Round} player {game.CurrentPlayerID}").ToArray();
    }

    [Fact]
    public void SavedGameResumesWithItsQueuedActions()
    {
        int portal = SpunBesideAPortal();
        GamePlayManager game = Game;
        Walk(portal);
        // The move has ended on the portal and the teleport it queued has begun: the save holds it.
        Assert.True(Engine.RunUntil(() => game.PortalLocations.Count == 2, 10f));
        Assert.True(System.IO.File.Exists(World.SavePath("save.dat")));
        string[] saved = Board(game);

        GamePlayManager resumed = GamePlayScene.Start(numPlayers: 1, loadSavedGame: true);
        Assert.NotSame(game, resumed);
        Assert.Equal(saved, Board(resumed));
        Assert.True(Engine.RunUntil(() => resumed.Players[0].TeleportsUsed == 1, 15f));
        Assert.NotEqual(portal, resumed.Players[0].CellID);
        Assert.Equal(0, resumed.CurrentPlayerID);
    }

    [Fact]
    public void ACardDrawResumedFromItsSaveLeavesNoCardOnTheBoard()
    {
        Random.seed = 6;
        GamePlayManager game = GamePlayScene.Start(numPlayers: 2);
        SkipIntro();
        ReadyAndSpin(flick: true);
        // The move has ended on the card and the draw has begun: the save holds it.
        DrawCard();
        GamePlayManager resumed = GamePlayScene.Start(numPlayers: 2, loadSavedGame: true);
        Assert.NotSame(game, resumed);
        Assert.Empty(resumed.CardLocations);
        Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType(typeof(Card)).Length == 3, 10f));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void IntroAndDuelTutorialsRunToTheirEndOrAreSkipped(bool skip)
    {
        GamePlayScene.Register();
        Engine.Scenes["GamePlayAudio"] = () =>
        {
            AudioController audio = BootTests.AudioScene();
            audio.AudioItems.Add(new AudioItem { Name = "vo_bb_startspeech", clipLength = 15f });
            audio.AudioItems.Add(new AudioItem { Name = "vo_bb_tutorial_duel_1", clipLength = 18f });
        };
        GamePlayManager game = GamePlayScene.Start(numPlayers: 1);
        // As the move analysis queues it the first time a human has a rival in reach.
        game.QueueAction(new DuelTutorialAction(0, 1));
        foreach (float voiceOver in new[] { 15f, 18f })
        {
            GameObject max = MaxHelp.Instance.gameObject;
            Assert.True(Engine.RunUntil(() => max.activeSelf, 3f));
            float start = Time.time;
            if (skip) Assert.Equal("$Skip", Confirm());
            Assert.True(Engine.RunUntil(() => !max.activeSelf, 25f));
            if (skip) Assert.InRange(Time.time - start, 1.5f, 2f);
            else Assert.InRange(Time.time - start, voiceOver - 0.1f, voiceOver + 0.5f); // Max leaves as the voice-over ends
        }
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == 0, 1f));
    }

    [Fact]
    public void PathSteppingBackAndADuelAskedThenCancelled()
    {
        Random.seed = 6;
        GamePlayManager game = GamePlayScene.Start(numPlayers: 2);
        Singleton<GameContext>.Instance.Set("triggeredDuelTutorial", 1);
        SkipIntro();
        int roll = ReadyAndSpin();
        // Player 0 heads for player 1's hideout three cells away, stepping back and cutting back on the way.
        Walk(76, 75, 75);
        Assert.Equal(new[] { 150, 76 }, game.Path);
        Walk(150);
        Assert.Equal(new[] { 150 }, game.Path);
        Walk(new[] { 76, 75 }.Concat(FreePath(75, roll - 2)).ToArray());
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == 1, 20f));
        int rival = game.Players[0].CellID;

        ReadyAndSpin();
        Singleton<GameContext>.Instance.Set("diceRoll", 9); // a super card's move
        var path = Planet.Instance.FindPath(4, rival, -1);
        Walk(path.Skip(1).ToArray());
        Confirmation dialog = (Confirmation)Object.FindObjectOfType(typeof(Confirmation));
        Assert.NotNull(dialog);
        Assert.Equal(path, game.Path);
        World.Press(dialog.CancelButton);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.Equal(path.Take(path.Count - 1), game.Path);
        int free = FreePath(4, 1)[0];
        Walk(free);
        Assert.Equal(new[] { 4, free }, game.Path);
    }
}
