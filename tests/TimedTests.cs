/*
 * Covers what happens on game time alone: creature movement and attacks, the creature spawned
 * every 300 seconds, the heartbeat, fainting, death, a burning torch, the end of each level's
 * boss, and the escape menu. Most tests fix the maze randomizer's seed and start a creature's
 * actionTimer coroutine by name so that its behaviour repeats. Menu controls are driven by typed
 * lines that begin with "/" followed by the control's name.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>What happens on game time without a typed command, and the menu.</summary>
public class TimedTests
{
    /// <summary>
    /// Takes the creature that Scene.creatureHere returns and moves it to the given cell.
    /// </summary>
    static Creature creatureAt(GameController gameController, int x, int y)
    {
        var creature = Scene.creatureHere(gameController);
        creature.mapPosition = new IntVector2(x, y);
        return creature;
    }

    [Fact]
    public void creaturesPickUpItemsWalkTowardThePlayerAndAttack()
    {
        var gameController = Scene.newGame();
        var creatures = gameController.mazeManager.creatureManager;
        // Called before the creature is placed and started by hand.
        creatures.activateCreaturesOnLevel(-1);
        var creature = creatureAt(gameController, 6, 23);
        creature.powerLevel = 24000;
        creature.attackStrengthPhysical = 4;
        var item = PrefabFactory.gameObjectForPrefabName("haleFlask").GetComponent<Item>();
        item.mapPosition = new IntVector2(6, 23);
        gameController.currentMaze.itemsOnFloor.Add(item);
        gameController.currentMaze.randomizer = new PseudoRandomizer("123456");
        creature.inactive = false;
        // The creature is woken by hand and its actionTimer coroutine is started by name, which is
        // what lets it act on game time.
        creature.StartCoroutine("actionTimer");
        Scene.play("", 4f);
        // Within 4 seconds the creature picks up the flask lying on its own cell.
        Assert.Contains(item, creature.items);
        Assert.Empty(gameController.currentMaze.itemsOnFloor);
        var heartDelay = gameController.player.heartDelay;
        Scene.play("", 20f);
        Assert.Equal(gameController.player.mapPosition, creature.mapPosition);
        Assert.True(gameController.player.damage > 0);
        // A smaller heartDelay means the player's heart now beats faster after the attacks.
        Assert.True(gameController.player.heartDelay < heartDelay);
    }

    [Fact]
    public void aRandomCreatureIsMadeEvery300SecondsAndWakesAtTheNextLevelChange()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        var creatures = gameController.mazeManager.creatureManager.creatureLists[0].creatures;
        var count = creatures.Count;
        Scene.play("", 301f);
        Assert.Equal(count + 1, creatures.Count);
        var made = creatures.Last();
        // A newly made creature starts inactive and stays so until the level changes.
        Assert.True(made.inactive);
        Scene.play("climb down\n", 4f);
        Scene.play("climb up\n", 4f);
        Assert.False(made.inactive);
        // Waking gives the creature a real map cell instead of (-1,-1).
        Assert.NotEqual(new IntVector2(-1, -1), made.mapPosition);
        Scene.calm(gameController);
        Scene.play("", 301f);
        Assert.Equal(count + 2, creatures.Count);
        made.inactive = false;
        // Running the new creature for 6 seconds must log no engine errors.
        made.StartCoroutine("actionTimer");
        Scene.play("", 6f);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void theHeartBeatsFasterWithDamageWhichWearsOff()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        // Counts how often heartsLarge[0] flips between active and inactive over the given
        // seconds, stepping the engine one 1/60-second frame at a time, so 3 seconds is 180
        // frames.
        int beats(float seconds)
        {
            int count = 0;
            var large = gameController.heartsLarge[0].activeSelf;
            for (int frame = 0; frame < seconds * 60; frame++)
            {
                Engine.Advance(1 / 60f);
                count += large != gameController.heartsLarge[0].activeSelf ? 1 : 0;
                large = gameController.heartsLarge[0].activeSelf;
            }
            return count;
        }
        var calmBeats = beats(3);
        gameController.player.damage = 2000;
        // calcHeartDelay is called after damage is set so that the faster beat applies at once
        // instead of waiting for a later update.
        gameController.player.calcHeartDelay();
        Assert.True(beats(3) > calmBeats * 2);
        // The damage must have worn off partly during the 3 seconds but not all the way to 0.
        Assert.InRange(gameController.player.damage, 1, 1999);
    }

    [Fact]
    public void thePlayerFaintsAndRecovers()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        Scene.give(gameController, hand.kLeft, "abyeFlask");
        // With damage at 500, the flask's damage causes a faint, while damage at 1000 in the next
        // test ends the game.
        gameController.player.damage = 500;
        Scene.play("use left\n", 1f);
        Assert.True(gameController.player.fainted);
        Assert.False(gameController.keyboardController.active);
        Scene.play("", 15f);
        Assert.False(gameController.player.fainted);
        Assert.True(gameController.keyboardController.active);
        // After the faint is over, the bottom screen is cleared to a single fresh prompt.
        Assert.Equal("|. _||", Scene.bottom(gameController));
    }

    [Fact]
    public void damageAbovePowerEndsTheGameAndAKeyStartsANewOne()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        Scene.give(gameController, hand.kLeft, "abyeFlask");
        gameController.player.damage = 1000;
        Scene.play("use left\n", 10f);
        Assert.False(gameController.playingGame);
        Assert.Contains("YOUR JOURNEY ENDS HERE", Scene.bottom(gameController));
        Scene.play("x", 3f);
        Assert.True(gameController.playingGame);
        // A key after the game ends starts a new game with the damage reset to 0.
        Assert.Equal(0, gameController.player.damage);
        Assert.Equal("|. _||", Scene.bottom(gameController));
    }

    [Fact]
    public void aLitTorchBurnsDownAndDies()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        Scene.play("pull right torch\nuse right\n", 1f);
        var torch = gameController.player.litTorch;
        // 6 * 4 + 1 = 25 burn pops are left, and the light starts at 7, so the first burn step
        // lowers it to 6.
        torch.numBurnPopsRemaining = 6 * 4 + 1;
        torch.lightPhysical = 7;
        Scene.play("", 16f);
        Assert.Equal(6, torch.burnTime);
        Assert.Equal(6, torch.lightPhysical);
        Assert.Equal("TORCH", torch.displayName());
        Scene.play("", 60f);
        Assert.Equal(5, torch.burnTime);
        Assert.Equal(5, torch.lightPhysical);
        // At burn time 5 the torch is reported as DEAD TORCH.
        Assert.Equal("DEAD TORCH", torch.displayName());
    }

    /// <summary>
    /// Finds the named creature on the player's level by its clone name, moves it onto the player's
    /// cell, raises the player's power to 1000000, fixes the seed and attacks it with the right
    /// hand.
    /// </summary>
    static void kill(GameController gameController, string name)
    {
        var creature = gameController.mazeManager.creatureManager.creatureLists[gameController.player.mazeLevel].creatures.First(c => c.name == name + "(Clone)");
        creature.mapPosition = new IntVector2(gameController.player.mapPosition);
        gameController.player.powerLevel = 1000000;
        gameController.currentMaze.randomizer = new PseudoRandomizer("123456");
        Scene.play("attack right\n", 3f);
    }

    [Fact]
    public void killingTheImageMovesThePlayerToTheNextLevelWithOnlyTheLitTorch()
    {
        var gameController = Scene.newGame();
        // Each boss test first climbs down to level 1, carrying a lit torch and holding the sword.
        Scene.play("pull right torch\nuse right\npull right sword\nclimb down\n", 5f);
        Scene.calm(gameController);
        kill(gameController, "wizardsImage");
        Scene.play("", 10f);
        var player = gameController.player;
        Assert.Equal(2, player.mazeLevel);
        Assert.Same(gameController.mazeManager.mazeList[2], gameController.currentMaze);
        Assert.NotEqual(Maze.kWallValue, gameController.currentMaze.getPositionValue(player.mapPosition));
        // After the move the backpack holds only the lit torch, and the player's cell on level 2
        // is not a wall.
        Assert.Equal(new[] { player.litTorch }, player.backpack);
        Assert.Contains(". _", Scene.bottom(gameController));
        var damage = player.damage;
        Scene.play("", 3f);
        // The damage keeps falling after arrival, which shows the heart timer still runs on the
        // new level.
        Assert.True(player.damage < damage);
    }

    [Fact]
    public void killingTheWizardLeavesOnlyTheSupremeRingWhichWinsTheGame()
    {
        var gameController = Scene.newGame();
        Scene.play("pull right torch\nuse right\npull right sword\nclimb down\n", 5f);
        // The player is placed at (10,10) before the second climb down, so the game reaches level
        // 2 from there.
        gameController.player.mapPosition = new IntVector2(10, 10);
        Scene.play("climb down\n", 5f);
        Scene.calm(gameController);
        kill(gameController, "wizard");
        var player = gameController.player;
        Assert.True(gameController.wizardDead);
        Assert.Equal("solarTorch(Clone)", player.litTorch.name);
        Assert.Empty(player.backpack);
        var lying = gameController.mazeManager.mazeList.SelectMany(m => m.itemsOnFloor).ToList();
        // After the wizard dies, the supreme ring lying on the player's cell is the only item left
        // on any level's floor.
        Assert.Equal(new[] { "ringSupreme(Clone)" }, lying.Select(i => i.name));
        Assert.Equal(player.mapPosition, lying[0].mapPosition);
        // Every creature on every level is inactive once the wizard is dead.
        Assert.True(gameController.mazeManager.creatureManager.creatureLists.All(l => l.creatures.All(c => c.inactive)));
        Scene.play("get left ring\nincant ascend\n", 5f);
        Assert.False(gameController.playingGame);
        Assert.Contains("THE WIZARD IS NO MORE", Scene.bottom(gameController));
        Scene.play("x", 3f);
        Assert.True(gameController.playingGame);
        // Starting a new game clears wizardDead again.
        Assert.False(gameController.wizardDead);
    }

    [Fact]
    public void escapePausesTheGameAndItsMenuWorks()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        Scene.play("\u001b", 0.1f);
        Assert.True(gameController.menu.activeSelf);
        // While the menu is open Time.timeScale is 0, and typed letters do not reach the prompt.
        Assert.Equal(0, Time.timeScale);
        var before = Scene.bottom(gameController);
        Scene.play("move", 0.5f);
        Assert.Equal(before, Scene.bottom(gameController));
        Scene.play("/volumeSlider 0.3\n/creatureSpeedSlider 15\n", 0.1f);
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(15, gameController.creatureSpeed);
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured for the website button and restored right after it.
        Console.SetOut(output);
        Scene.play("/websiteButton\n", 0.1f);
        Console.SetOut(console);
        Assert.Contains("https://example.org/", output.ToString());
        Scene.play("\u001b", 0.1f);
        Assert.False(gameController.menu.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Scene.play("/mapButton\n", 0.1f);
        Assert.True(gameController.screen.showingMap);
        Scene.play("/mapButton\n", 0.1f);
        Assert.False(gameController.screen.showingMap);
        // Building the game again with true keeps the volume and creature speed set in the menu.
        gameController = Scene.build(true);
        Assert.Equal(0.3f, gameController.volumeSlider.value);
        Assert.Equal(15, gameController.creatureSpeed);
        Scene.play("\u001b", 0.1f);
        Scene.play("/quitButton\n", 0.1f);
        var time = Time.time;
        Engine.Advance(1f);
        // After the quit button, game time stays the same even though the engine is advanced by a
        // second.
        Assert.Equal(time, Time.time);
    }
}
