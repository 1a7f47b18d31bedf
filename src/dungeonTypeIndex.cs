using UnityEngine;

//Define an enumerated set of the types of surfaces
//appearing in the maze to which a material could be assigned
public enum dungeonTypeIndex
{
    //Encode the ceiling surface
    kCeiling,

    //Encode the doors encountered by both walking and turning
    kDoorFront, kDoorLeft, kDoorRight,

    //Encode the holes
    kHoleDown, kHoleUp,

    //Encode the ladder
    kLadder,
    /// <summary>
    /// Encode the open passages at the sides.
    /// </summary>
    kPassageLeft, kPassageRight,

    //Encode the creatures peeking over the top of the wall and glaring at the user
    kPeekingCreatureLeft, kPeekingCreatureRight,

    //Encode the magic creatures peeking over the top of the wall (or around the corner)
    kPeekingMagicCreatureLeft, kPeekingMagicCreatureRight,

    //Encode the secret doors encountered by both walking and turning
    kSecretDoorFront, kSecretDoorLeft, kSecretDoorRight,

    //Encode the turn surface
    kTurnHorizontalLines,

    //Encode the walls encountered by both walking and turning
    kWallFront, kWallLeft, kWallRight
}
