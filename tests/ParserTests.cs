/*
 * Checks that Parser turns the words typed on a line into whole keywords, and rejects the line
 * when any word fails to match.
 */
using System.Linq;
using Xunit;

public class ParserTests
{
    static string parse(Parser parser, string line)
    {
        // Splits the line on spaces and joins the names of the keywords that are found; a rejected
        // line gives an empty string.
        return string.Join(" ", parser.parseWordsIntoKeywords(line.Split(' ')).Select(k => k.name));
    }

    [Fact]
    public void wordsMatchTheOneKeywordTheyArePrefixesOf()
    {
        var parser = Scene.build().keyboardController.parser;
        // Any prefix that belongs to a single keyword is enough, so G L TO expands to GET LEFT
        // TORCH.
        Assert.Equal("GET LEFT TORCH", parse(parser, "G L TO"));
        Assert.Equal("GET RIGHT SEER SCROLL", parse(parser, "GET R SE SC"));
        Assert.Equal("MOVE", parse(parser, "MOVE"));
        Assert.Equal("TURN AROUND", parse(parser, "T A"));
        Assert.Equal("INCANT KINDLE", parse(parser, "INCANT KINDLE"));
    }

    [Fact]
    public void ambiguousUnknownAndIncompleteCommandsAreRejected()
    {
        var parser = Scene.build().keyboardController.parser;
        // Rejected lines include a prefix shared by several keywords, an over-long word, an
        // argument the verb doesn't take, a missing argument, a wrong item name and the ambiguous
        // prefix S.
        Assert.Equal("", parse(parser, "Z"));
        Assert.Equal("", parse(parser, "MOVES"));
        Assert.Equal("", parse(parser, "MOVE UP"));
        Assert.Equal("", parse(parser, "ATTACK"));
        Assert.Equal("", parse(parser, "GET LEFT"));
        Assert.Equal("", parse(parser, "GET LEFT SEER TORCH"));
        Assert.Equal("", parse(parser, "GET LEFT S"));
    }

    [Fact]
    public void saveAndLoadTakeAnOptionalName()
    {
        var parser = Scene.build().keyboardController.parser;
        // The word after ZSAVE is not a keyword; it is stored in saveGameName instead of appearing
        // in the result.
        Assert.Equal("ZSAVE", parse(parser, "ZS CAVE"));
        Assert.Equal("CAVE", GameController.sharedController.saveGameName);
        parse(parser, "ZLOAD");
        // ZLOAD with no name sets saveGameName to the empty string, so a name stored earlier does
        // not carry over.
        Assert.Equal("", GameController.sharedController.saveGameName);
    }
}
