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
