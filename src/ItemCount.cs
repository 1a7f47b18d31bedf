/*
 * Serializable pairing of an item with a count, editable in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class ItemCount
{
    public Item item;
    public int count;
}
