using System.Collections.Generic;
using UnityEngine;

public class Screen : MonoBehaviour
{
  public GameController gameController;

  public Sprite[] screenTypes;
  public SpriteRenderer[] screenSpriteRenderers;
  public bool showingMap = false;
  BitmapManager bitmapManager;

  List<Texture2D> screens;

  Color foregroundColor;
  Color backgroundColor;

  // for matching current configuration (color foreground/background),
  // used for clearing screens
  //
  screenTypeIndex currentScreenTypeIndex;

  // for scaling VectorLists, used in drawVectorListArray
  IntVector2 topViewCenter; 

	// Use this for initialization
	void Awake()
  {
		screens = new List<Texture2D>();

    // drawable screens come first; come from Sprites

    for (int i = 0; i < (int)drawableScreenIndex.kDrawableScreenCount; ++i) {
      screens.Add(screenSpriteRenderers[i].sprite.texture);
    }

    var tvs = screens[(int)drawableScreenIndex.kTopScreen];
    topViewCenter = new IntVector2(tvs.width / 2, tvs.height / 2);

    // Runs before bitmapManager is assigned, which is fine because clearing uses no bitmaps.
    changeToScreen(screenTypeIndex.kBlackScreen);

    bitmapManager = gameController.bitmapManager;
	}

  Color[] pixelsForBlankScreen(drawableScreenIndex screenIndex)
  {
    // get blank pixels from sprites
    //
    // maze screen always uses the map screen type
    //
    var scIndex = (screenIndex == drawableScreenIndex.kMazeScreen) ? screenTypeIndex.kMazeScreen : currentScreenTypeIndex;

    var screenTypeTexture = screenTypes[(int)scIndex].texture;

    var frame = screenFrame(screenIndex);

    return screenTypeTexture.GetPixels(frame.x, frame.y, frame.width, frame.height);
  }

  public void clearScreen(drawableScreenIndex screenIndex)
  {
    // clear sprite screens
    //
    var blank = pixelsForBlankScreen(screenIndex);
    screens[(int)screenIndex].SetPixels(blank);
  }

  public void clearScreens()
  {
    for (int i = 0; i < (int)drawableScreenIndex.kDrawableScreenCount; ++i) {
      clearScreen((drawableScreenIndex)(i));
    }
  }

  public void changeToScreen(screenTypeIndex screenIndex)
  {
    currentScreenTypeIndex = screenIndex;

    // Screens are cleared with the new type's blank pixels before colors change, so stale drawing
    // never shows on the new background.
    clearScreens();
    applyChanges();

    // white/black text colors for now
    //
    if (currentScreenTypeIndex == screenTypeIndex.kBlackScreen || currentScreenTypeIndex == screenTypeIndex.kUpstairsScreen) {
      foregroundColor = Color.white;
      backgroundColor = Color.black;
    } else {
      foregroundColor = Color.black;
      backgroundColor = Color.white;
    }
  } 

  public void applyChanges()
  {
    // apply changes to texture
    //
    for (int i = 0; i < (int)drawableScreenIndex.kDrawableScreenCount; ++i) {
      screens[i].Apply();
    }
  }

  public void applyChanges(drawableScreenIndex screenIndex)
  {
    screens[(int)screenIndex].Apply();
  }

  /// <summary>
  /// Scales about the top screen center; a factor of 127 leaves coordinates unchanged, e.g. 63.5
  /// moves a point halfway to the center.
  /// </summary>
  Vector2 scaleCoordinates(Vector2 coordinates, float scaleFactor)
  {
    // 127 is the largest scale factor
    return new Vector2(
      (coordinates.x - topViewCenter.x) * scaleFactor / 127f + topViewCenter.x,
      (coordinates.y - topViewCenter.y) * scaleFactor / 127f + topViewCenter.y);
  }

