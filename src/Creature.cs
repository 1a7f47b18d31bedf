using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CreatureSaveData
{
  public string name; // for prefabs
  public IntVector2 mapPosition;
  public mazeDirectionIndex facingDirection;
  public int damage;
  public bool inactive;
  public List<ItemSaveData> items;
}

public class Creature : MonoBehaviour {

  // Use this for initialization
  // manager constants, etc.
  //
  public GameController gameController;

  // data-driven constants
  public int powerLevel;
  public int attackStrengthMagical;
  public int defenseStrengthMagical;
  public int attackStrengthPhysical;
  public int defenseStrengthPhysical;
  /// <summary>
  /// Kept with the creature and written to save data.
  /// </summary>
  public int damage; // whenever creature picks this up, save it off, pop it when creature is hit for this much damage
  public int moveSpeed;
  public int attackSpeed;

  // state
  public mazeDirectionIndex facingDirection;
  public int mazeLevel;

  public IntVector2 mapPosition;

  public bool ignoresItems = false; // some creatures are exempt, i.e. Broket, the Collector, and the Literal
  public List<Item> items; // don't start off with any

  // whether this creature is to take its next action
  // when its timer pops
  public bool inactive;

  // whether its timer pop coroutine is done running
  // will set inactive if so
  //
  public bool actionTimerPopped;

  // for tiles when creature is attacked
  public VectorListArray vla;
  public SpriteRenderer spriteRenderer;

  //
  public AudioSource audioPlayer;


	void Awake () {
    items = new List<Item>();
	}

  public IntVector2 offenseMultipliers { 
    get { 
      return new IntVector2(attackStrengthMagical, attackStrengthPhysical); 
    } 
  }

  public IntVector2 defenseMultipliers { 
    get { 
      return new IntVector2(defenseStrengthMagical, defenseStrengthPhysical); 
    } 
  }
	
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


  bool inSameRoomAsPlayer()
  {
    return gameController.player.mapPosition == mapPosition;
  }

  IntVector2 posRelativeToPlayer()
  {
    return gameController.player.mapPosition.minus(mapPosition);
  }

  /// <summary>
  /// Priority is picking up an item, then attacking a player in the same cell, then moving; the
  /// timer restarts after any of them.
  /// </summary>
  public IEnumerator performAction()
  {
    if (pickUpItem()) {
      yield return null;
    }
    else if (inSameRoomAsPlayer()) {
      yield return StartCoroutine("attackPlayer");
    } else {
      yield return StartCoroutine("move");
    }

    // restart timer after acting
    StartCoroutine("actionTimer");
  }

  bool pickUpItem()
  {
    if (ignoresItems) {
      return false;
    }

    // find items at location
    //
    var itemsHere = gameController.currentMaze.itemsAtPostion(mapPosition);

    // Only one item is taken per action, so a pile needs several turns.
    if (itemsHere.Count == 0) {
      return false;
    }

    // take the first one
    //
    // no sound effects for item pickup when used by bots
    var item = itemsHere[0];

    item.showMapIcon(false);
    items.Add(item);
    // The item leaves the floor list so the maze stops drawing it and other creatures cannot take
    // it too.
    gameController.currentMaze.itemsOnFloor.Remove(item);

    // paint screen view again without this item
    //
    if (!gameController.player.fainted) {
      gameController.currentMaze.drawPlayersView(gameController.player, false, false, gameController.examineMode);
    }

    return true;
  }

  IEnumerator attackPlayer()
  {
    gameController.currentSoundTask = StartCoroutine(gameController.playSound(audioPlayer));
    yield return gameController.currentSoundTask;

    // chance of connecting for creature's attack
    //
    var player = gameController.player;
    // The player's damage feeds the hit chance, so the player's current state changes how often
    // attacks land.
    if (gameController.attackHit(powerLevel, player.powerLevel, player.damage)) {

      gameController.currentSoundTask = StartCoroutine(gameController.playSound(gameController.creatureHitPlayerSound));
      yield return gameController.currentSoundTask;

      // player's emotional state can subtract from the total defense, shielding player
      int damageToPlayer = gameController.attackDamage(powerLevel, offenseMultipliers, player.defenseMultipliers);

      yield return StartCoroutine(player.takeDamage(damageToPlayer));
    }
  }

