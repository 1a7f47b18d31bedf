/*
 * Checks how keystrokes are edited and submitted at the prompt; Scene.bottom returns the rows of
 * the bottom screen separated by "|".
 */
using Xunit;

public class KeyboardTests
{
    [Fact]
    public void backspaceTakesLettersBackButNotThePrompt()
    {
        var gameController = Scene.newGame();
        // Three backspaces follow only two letters, and the extra one must not erase the ". "
        // prompt.
        Scene.play("lo\b\b\bk", 0.1f);
        Assert.Equal("|. K_||", Scene.bottom(gameController));
    }

    [Fact]
    public void anEmptyLineGivesANewPromptAndAnUnknownCommandIsMarked()
    {
        var gameController = Scene.newGame();
        Scene.play("\nfly\n", 0.2f);
        Assert.Equal("|.|. FLY ???|. _", Scene.bottom(gameController));
        // Scrolling the bottom screen by -8 shifts the visible text down by one row.
        gameController.screen.scrollScreenVertically(drawableScreenIndex.kBottomScreen, -8);
        Assert.Equal("||.|. FLY ???", Scene.bottom(gameController));
    }

    [Fact]
    public void aLineThatReaches31CharactersRuns()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        // The line is 4 + 27 = 31 characters long and runs without a newline, moving the player
        // one cell and opening a new prompt.
        Scene.play("move" + new string(' ', 27), 1f);
        Assert.Equal(4, gameController.player.mapPosition.x);
        Assert.EndsWith(". _", Scene.bottom(gameController));
    }
}