  /// <summary>
  /// Each vector list is a polyline: consecutive coordinates are joined, so a list with one point
  /// draws nothing.
  /// </summary>
  public void drawVectorListArray(VectorListArray vla, float scaleFactor, int fadeFactor = 0)
  {
    // a fade factor of 255 draws nothing
    if (fadeFactor == 255) {
      return;
    }
    foreach (var vl in vla.vectorLists) {
      Vector2 start;

      var end = scaleCoordinates(vl.coordiantes[0], scaleFactor);
      bool first = true;

      foreach (var c in vl.coordiantes) {
        if (first) {
          first = false;
          continue;
        }
        start = end;
        end = scaleCoordinates(c, scaleFactor);
        plotLine(truncVector2(start), truncVector2(end), fadeFactor);
      }
    }
  }

  Vector2 truncVector2(Vector2 v2)
  {
    return new Vector2((int)v2.x, (int)v2.y);
  }

  public void plotLine(Vector2 startCoordinates, Vector2 endCoordinates, int fadeFactor)
  {
    if (fadeFactor == 255) {
      return;
    }

    var screenIndex = drawableScreenIndex.kTopScreen;
    var screenIndexInt = (int)screenIndex;

    // find differences
    var dX = Mathf.Abs(startCoordinates.x - endCoordinates.x);
    var dY = Mathf.Abs(startCoordinates.y - endCoordinates.y);

    // get biggest difference
    float big = (dX > dY) ? dX : dY;

    // Lines shorter than one pixel in both axes are skipped, which also avoids dividing by zero
    // below.
    if ((int)big == 0) {
      return;
    }

    var dirX = dX / big * ((startCoordinates.x < endCoordinates.x) ? 1 : -1);
    var dirY = dY / big * ((startCoordinates.y < endCoordinates.y) ? 1 : -1);

    // plot from the farthest corner with the same square as our plot
    //
    float plotX = startCoordinates.x + 0.5f;
    float plotY = startCoordinates.y + 0.5f;

    // A nonzero fade factor skips pixels: with 1, every second step is plotted, making the line
    // look dimmer.
    for (int i = fadeFactor; i < big; i += fadeFactor + 1) {
      if (fadeFactor == 0) {
        // Pixels outside the top screen are dropped instead of wrapping or throwing.
        if (plotX >= 0 && plotX < screens[screenIndexInt].width && plotY >= 0 && plotY < screens[screenIndexInt].height) {
          plot(screenIndex, (int)plotX, (int)plotY);
        }
        plotX += dirX;
        plotY += dirY;
      }
      else {
        // plot to position correspotnding to current step
        //
        plotX += dirX * (fadeFactor + 1);
        plotY += dirY * (fadeFactor + 1);
        if (plotX >= 0 && plotX < screens[screenIndexInt].width && plotY >= 0 && plotY < screens[screenIndexInt].height) {
          plot(screenIndex, (int)(plotX - dirX), (int)(plotY - dirY));
        }
      }

      // no plot needed at the end; lines are off by one by default
    }
  }

  public void plot(drawableScreenIndex screenIndex, int x, int y, bool useBackgroundColor = false)
  {
    // default is to paint foreground color
    //
    // maze is always drawn black on white
    //
    var fc = (screenIndex == drawableScreenIndex.kMazeScreen) ? Color.black : foregroundColor;
    var bc = (screenIndex == drawableScreenIndex.kMazeScreen) ? Color.white : backgroundColor;

    var c = useBackgroundColor ? bc : fc;

    screens[(int)screenIndex].SetPixel(x, y, c);
  }

  public void plot(drawableScreenIndex screenIndex, Vector2 coordinates, bool useBackgroundColor = false)
  {
    // bounds check
    //
    var plot = new IntVector2(coordinates);
    var frame = screenFrame(screenIndex);

    // This overload rejects row and column 0 as well as anything beyond the frame size.
    if (plot.x > 0 && plot.y > 0 && frame.width > plot.x && frame.height > plot.y) {

      var col = useBackgroundColor ? backgroundColor : foregroundColor;

      screens[(int)screenIndex].SetPixel(plot.x, plot.y, col);
    }
  }