  IEnumerator move()
  {
    // for now, moving either towards or away from the player
    //
    bool moved = false;
    IntVector2 pos = new IntVector2(mapPosition);

    var maze = gameController.currentMaze;
    var cManager = gameController.mazeManager.creatureManager;

    var dirToPlayer = directionToPlayer();
    // Only the four straight directions qualify; diagonal results from directionToPlayer are above
    // kLeft and fall through to the random search.
    if (dirToPlayer <= mazeDirectionIndex.kLeft && canWalkStraightToPlayer(dirToPlayer)) {
      pos = maze.stepPositionInDirection(pos, dirToPlayer);
      facingDirection = dirToPlayer;

      // no collisions!
      //
      moved = (null == cManager.creatureAtPosition(pos, mazeLevel));       
    }
    else {

      // don't move straight towards player; randomize somehow,
      // i.e. using mazeRandomizer
      //
      var rand = maze.randomizer.random();

      // The top bit of the random byte picks the starting turn, and about one call in four shifts
      // it by one, varying the order of the directions scanned.
      int turnInt = (rand & 0x80) == 0 ? (int)mazeDirectionIndex.kLeft : (int)mazeDirectionIndex.kUp;
      int turnDir = turnInt + ((rand & 0x03) == 0 ? 1 : 0); 
      for (int i = 0; i < (int)mazeDirectionIndex.kDirectionCount; ++i) {

        // to scan nearby directions, go straight ahead, turn
        // left or right; turning back is tried last
        //
        var add = i == ((int)mazeDirectionIndex.kDirectionCount - 1) ? 
          (int)mazeDirectionIndex.kDown : (turnDir % 3 == 0 ? 
            (int)mazeDirectionIndex.kUp : (turnDir % 2 == 0 ? 
              (int)mazeDirectionIndex.kRight : (int)mazeDirectionIndex.kLeft));
        
        turnDir++;

        // Directions wrap with & 3, so they are treated as four values relative to the facing
        // direction.
        var tryDir = (mazeDirectionIndex)(((int)facingDirection + add) & 0x03);

        if (maze.canMoveInDirection(mapPosition, tryDir)) {
          pos = maze.stepPositionInDirection(mapPosition, tryDir);

          // no collisions!
          //
          if (null == cManager.creatureAtPosition(pos, mazeLevel)) {
            moved = true;
            facingDirection = tryDir;
            break;
          }
        }
      }
    }

    if (moved) {
      yield return StartCoroutine(creatureMoved(pos));
    } else {
      yield return null;
    }
  }

  IEnumerator creatureMoved(IntVector2 pos)
  {
    var maze = gameController.currentMaze;

    var posDifference = posRelativeToPlayer();
    posDifference.abs();
    // The sound plays only within 8 cells on both axes and about half the time; volume falls as
    // 1/distance, e.g. 4 cells away gives 0.25. A distance of 0 is not reached here because
    // attacks take priority in the same cell.
    if (posDifference.x <= 8 && posDifference.y <= 8 && (maze.randomizer.random() & 2) == 0) {
      audioPlayer.volume = 1.0f / Mathf.Max(posDifference.x, posDifference.y); 
      gameController.currentSoundTask = StartCoroutine(gameController.playSound(audioPlayer));
      yield return gameController.currentSoundTask;
    }
    else {
      yield return null;
    }

    // don't separate sound and vision methods, 
    // so screen stays consistent
    //
    mapPosition = pos;

    updatePosition();

    // draw player's view if not fainted
    //
    if (!gameController.player.fainted) {
      maze.drawPlayersView(gameController.player, false, false, gameController.examineMode);
    }
  }

