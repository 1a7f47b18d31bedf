/*
 * Drives a fresh first-level game through the typed prompt and checks each command by its effect
 * on the player, the creatures, the maze, the screens and the status line. Every test starts from
 * game(), so all of them see the same start: the player at (3,23) with a sword and a torch in the
 * backpack. Scene.play types its text and then lets the given seconds of game time run, so each
 * wait must be long enough for the command's animation to finish before the asserts read state.
 * Scene.give puts a named prefab item straight into a hand, which lets a test skip picking the
 * item up.
 */
using UnityEngine;
using Xunit;

/// <summary>Each command typed at the prompt of a new game on the first level.</summary>
public class CommandTests
{
    /// <summary>
    /// Builds a new game and passes it through Scene.calm before returning it, so every command
    /// test starts from the same quiet state.
    /// </summary>
    static GameController game()
    {
        var gameController = Scene.newGame();
        Scene.calm(gameController);
        return gameController;
    }

    [Fact]
    public void attackHitsAndKillsACreatureThatDropsItsItems()
    {
        var gameController = game();
        var player = gameController.player;
        // The right hand gets the sword from the backpack and the left hand gets a lit torch
        // before the attack is made.
        Scene.play("pull right sword\n", 1f);
        Scene.give(gameController, hand.kLeft, "pineTorch");
        Scene.play("use left\n", 1f);
        // Such a large power makes the kill certain, and it also sets the bound on the damage the
        // player may take back: 100000 * 64 / 1024 = 6250.
        player.powerLevel = 100000;
        var creature = Scene.creatureHere(gameController);
        // The count is read before the attack, because the dropped items land on the player's cell
        // and the test compares that pile with the creature's load.
        var carried = creature.items.Count;
        Scene.play("attack right\n", 3f);
        Assert.Contains("ATTACK RIGHT !!!", Scene.bottom(gameController));
        Assert.DoesNotContain(creature, gameController.mazeManager.creatureManager.creatureLists[0].creatures);
        // This equality holds only because the floor at the start cell is empty, so every item
        // found there came from the dead creature.
        Assert.Equal(carried, gameController.currentMaze.itemsAtPostion(player.mapPosition).Count);
        // The player gains an eighth of the victim's power in integer steps; for a creature of
        // power 8000, the player's power goes from 100000 to 101000.
        Assert.Equal(100000 + creature.powerLevel / 8, player.powerLevel);
        Assert.InRange(player.damage, 1, 100000 * 64 / 1024);
    }

    [Fact]
    public void anEmptyHandFightsAsTheEmptyHandItem()
    {
        var gameController = game();
        Scene.play("attack left\n", 2f);
        // The expected damage is 3000 * 16 / 1024 = 46.875, and integer division cuts it to 46.
        Assert.Equal(3000 * 16 / 1024, gameController.player.damage);
    }

    [Fact]
    public void aRingAlwaysHitsAndUsesACharge()
    {
        var gameController = game();
        var ring = (Ring)Scene.give(gameController, hand.kLeft, "emberRing");
        // With two charges, the first attack leaves one charge and the second uses it up.
        ring.charges = 2;
        var creature = Scene.creatureHere(gameController);
        // A high power keeps the creature alive after the first hit, so its damage can be compared
        // with attackDamage afterwards.
        creature.powerLevel = 100000;
        Scene.play("attack left\n", 3f);
        Assert.Equal(1, ring.charges);
        // The expected value is computed by the same attackDamage that RuleTests checks, using
        // strength 3000 and multipliers (64,0) against the creature's own defense.
        Assert.Equal(gameController.attackDamage(3000, new IntVector2(64, 0), creature.defenseMultipliers), creature.damage);
        Scene.play("attack left\n", 3f);
        // Once the last charge is gone, the ring's adjective becomes GOLD and the status line
        // shows the new name.
        Assert.Equal("GOLD", gameController.player.leftHand.adjective.name);
        Assert.StartsWith("GOLD RING", Scene.status(gameController));
    }

