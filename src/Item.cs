using System;
using UnityEngine;

[Serializable]
public class ItemSaveData
{
  // for copying
  public string name; // for duplication, removing path info

	public bool revealed;
  public IntVector2 mapPosition;

  // need for restoring this from saved games
  public int charges;
  public int numBurnPopsRemaining;
  public int unrevealedNumBurnPopsRemaining;
}

public class Item : MonoBehaviour {

  // data-driven
  public Keyword itemType;
  public Keyword adjective;
  public int revealStregthRequired;

  public int offenseMultiplierMagical;
  public int offenseMultiplierPhysical;

  public int weight;

	public bool revealed;

  public Item unrevealedPrefab;

	public IntVector2 mapPosition;
  
	public void updatePosition()
	{
		// map cells are 8 wide and 6 high, centered on the 32x32 maze, y downwards
		var pos = transform.position;
		pos.x = (mapPosition.x - 16) * 8;
		pos.y = (mapPosition.y - 16) * -6;
		transform.position = pos;
	}

	public void showMapIcon(bool show)
	{
		spriteRenderer.enabled = show;
	}

  public string displayName()
  {
    return revealed ? adjective.name + " " + itemType.name : itemType.name;
  }

	// drawn on screen
	//
	public VectorListArray vla;

	// show on map
	//
	public SpriteRenderer spriteRenderer;

	public AudioSource audioPlayer;

  // handle saving and loading
  //
  // extended by downstream types for more detail
  //
  public virtual ItemSaveData generateSaveData()
  {
    var saveData = new ItemSaveData();

    // Cut at the first '(' so clones save under their prefab name.
    int parenIndex = name.IndexOf('(');
    saveData.name = (parenIndex == -1) ? name : name.Substring(0, parenIndex);
    saveData.mapPosition = mapPosition;
    saveData.revealed = revealed;

    return saveData;
  }

  public virtual void loadFromSaveData(ItemSaveData saveData)
  {
    mapPosition = saveData.mapPosition;
    updatePosition();
    revealed = saveData.revealed;
  }
	
}