  bool canWalkStraightToPlayer(mazeDirectionIndex dirToPlayer)
  {
    if (dirToPlayer > mazeDirectionIndex.kLeft) {
      return false;
    }

    IntVector2 pos = new IntVector2(mapPosition);
    var maze = gameController.currentMaze;

    // Walks until a wall; any creature in between is ignored.
    while(maze.canMoveInDirection(pos, dirToPlayer)) {
      pos = maze.stepPositionInDirection(pos, dirToPlayer);

      // don't check collisions in path, just assume that
      // creatures can only move towards you if they have 
      // an unobstructed line of sight

      if (pos == gameController.player.mapPosition) {
        return true;
      }
    }

    return false;
  }

  mazeDirectionIndex directionToPlayer()
  {
    var player = gameController.player;

    if (mapPosition.x == player.mapPosition.x) {
      return (mapPosition.y < player.mapPosition.y) ? mazeDirectionIndex.kDown : mazeDirectionIndex.kUp;
    }

    if (mapPosition.y == player.mapPosition.y) {
      return (mapPosition.x < player.mapPosition.x) ? mazeDirectionIndex.kRight : mazeDirectionIndex.kLeft;
    }

    // player and creature in different rows and columns
    //
    int v = mapPosition.y < player.mapPosition.y ? 1 : 0;
    int h = mapPosition.x < player.mapPosition.x ? 0 : 2;

    return (mazeDirectionIndex)(v + h);
  }

  IEnumerator actionTimer()
  {
    // move faster when closer to player, goes with speed rating
    //
    actionTimerPopped = false;
    float delay = inSameRoomAsPlayer() ? attackSpeed : moveSpeed;

    // Outside play the multiplier is 10; in play it is 20 minus the speed setting, and values from
    // 10 up are doubled beyond 10, e.g. 15 becomes 20, so delay is scaled by 0.2.
    int creatureSpeed = !gameController.playingGame ? 10 : 20 - gameController.creatureSpeed;
    creatureSpeed += (creatureSpeed < 10) ? 0 : creatureSpeed - 10; // double 10-19 modifier to creature speed
    delay = delay * creatureSpeed / 100.0f;
    yield return new WaitForSeconds(delay);
    actionTimerPopped = true;
  }

  public CreatureSaveData generateSaveData()
  {
    CreatureSaveData saveData = new CreatureSaveData();

    // save before parenthetical naming (duplicates)
    //
    int parenIndex = name.IndexOf('(');
    saveData.name = (parenIndex == -1) ? name : name.Substring(0, parenIndex);
    saveData.mapPosition = mapPosition;
    saveData.facingDirection = facingDirection;
    saveData.damage = damage;
    saveData.inactive = inactive;

    saveData.items = new List<ItemSaveData>();
    foreach (Item item in items) {
      saveData.items.Add(item.generateSaveData());
    }

    return saveData;
  }

  public void loadFromSaveData(CreatureSaveData saveData)
  {
    // map position is about to be set, need to call
    // update after it is set
    //
    mapPosition = saveData.mapPosition;
    // Updated right after mapPosition so the transform matches the saved cell.
    updatePosition();
    facingDirection = saveData.facingDirection;
    damage = saveData.damage;
    inactive = saveData.inactive;

    // assume PrefabFactory has been populated from GameController
    //
    // expects each class to find its parent items!
    //
    foreach (var itemSaveData in saveData.items) {
      // Items whose prefab name cannot be found are skipped silently.
      var itemObj = PrefabFactory.gameObjectForPrefabName(itemSaveData.name);
      if (null != itemObj) {
        itemObj.transform.parent = transform;

        var item = itemObj.GetComponent<Item>();
        item.loadFromSaveData(itemSaveData);

        items.Add(item);
      }
    }
  }
}