    [Fact]
    public void climbJoinsTheLevelsWhereTheFeaturesAllow()
    {
        var gameController = game();
        Scene.play("climb up\n", 1f);
        // Level 0 has nothing above it, so climbing up is rejected with the ??? mark.
        Assert.Contains("CLIMB UP ???", Scene.bottom(gameController));
        Scene.play("climb down\n", 0.5f);
        // Row 9 of the top screen shows PREPARE! only during the half second before the level
        // change completes, which is why the first wait is short.
        Assert.Equal("PREPARE!", Scene.text(gameController, drawableScreenIndex.kTopScreen, 9).Trim());
        Scene.play("", 3f);
        Assert.Equal(1, gameController.player.mazeLevel);
        Assert.Same(gameController.mazeManager.mazeList[1], gameController.currentMaze);
        // The player keeps the same map cell on the new level.
        Assert.Equal(new IntVector2(3, 23), gameController.player.mapPosition);
        var creature = gameController.mazeManager.creatureManager.creatureLists[1].creatures[0];
        // World position follows the map cell as x = (mx - 16) * 8 and y = (my - 16) * -6, with z
        // unchanged; for example, cell (20,10) is placed at (32, 36).
        Assert.Equal(new Vector3((creature.mapPosition.x - 16) * 8, (creature.mapPosition.y - 16) * -6, creature.transform.position.z), creature.transform.position);
        Assert.Contains(". _", Scene.bottom(gameController));
        Scene.play("climb up\n", 3.5f);
        Assert.Equal(0, gameController.player.mazeLevel);
    }

    [Fact]
    public void itemsMoveBetweenFloorHandsAndBackpack()
    {
        var gameController = game();
        var player = gameController.player;
        Scene.play("pull left sword\n", 0.5f);
        Assert.Equal("SWORD                      EMPTY", Scene.status(gameController));
        Scene.play("drop left\n", 0.5f);
        // The weight 3 with the sword dropped and 23 with it picked up show that the sword adds
        // 20.
        Assert.Equal(3, player.totalWeight);
        Assert.Single(gameController.currentMaze.itemsAtPostion(player.mapPosition));
        Scene.play("get right iron sword\n", 0.5f);
        Assert.Equal("EMPTY                      SWORD", Scene.status(gameController));
        Assert.Equal(23, player.totalWeight);
        Assert.Empty(gameController.currentMaze.itemsOnFloor);
        Scene.play("stow right\n", 0.5f);
        Assert.Equal(2, player.backpack.Count);
        Assert.Null(player.rightHand);
        // Of these three lines, two are rejected with ???, and the left hand ends up holding the
        // torch.
        Scene.play("get left torch\npull left torch\npull left torch\n", 1f);
        Assert.Equal(2, CountOf(Scene.bottom(gameController), "???"));
        Assert.Equal("TORCH", player.leftHand.itemType.name);
    }

    /// <summary>
    /// Counts the non-overlapping occurrences of part in text: for example, "A ??? B ???" splits
    /// into three pieces, which gives 2.
    /// </summary>
    static int CountOf(string text, string part)
    {
        return text.Split(part).Length - 1;
    }

    [Fact]
    public void examineListsTheRoomAndBackpackAndLookGoesBack()
    {
        var gameController = game();
        Scene.play("pull right torch\nuse right\nexamine\n", 1f);
        // While examining, row 0 of the top screen is the room heading, row 2 is the backpack
        // heading and row 3 lists the backpack items.
        Assert.Equal("IN THIS ROOM", Scene.text(gameController, drawableScreenIndex.kTopScreen, 0).Trim());
        Assert.Equal("BACKPACK", Scene.text(gameController, drawableScreenIndex.kTopScreen, 2).Trim());
        Assert.Equal("TORCH           SWORD", Scene.text(gameController, drawableScreenIndex.kTopScreen, 3));
        Scene.play("look\n", 0.5f);
        Assert.False(gameController.examineMode);
        // The look command leaves examine mode and blanks the rows that examine had written.
        Assert.Equal("", Scene.text(gameController, drawableScreenIndex.kTopScreen, 0));
    }

