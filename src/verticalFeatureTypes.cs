using UnityEngine;

//Vertical features are those in a maze that can't be
//determined from its surface appearance. Holes (up/down)
//and ladders fit this bill.
public enum verticalFeatureTypes
{
    /// <summary>
    /// Values are distinct bits, so one square can combine several features, such as 0x05 for a
    /// hole down with a ladder.
    /// </summary>
    kHoleDown = 0x01, kHoleUp = 0x02, kLadder = 0x04
}
