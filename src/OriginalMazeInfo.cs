using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Defines an initial maze State, which can be used to restore the initial
 * maze in the game from part way through.
 */
[CreateAssetMenu]
public class OriginalMazeInfo : ScriptableObject
{
    /** The seed, which randomizes the dungeon. */
    public string mazeSeed;
    /** The initial width of the maze, in squares. */
    public Int32 mazeWidth;
    /** The initial height of the maze, in squares. */
    public Int32 mazeHeight;
	/** The total number of rooms in the maze. */
	public Int32 mazeTotalRooms;
	/** The total number of doors in the maze. */
	public Int32 mazeTotalDoors;
    /** The total number of secret doors in the maze. */
    public Int32 mazeTotalSecretDoors;
    /** A list of the creatures placed in the maze, and their type. */
    public CreatureCount[] creatures;
    /** A list of the items placed in the maze, and their type. */
    public ItemCount[] items;
    /** A list of the items. */
    public List<Item> itemPrefabList;

    /** Create the item list from items. */
    public void createItemList()
    {
        /** Create a new itemPrefabList. */
        itemPrefabList = new List<Item>();

        /** Go through the indices of items, from the last to the first. */
        for (int i = items.Length - 1; i >= 0; i--)
        {
            /* Get a reference to the i-th ItemCount item. */
            ItemCount currItem = items[i];

            /** Add the current item type to the itemPrefab list the
              * specified number of times to match the item count. */
            for (int j = 0; j < currItem.count; j++)
            {
                /** Add the item to the item list. */
                itemPrefabList.Add(currItem.item);
            }
        }
    }

    /** Instantiate a GameObject for an item instance. */
    public GameObject instanceForItemPrefab(int prefabIndex)
    {
        /**
		 * Store a default value of null, to be used if the prefabIndex
		 * is out of range.
		 */
		GameObject retVal = null;

		/** Instantiate the item only if there is an item corresponding to the index. */
		if (prefabIndex >= 0 && prefabIndex < itemPrefabList.Count)
	    {
	        /** Initialize the retVal. */
            retVal = Instantiate(itemPrefabList[prefabIndex].gameObject);
	    }

	    /** Return the item. */
		return retVal;
	}
}