    [Fact]
    public void incantingTheRingsWordChangesIt()
    {
        var gameController = game();
        Scene.give(gameController, hand.kRight, "ringSupreme");
        // The word kindle leaves the SUPREME ring unchanged, and only ascend turns it into FINAL.
        Scene.play("incant kindle\n", 1f);
        Assert.Equal("SUPREME", gameController.player.rightHand.adjective.name);
        Scene.play("incant ascend\n", 0.3f);
        Assert.Equal("FINAL", gameController.player.rightHand.adjective.name);
    }

    [Fact]
    public void moveStepsUnlessAWallIsThereAndTurnChangesTheFacing()
    {
        var gameController = game();
        var player = gameController.player;
        // The player starts facing right, so the first move goes from x 3 to x 4.
        Scene.play("move\n", 1f);
        Assert.Equal(new IntVector2(4, 23), player.mapPosition);
        Scene.play("move back\n", 1f);
        Assert.Equal(new IntVector2(3, 23), player.mapPosition);
        Scene.play("turn left\n", 1f);
        Assert.Equal(mazeDirectionIndex.kUp, player.facingDirection);
        // After these two moves the player stands at (2,23), one cell left of the start cell.
        Scene.play("move\nmove left\n", 2f);
        Assert.Equal(new IntVector2(2, 23), player.mapPosition);
        Scene.play("turn around\n", 1f);
        Assert.Equal(mazeDirectionIndex.kDown, player.facingDirection);
        // Turning right while facing down gives left, which matches the turn table that RuleTests
        // checks for directionAfterTurn.
        Scene.play("turn right\n", 1f);
        Assert.Equal(mazeDirectionIndex.kLeft, player.facingDirection);
    }

    [Fact]
    public void theTurnSweepsALineWhileATorchIsLit()
    {
        var gameController = game();
        Scene.play("pull right torch\nuse right\n", 1f);
        // The frame is sampled only 0.05 seconds into the turn, while the sweep is still being
        // drawn.
        Scene.play("turn left\n", 0.05f);
        var top = gameController.screen.screenSpriteRenderers[0].sprite.texture;
        var lit = 0;
        // Counts the pixels whose red channel is not 1; the test expects between 20 and 200 of
        // them, a line rather than an empty or a full screen.
        foreach (var pixel in top.GetPixels(0, 0, top.width, top.height))
            lit += pixel.r != 1f ? 1 : 0;
        Assert.InRange(lit, 20, 200);
    }

    [Fact]
    public void revealShowsTheAdjectiveOnlyWithEnoughPower()
    {
        var gameController = game();
        Scene.play("pull right sword\nreveal right\n", 0.5f);
        Assert.EndsWith("IRON SWORD", Scene.status(gameController));
        Scene.give(gameController, hand.kLeft, "ringSupreme");
        Scene.play("reveal left\n", 0.5f);
        // With the starting power, revealing the supreme ring leaves its name as a plain RING.
        Assert.Equal("RING", gameController.player.leftHand.displayName());
    }