  public void drawString(drawableScreenIndex screenIndex, string s, IntVector2 startPos, bool inverse = false)
  {
    IntVector2 charPos = new IntVector2(startPos);
    foreach (char c in s) {
      drawCharacter(screenIndex, c, charPos, inverse);
      charPos.x++;
    }
  }

  public void drawCharacter(drawableScreenIndex screenIndex, char c, IntVector2 charPos, bool inverse = false)
  {
    var bitmap = bitmapManager.bitmapForCharacter(c);
    drawBitmap(screenIndex, bitmap, charPos, inverse);
  }

  public void drawBitmap(drawableScreenIndex screenIndex, Bitmap bitmap, IntVector2 charPos, bool inverse = false)
  {
    // characters are 8x8 pixels
    int yBitmapCounter = charPos.y * KeyboardController.kCharHeight;

    foreach (var list in bitmap.boolLists) {

      int xBitmapCounter = charPos.x * KeyboardController.kCharWidth;

      foreach (var pixel in list.bools) {
        // Set bits draw in the foreground color unless inverse flips the pair.
        plot(screenIndex, xBitmapCounter++, yBitmapCounter, inverse ^ !pixel);
      }
      yBitmapCounter++;
    }
  }

  /// <summary>
  /// Screens stack upward: top at y 0, status above it, bottom above both; other screens keep
  /// position zero.
  /// </summary>
  public IntRect screenFrame(drawableScreenIndex screenIndex)
  {
    // return rectangle consisting of screen size and position
    // relative to bottom-left of combined drawable screens
    //

    var pos = IntVector2.zero();
    var screenTexture = screens[(int)screenIndex];
    IntVector2 size = new IntVector2(screenTexture.width, screenTexture.height);

    // update to position if not first screen
    //
    switch (screenIndex) {

      case drawableScreenIndex.kStatusScreen:
        // status is first half, after top screen
        var tv = screens[(int)drawableScreenIndex.kTopScreen];
        pos.y = tv.height;
        break;

      case drawableScreenIndex.kBottomScreen:
        // bottom is second half, after status and top
        var topScreen = screens[(int)drawableScreenIndex.kTopScreen];
        var statusScreen = screens [(int)drawableScreenIndex.kStatusScreen];
        pos.y = topScreen.height + statusScreen.height;
        break;
    }

    return new IntRect(pos, size);
  }

  public void scrollScreenVertically(drawableScreenIndex screenIndex, int numPixels)
  {
    // get blank pixels for the uncovered part of the screen
    //
    var blank = pixelsForBlankScreen(screenIndex);

    var screenToScroll = screens[(int)screenIndex];

    // Positive counts take pixels from the upper rows and place them at the start of the array;
    // negative counts do the reverse. The uncovered band keeps the blank pixels.
    int scrollPixels = Mathf.Abs(numPixels);

    // Scrolling by the full height or more leaves the screen entirely blank.
    if (scrollPixels < screenToScroll.height) {
      // vertical fits screen; get remaining pixels from screenTexture
      //
      var screenRemaining = new IntRect(
        0, 
        numPixels < 0 ? 0 : scrollPixels,
        screenToScroll.width,
        screenToScroll.height - scrollPixels);

      List<Color> pixels = new List<Color>();

      // copy the remaining pixels over the blank ones at their new position
      //
      pixels.AddRange(screenToScroll.GetPixels(screenRemaining.x, screenRemaining.y,
        screenRemaining.width, screenRemaining.height));
      pixels.CopyTo(blank, numPixels < 0 ? scrollPixels * screenToScroll.width : 0);
    }

    // apply the blanked out pixels
    //
    screenToScroll.SetPixels(blank);
  }

  public void showMapScreen(bool show = true)
  {
    screenSpriteRenderers[(int)drawableScreenIndex.kMazeScreen].gameObject.SetActive(show);

    // update map state
    showingMap = show;
  }
}
