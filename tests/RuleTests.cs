/*
 * Tests the maze and combat rules directly, without typing commands. Each maze is a 32 by 32 grid
 * of cell values: they are read with getPositionValue, and each cell packs a two-bit side code for
 * every one of the four directions. The combat tests call attackDamage and attackHit with chosen
 * numbers, so their exact results are pinned down.
 */
using UnityEngine;
using Xunit;

/// <summary>The maze and combat rules that the commands rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// The four straight directions, in the order of their index values 0 to 3.
    /// </summary>
    static readonly mazeDirectionIndex[] straight = { mazeDirectionIndex.kUp, mazeDirectionIndex.kRight, mazeDirectionIndex.kDown, mazeDirectionIndex.kLeft };

    /// <summary>
    /// Turns the whole grid into a string, one character per cell, in x-major order, so that two
    /// mazes can be compared with a single equality.
    /// </summary>
    static string layout(Maze maze)
    {
        var cells = "";
        for (int x = 0; x < 32; x++)
            for (int y = 0; y < 32; y++)
                cells += (char)maze.getPositionValue(x, y);
        return cells;
    }

    [Fact]
    public void aSeedAlwaysGivesTheSameMazeOfOneCellWideCorridors()
    {
        var gameController = Scene.build();
        var maze = gameController.mazeManager.mazeList[0];
        var before = layout(maze);
        // Regenerating with the same seed must reproduce level 0 exactly, while level 1 must be
        // different.
        gameController.mazeManager.generateOriginalMazes(false);
        maze = gameController.mazeManager.mazeList[0];
        Assert.Equal(before, layout(maze));
        Assert.NotEqual(before, layout(gameController.mazeManager.mazeList[1]));
        int open = 0;
        for (int x = 0; x < 32; x++)
        {
            for (int y = 0; y < 32; y++)
            {
                open += maze.getPositionValue(x, y) != Maze.kWallValue ? 1 : 0;
                // No 2 by 2 square may have all four of its cells different from 255.
                if (x < 31 && y < 31)
                    Assert.False(maze.getPositionValue(x, y) != 255 && maze.getPositionValue(x + 1, y) != 255 && maze.getPositionValue(x, y + 1) != 255 && maze.getPositionValue(x + 1, y + 1) != 255);
            }
        }
        // Exactly 250 of the 1024 cells are not walls.
        Assert.Equal(250, open);
    }

    [Fact]
    public void wallsAndDoorsAgreeOnBothSidesOfAnEdge()
    {
        var maze = Scene.build().mazeManager.mazeList[0];
        int doors = 0, secretDoors = 0;
        for (int x = 0; x < 32; x++)
        {
            for (int y = 0; y < 32; y++)
            {
                var pos = new IntVector2(x, y);
                if (maze.getPositionValue(pos) == Maze.kWallValue)
                    continue;
                foreach (var d in straight)
                {
                    // Side codes sit two bits per direction at shift (int)d * 2; the opposite
                    // direction is (d + 2) & 3, so index 1 is paired with index 3, at shift 6.
                    int side = (maze.getPositionValue(pos) >> ((int)d * 2)) & 3;
                    var next = maze.stepPositionInDirection(pos, d);
                    int opposite = (maze.getPositionValue(next) >> ((((int)d + 2) & 3) * 2)) & 3;
                    // The two cells on either side of an edge must carry the same code, unless the
                    // neighbour is a wall cell, in which case this side must be 3.
                    Assert.Equal(maze.getPositionValue(next) == Maze.kWallValue ? 3 : opposite, side);
                    doors += side == 1 ? 1 : 0;
                    secretDoors += side == 2 ? 1 : 0;
                }
            }
        }
        Assert.True(doors > 0 && secretDoors > 0);
    }

    [Fact]
    public void onlyWallsBlockMovesAndOnlyOpenSidesLetSightThrough()
    {
        var maze = Scene.build().mazeManager.mazeList[0];
        var pos = new IntVector2(3, 23);
        // The cell gets a door up, a secret door to the right and a wall down, while its left side
        // keeps code 0.
        maze.setPositionValue(pos, (int)(roomFeatures.kDoorUp | roomFeatures.kSecretDoorRight | roomFeatures.kWallDown));
        Assert.True(maze.canMoveInDirection(pos, mazeDirectionIndex.kUp));
        Assert.True(maze.canMoveInDirection(pos, mazeDirectionIndex.kRight));
        Assert.False(maze.canMoveInDirection(pos, mazeDirectionIndex.kDown));
        // Only the wall blocks movement, because doors and secret doors can both be passed.
        Assert.True(maze.canMoveInDirection(pos, mazeDirectionIndex.kLeft));
        Assert.False(maze.canSeeInDirection(pos, mazeDirectionIndex.kUp));
        Assert.False(maze.canSeeInDirection(pos, mazeDirectionIndex.kRight));
        // Sight passes only through the side with code 0; a door or a secret door hides what lies
        // beyond it.
        Assert.True(maze.canSeeInDirection(pos, mazeDirectionIndex.kLeft));
        Assert.Equal(mazeDirectionIndex.kLeft, maze.directionAfterTurn(mazeDirectionIndex.kUp, turnDirection.kLeft));
        Assert.Equal(mazeDirectionIndex.kUp, maze.directionAfterTurn(mazeDirectionIndex.kLeft, turnDirection.kRight));
        Assert.Equal(mazeDirectionIndex.kRight, maze.directionAfterTurn(mazeDirectionIndex.kLeft, turnDirection.kAround));
    }

    [Fact]
    public void attackDamageScalesEachPartWithIntegerSteps()
    {
        var gameController = Scene.build();
        // Strength 1000 gives 500 both with (64,0) against (128,128) and with (64,32) against
        // (64,128), while strength 1 with (64,64) gives 0, so fractions are dropped.
        Assert.Equal(500, gameController.attackDamage(1000, new IntVector2(64, 0), new IntVector2(128, 128)));
        Assert.Equal(500, gameController.attackDamage(1000, new IntVector2(64, 32), new IntVector2(64, 128)));
        Assert.Equal(0, gameController.attackDamage(1, new IntVector2(64, 64), new IntVector2(128, 128)));
    }

    [Fact]
    public void attackHitComparesPowerLessDamageAgainstARoll()
    {
        var gameController = Scene.newGame();
        // Both generators start from the same seed, so each attackHit must use exactly one roll
        // for rolls.random() to stay in step with it; a call that used more or fewer rolls would
        // shift every later comparison.
        gameController.currentMaze.randomizer = new PseudoRandomizer("123456");
        var rolls = new PseudoRandomizer("123456");
        for (int i = 0; i < 50; i++)
        {
            Assert.Equal(rolls.random() >= 7, gameController.attackHit(10000, 1000, 0));
            Assert.Equal(rolls.random() >= 202, gameController.attackHit(1000, 10000, 0));
            // Raising the third argument to 10000 brings the threshold back to the one from the
            // first line.
            Assert.Equal(rolls.random() >= 7, gameController.attackHit(1000, 10000, 10000));
            Assert.Equal(rolls.random() >= 87, gameController.attackHit(1000, 2000, 0));
        }
    }
}
