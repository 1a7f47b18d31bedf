using UnityEngine;

/// <summary>
/// Names the full-screen states shown around loading, attacks, death and the end of the game.
/// </summary>
public enum screenTypeIndex
{
    //The black background that appears as the game is loading
    kBlackScreen,

    //The screen that appears after a level has been loaded into the engine
    kBlackScreenWithStripe,

    //The screen that appears if a creature attacks the player
    //or if the player dies
    kWhiteScreen,

    //The screen that appears when the game is won (white background) and lost (black background)
    //upon the death of the Wizard
    kWhiteScreenWithStripe,

    //The maze screen
    kMazeScreen,

    //The black background of a level reached by climbing up
    kUpstairsScreen
}
