/*
 * Parses each hex string into an integer row value and a row of eight flags. createBoolLists
 * rebuilds both lists from scratch, one entry per string, in the same order, and int.Parse throws
 * on any string that is not hex.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BoolList
{
    public List<bool> bools;
}

[CreateAssetMenu]
public class Bitmap : ScriptableObject {
    public void createBoolLists()
    {
        lineValues = new List<int>();
        boolLists = new List<BoolList>();
        foreach (string hexString in hexValueStrings)
        {
            int hexLineValue = int.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
            lineValues.Add(hexLineValue);
            boolLists.Add(calcBoolList(hexLineValue));
        }
    }

    private BoolList calcBoolList(int lineValue)
    {
        BoolList boolList = new BoolList();
        boolList.bools = new List<bool>();

        // The masks run from 0x80 down to 0x01, so each row holds eight flags, high bit first. For
        // example "3C" parses to 60 and gives false, false, true, true, true, true, false, false.
        // Bits above 0xff are ignored.
        for (int mask = 0x80; mask >= 0x01; mask >>= 1)
        {
            boolList.bools.Add(0 != (lineValue & mask));
        }

        return boolList;
    }






    public string[] hexValueStrings;
    public List<int> lineValues;
    public List<BoolList> boolLists;
}
