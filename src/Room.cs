/*
 * Holds one room's contents for drawDungeon and drawExamineScreen.
 */
using System.Collections.Generic;
using UnityEngine;

public class Room {
    public List<dungeonTypeIndex> roomFeatures; 
    public VectorListArray[] verticalFeatureVLAs;
    public List<Item> items; 
    public Creature creature;
}
