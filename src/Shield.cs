/*
 * A shield item; totalDefenseValue packs magical defense above physical as magical*256+physical,
 * so 1 and 5 give 261.
 */
using UnityEngine;

public class Shield : Item
{
    public IntVector2 defenseMultipliers // for shields
    {
        get {
            return new IntVector2(defenseMagical, defensePhysical);
        }
    }

    public int totalDefenseValue
    {
        get
        {
            return defenseMagical * 256 + defensePhysical;
        }
    }


    public int defenseMagical;    // for shields 
    public int defensePhysical;   // for shields 
}
