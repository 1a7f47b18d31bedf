/*
 * Checks that the game is already being played once Scene.newGame returns, with an empty status
 * line and the prompt ready for typing.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void aKeyDuringTheIntroStartsANewGameAtThePrompt()
    {
        var gameController = Scene.newGame();
        Assert.True(gameController.playingGame);
        Assert.Equal(0, gameController.player.mazeLevel);
        Assert.Equal("EMPTY                      EMPTY", Scene.text(gameController, drawableScreenIndex.kStatusScreen, 0));
        // Row 1 of the bottom screen holds the prompt, and typed letters appear in capitals before
        // the cursor.
        Assert.Equal(". _", Scene.text(gameController, drawableScreenIndex.kBottomScreen, 1));
        Scene.play("mo", 0.1f);
        Assert.Equal(". MO_", Scene.text(gameController, drawableScreenIndex.kBottomScreen, 1));
        Assert.Empty(Engine.errors);
    }
}
