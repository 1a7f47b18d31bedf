using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the scene as the start does, on the stepped engine, with the saved prefs in a file of
/// the test's own, and reads text back off the screen textures.
/// </summary>
static class Scene
{
    public static GameController build(bool keepPrefs = false)
    {
        Engine.Reset();
        Engine.screenPath = null;
        if (!keepPrefs)
            Engine.prefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
        var gameController = SceneLoader.build(Path.Combine(AppContext.BaseDirectory, "data"));
        Engine.Advance(0.1f);
        return gameController;
    }

    /// <summary>A key during the intro starts a new game; PREPARE! then the first level's prompt.</summary>
    public static GameController newGame(bool keepPrefs = false)
    {
        var gameController = build(keepPrefs);
        play("x", 3f);
        return gameController;
    }

    /// <summary>Stops the creatures, so that only the player acts.</summary>
    public static void calm(GameController gameController)
    {
        gameController.mazeManager.creatureManager.activateCreaturesOnLevel(-1);
    }

    /// <summary>An item made from its prefab, as a load makes it, put in a hand.</summary>
    public static Item give(GameController gameController, hand h, string prefabName)
    {
        var item = PrefabFactory.gameObjectForPrefabName(prefabName).GetComponent<Item>();
        gameController.player.putItemInHand(h, item);
        return item;
    }

    /// <summary>A creature of the player's level moved into the player's room.</summary>
    public static Creature creatureHere(GameController gameController)
    {
        var creature = gameController.mazeManager.creatureManager.creatureLists[gameController.player.mazeLevel].creatures[0];
        creature.mapPosition = new IntVector2(gameController.player.mapPosition);
        return creature;
    }

    public static string bottom(GameController gameController)
    {
        var rows = new string[4];
        for (int row = 0; row < 4; row++)
            rows[row] = text(gameController, drawableScreenIndex.kBottomScreen, row);
        return string.Join("|", rows);
    }

    public static string status(GameController gameController)
    {
        return text(gameController, drawableScreenIndex.kStatusScreen, 0);
    }

    public static void play(string text, float seconds)
    {
        Engine.Type(text);
        Engine.Advance(seconds);
    }

    /// <summary>A row of 8x8 characters, matched against the font either way round.</summary>
    public static string text(GameController gameController, drawableScreenIndex index, int row)
    {
        var texture = gameController.screen.screenSpriteRenderers[(int)index].sprite.texture;
        var font = gameController.bitmapManager;
        var line = "";
        for (int column = 0; column < texture.width / 8; column++)
        {
            var cell = texture.GetPixels(column * 8, row * 8, 8, 8);
            var found = '#';
            for (int i = 0; i < font.bitmaps.Length && found == '#'; i++)
            {
                int same = 0;
                for (int p = 0; p < 64; p++)
                    same += (cell[p].r > 0.5f) == font.bitmaps[i].boolLists[p / 8].bools[p % 8] ? 1 : 0;
                if (same == 64 || same == 0)
                    found = font.characters[i];
            }
            line += found;
        }
        return line.TrimEnd();
    }
}
