using UnityEngine;

/** Describe an index to a screen. */
public enum drawableScreenIndex
{
    /* The drawable screen corresponding to the top screen in the original game. */
    kTopScreen,

    /* The drawable screen corresponding to where status can be displayed,
     * currently the bottom half of the top screen, in the original screen. */
    kStatusScreen,

    /* The drawable screen corresponding to the bottom screen. */
    kBottomScreen,

    /* The drawable screen corresponding to where the maze is displayed. */
    kMazeScreen,

    /* The number of drawable screens. */
    kDrawableScreenCount
};
