/*
 * A ring item whose save data adds its charges to the base fields. Load restores the charges after
 * the base load. The incantation and incanted prefab are not saved.
 */
using UnityEngine;

public class Ring : Item
{
    public override ItemSaveData generateSaveData()
    {
        ItemSaveData saveData = base.generateSaveData();

        saveData.charges = charges;

        return saveData;
    }

    public override void loadFromSaveData(ItemSaveData saveData)
    {
        base.loadFromSaveData(saveData);

        charges = saveData.charges;
    }






    public int charges;           // for rings
    public Keyword incantation;   // for rings
    public GameObject incantedPrefab; // for rings
}
