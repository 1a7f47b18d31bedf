/*
 * Serializable record of the items lying on a maze floor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MazeSaveData
{
  public List<ItemSaveData> itemsOnFloor;
}