    [Fact]
    public void useLightsATorchAndDrinksFlasks()
    {
        var gameController = game();
        var player = gameController.player;
        Scene.play("pull right torch\nuse right\n", 1f);
        Assert.Equal("TORCH", player.litTorch.itemType.name);
        // A lit torch moves from the hand into the backpack and is also held as player.litTorch.
        Assert.Contains(player.litTorch, player.backpack);
        Scene.give(gameController, hand.kLeft, "thewsFlask");
        Scene.play("use left\n", 1f);
        // The first drink sets power to 4000 and marks the flask EMPTY, so the second use leaves
        // power unchanged.
        Assert.Equal(4000, player.powerLevel);
        Assert.Equal("EMPTY", player.leftHand.adjective.name);
        Scene.play("use left\n", 1f);
        Assert.Equal(4000, player.powerLevel);
        Scene.give(gameController, hand.kLeft, "abyeFlask");
        Scene.play("use left\n", 1f);
        Assert.InRange(player.damage, 3000, 3200);
        Scene.give(gameController, hand.kLeft, "haleFlask");
        Scene.play("use left\n", 1f);
        Assert.Equal(0, player.damage);
    }

    [Fact]
    public void aRevealedScrollShowsTheMapUntilAKey()
    {
        var gameController = game();
        // The sword is dropped first so that there is an item on the floor whose sprite the map
        // should show.
        Scene.play("pull right sword\ndrop right\n", 1f);
        Scene.give(gameController, hand.kLeft, "seerScroll").revealed = true;
        Scene.play("use left\n", 1f);
        Assert.True(gameController.screen.showingMap);
        Assert.True(gameController.currentMaze.itemsOnFloor[0].spriteRenderer.enabled);
        // Any key closes the map view and gives typing back to the keyboard.
        Scene.play("x", 0.1f);
        Assert.False(gameController.screen.showingMap);
        Assert.True(gameController.keyboardController.active);
    }

    [Fact]
    public void saveAndLoadRestoreTheGameAlsoAfterARestart()
    {
        var gameController = game();
        Scene.give(gameController, hand.kRight, "haleFlask");
        // The save is made at (3,23), facing up, with the sword in the left hand, a lit torch in
        // the backpack and a flask on the floor.
        Scene.play("drop right\npull right torch\nuse right\npull left sword\nturn left\nzsave cave\n", 2f);
        var creatures = gameController.mazeManager.creatureManager.creatureLists[0].creatures;
        var creature = creatures[0].mapPosition;
        // These moves change the position, the facing and the left hand, so the load has something
        // to undo.
        Scene.play("turn right\nmove\ndrop left\nzload cave\n", 3f);
        Assert.Equal(new IntVector2(3, 23), gameController.player.mapPosition);
        Assert.Equal(mazeDirectionIndex.kUp, gameController.player.facingDirection);
        Assert.Equal("SWORD", gameController.player.leftHand.itemType.name);
        // A second new game is built to check that a save made before it can still be loaded.
        gameController = Scene.newGame(true);
        Scene.play("zload nothing\n", 1f);
        // Loading a name that was never saved leaves the new game as it is, facing right.
        Assert.Equal(mazeDirectionIndex.kRight, gameController.player.facingDirection);
        Scene.play("zload cave\n", 1f);
        var player = gameController.player;
        Assert.Equal(mazeDirectionIndex.kUp, player.facingDirection);
        Assert.Equal("SWORD", player.leftHand.itemType.name);
        // After loading, the lit torch and the first backpack slot must be the same object, not
        // two copies.
        Assert.Same(player.backpack[0], player.litTorch);
        Assert.Equal(creature, gameController.mazeManager.creatureManager.creatureLists[0].creatures[0].mapPosition);
        var item = gameController.currentMaze.itemsOnFloor[0];
        // A loaded floor item gets the same map-to-world placement that is checked in the climb
        // test.
        Assert.Equal(new Vector3((item.mapPosition.x - 16) * 8, (item.mapPosition.y - 16) * -6, item.transform.position.z), item.transform.position);
        Scene.calm(gameController);
        creatures = gameController.mazeManager.creatureManager.creatureLists[0].creatures;
        var count = creatures.Count;
        // After 301 seconds one random creature has been added, which shows the creature timer
        // still runs after a load.
        Scene.play("", 301f);
        Assert.Equal(count + 1, creatures.Count);
        Assert.Empty(Engine.errors);
    }
}
