using UnityEngine;
using Xunit;

public class GamePlayTests : EngineTest
{
    [Fact]
    public void NewGameMakesFourPlayersAndTreasures()
    {
        GamePlayManager game = GamePlayScene.Start(numPlayers: 1);
        Engine.Step();
        Assert.Equal(4, game.Players.Count);
        Assert.False(game.Players[0].IsAI);
        Assert.True(game.Players[3].IsAI);
        Assert.Equal(4, game.Treasures.Count);
    }
}
