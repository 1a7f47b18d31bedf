/*
 * Builds, places, tracks and removes the creatures of every maze, keeping one list per maze level.
 * generateOriginalCreatures rebuilds all lists from the starting maze info after resetCreatureList
 * clears the old ones, and loadFromSaveData rebuilds them from saved data. Both append one list
 * per maze, so list position must equal maze index; makeAllCreaturesDropAllItems depends on this
 * when it pairs lists with mazeManager.mazeList. Placement goes through findValidNewPosition,
 * which draws from the maze's randomizer and checks squares against the creatures already on the
 * list being filled. activateCreaturesOnLevel turns creature coroutines on for one level and stops
 * them on every other level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CreatureListSaveData {
	public List<CreatureSaveData> creatures;
}

[Serializable]
public class CreatureManagerSaveData {
	/// <summary>
	/// One entry per maze, in the same order as creatureLists, so an entry's position in this list
	/// is its maze index on load.
	/// </summary>
	public List<CreatureListSaveData> creatureLists;
}


[Serializable] public class CreatureList {
	public List<Creature> creatures;
}
	

public class CreatureManager : MonoBehaviour {

	public GameController gameController;
	/// <summary>
	/// Indexed by maze level. Each method that takes mazeIndex, or reads maze.mazeLevel, indexes
	/// straight into this list, so the list must hold an entry for that level.
	/// </summary>
	public List<CreatureList> creatureLists; 

	/// <summary>
	/// mazeList and origMazeInfoArray are paired by index, so the array needs at least as many
	/// entries as there are mazes. Each creature becomes a child of its maze, is placed on a free
	/// square and may get one item.
	/// </summary>
	public void generateOriginalCreatures(OriginalMazeInfo[] origMazeInfoArray, List<Maze> mazeList) {
		this.resetCreatureList ();

		for (var mazeIndex = 0; mazeIndex < mazeList.Count; mazeIndex++) {
			Maze maze = mazeList [mazeIndex];
			OriginalMazeInfo mazeInfo = origMazeInfoArray [mazeIndex];

			CreatureList creatureList = new CreatureList {
				creatures = new List<Creature> ()
			};

			int creatureCount = 0;

			// Walks the creature-type entries from last to first. creatureCount keeps counting
			// across all types, so each creature in the maze gets its own item slot number,
			// starting at 0.
			for (var creatureCountIndex = mazeInfo.creatures.Length-1; creatureCountIndex >= 0; creatureCountIndex--) {
				CreatureCount countForCreature = mazeInfo.creatures [creatureCountIndex];

				for (var idx = 0; idx < countForCreature.count; idx++) {
					GameObject newCreature = Instantiate (countForCreature.creature.gameObject, maze.transform);
					Creature creatureComponent = newCreature.GetComponent<Creature> ();

					creatureComponent.gameController = gameController;
					creatureComponent.mazeLevel = mazeIndex;

					// On the third maze outside play, the first creature discards three random
					// squares before taking one. This moves the randomizer along, so every later
					// placement on that maze lands differently.
					if ((mazeIndex == (int)mazeLevelIndex.kThird) && !gameController.playingGame && (creatureCount == 0)) {
						findValidNewPosition (maze, creatureList);
						findValidNewPosition (maze, creatureList);
						findValidNewPosition (maze, creatureList);
					}

					creatureComponent.mapPosition = findValidNewPosition (maze, creatureList);
					creatureComponent.updatePosition ();

					creatureComponent.items = new List<Item> ();

					// Uses the running count and then increments it. For example, if the maze has
					// two type entries with counts 2 and 1, the last entry's creature asks for
					// slot 0 and the next two ask for slots 1 and 2.
					GameObject itemObj = mazeInfo.instanceForItemPrefab (creatureCount++);
					if (null != itemObj) {
						creatureComponent.items.Add (itemObj.GetComponent<Item> ());
						// The item is parented under the creature, so it moves with the creature
						// and is destroyed with it unless something reparents it first.
						itemObj.transform.parent = newCreature.transform;
					}

					creatureList.creatures.Add (creatureComponent);
				}
			}
			creatureLists.Add (creatureList);
		}
	}
	
	/// <summary>
	/// Retries until it lands on a square that is not solid rock, not holding another creature on
	/// this list, and not the origin on level 2 outside play. Loops forever if no such square
	/// exists.
	/// </summary>
	IntVector2 findValidNewPosition(Maze maze, CreatureList creatureList) {
		IntVector2 pos = null;

		do {
			// Draws from the maze's own randomizer, so placement follows that randomizer's
			// sequence and not a shared one.
			pos = maze.randomizer.randomMazePosition(32, 32);
		} while (Maze.kWallValue == maze.getPositionValue(pos) || 
			(null != creatureAtPosition(pos, creatureList.creatures) 
				) || 
			((maze.mazeLevel == (int)mazeLevelIndex.kThird) && ((!gameController.playingGame) && (IntVector2.zero() == pos))));

		return pos;
	}

	/// <summary>
	/// mazeIndex must be a valid index into creatureLists. Returns null if no creature on that
	/// level stands at pos.
	/// </summary>
	public Creature creatureAtPosition(IntVector2 pos, int mazeIndex) {
		return creatureAtPosition(pos, creatureLists[mazeIndex].creatures);
	}

	/// <summary>
	/// Linear scan that returns the first creature whose mapPosition equals pos, or null when none
	/// does, including when the list is empty.
	/// </summary>
	Creature creatureAtPosition(IntVector2 pos, List<Creature> creatures) {
		Creature foundCreature = null;

		foreach (Creature c in creatures) {
			if (c.mapPosition == pos) {
				foundCreature = c;
				break;
			}
		}

		return foundCreature;
	}
		
	public void removeCreature(Creature creature, int mazeIndex) {
		// Removing the creature from the list before destroying it means later scans of the list
		// never return a destroyed creature.
		creatureLists [mazeIndex].creatures.Remove (creature);

		Destroy (creature.gameObject);
	}

	/// <summary>
	/// On the first call this only creates the outer list. After that it destroys every creature's
	/// GameObject, along with any items still parented under them, and empties the inner and outer
	/// lists.
	/// </summary>
	public void resetCreatureList() {
		if (null == creatureLists) {
			creatureLists = new List<CreatureList>();
		} else {
			foreach (CreatureList creatureList in creatureLists) {
				foreach (Creature creature in creatureList.creatures) {
					Destroy (creature.gameObject);
				}
				creatureList.creatures.Clear ();
			}
			creatureLists.Clear ();
		}
	}

	/// <summary>
	/// Any level with no matching list index, such as -1, deactivates every creature. With
	/// overrideInactive false, creatures on the target level that are already inactive stay
	/// inactive. Creatures on other levels also lose any pending action.
	/// </summary>
	public void activateCreaturesOnLevel(int activateLevel, bool overrideInactive = true) {
		for (int i = 0; i < creatureLists.Count; i++) {
			foreach (Creature c in creatureLists[i].creatures) {
				if (i == activateLevel) {
					if ((!c.inactive) || overrideInactive) {
						c.inactive = false;
						c.StartCoroutine ("actionTimer");
					}
				} else {
					c.inactive = true;
					c.StopAllCoroutines ();
					c.actionTimerPopped = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Gives every creature on this maze a new random square, for example after a level change.
	/// </summary>
	public void randomizeCreaturePositions(Maze maze) {
		int mazeIndex = maze.mazeLevel;
		CreatureList creatureList = creatureLists [mazeIndex];

		foreach (Creature c in creatureList.creatures) {
			// Parks every creature at (-1, -1) first, so the squares they held before do not count
			// as occupied while new squares are chosen one by one.
			c.mapPosition = new IntVector2 (-1, -1);
		}

		maze.randomizer.spin (-1);

		foreach (Creature c in creatureList.creatures) {
			c.mapPosition = findValidNewPosition (maze, creatureList);
			c.updatePosition ();
		}
	}

	/// <summary>
	/// Adds at most one creature per call, and adds none once the level already holds 32.
	/// </summary>
	public void createRandomCreature(Maze maze) {
		int mazeLevel = maze.mazeLevel;
		List<Creature> creatures = creatureLists [mazeLevel].creatures;

		if (creatures.Count >= 32) {
			return;
		}

		maze.randomizer.spin (-1);
		// The low three bits give 0 to 7, so the prefab index falls between 2 and 9. For example,
		// a random value of 13 gives 13 & 7 = 5, then 5 + 2 = 7.
		int creatureIndex = (maze.randomizer.random () & 7) + 2;

		GameObject newCreature = PrefabFactory.gameObjectForPrefabIndex (creatureIndex);
	
		newCreature.transform.parent = maze.transform;
		Creature newCreatureComponent = newCreature.GetComponent<Creature> ();
		newCreatureComponent.gameController = gameController;
		newCreatureComponent.mazeLevel = mazeLevel;
		// The creature starts at (-1, -1) and inactive, and has no square until its position is
		// set later, as randomizeCreaturePositions does.
		newCreatureComponent.mapPosition = new IntVector2 (-1, -1);
		newCreatureComponent.inactive = true;

		creatures.Add (newCreatureComponent);
	}

	/// <summary>
	/// Only creatures that are not inactive change their map icon. Inactive creatures keep whatever
	/// icon state they had.
	/// </summary>
	public void showCreaturesOnMap(int mapIndex, bool show) {
		List<Creature> creatures = creatureLists [mapIndex].creatures;

		foreach (Creature c in creatures) {
			if (!c.inactive) {
				c.showMapIcon (show);
			}
		}
	}

	/// <summary>
	/// Every creature on every level leaves its items on its own square. The creatures themselves
	/// stay alive with empty item lists.
	/// </summary>
	public void makeAllCreaturesDropAllItems() {
		int mazeIndex = 0;
		foreach (CreatureList creatureList in creatureLists) {
			foreach (Creature creature in creatureList.creatures) {
				foreach (Item item in creature.items) {
					item.mapPosition = new IntVector2(creature.mapPosition);
					item.updatePosition();

					// Pairs the creature list at position mazeIndex with the maze at the same
					// position in mazeList, so the two lists must line up.
					Maze maze = gameController.mazeManager.mazeList[mazeIndex];
					// Puts the item at the front of the floor list and reparents it to the maze,
					// so it stays in place without its former carrier.
					maze.itemsOnFloor.Insert(0, item);
					item.transform.parent = maze.transform;
				}
				creature.items.Clear();
			}
			mazeIndex++;
		}
	}

	/// <summary>
	/// Builds one save entry per level in creatureLists order, so the saved order keeps matching
	/// the maze index.
	/// </summary>
	public CreatureManagerSaveData generateSaveData() {
		CreatureManagerSaveData saveData = new CreatureManagerSaveData ();

		saveData.creatureLists = new List<CreatureListSaveData> ();

		foreach (CreatureList c in creatureLists) {
			CreatureListSaveData listSaveData = new CreatureListSaveData ();
			listSaveData.creatures = new List<CreatureSaveData> ();

			foreach (Creature creature in c.creatures) {
				listSaveData.creatures.Add (creature.generateSaveData ());
			}

			saveData.creatureLists.Add (listSaveData);
		}

		return saveData;
	}

	/// <summary>
	/// Appends one list per saved level to creatureLists. Maze indexes only line up if
	/// creatureLists starts empty and saveData has no more lists than mazeList has mazes.
	/// </summary>
	public void loadFromSaveData(CreatureManagerSaveData saveData, List<Maze> mazeList) {
		int mazeIndex = 0;

		foreach (CreatureListSaveData listSaveData in saveData.creatureLists) {
			Maze maze = mazeList [mazeIndex];

			CreatureList creatureList = new CreatureList {
				creatures = new List<Creature> ()
			};

			foreach (CreatureSaveData creatureSaveData in listSaveData.creatures) {
				// Creatures are recreated from the saved prefab name, then loadFromSaveData on
				// each creature restores its saved state.
				GameObject newCreature = PrefabFactory.gameObjectForPrefabName(creatureSaveData.name);
				newCreature.transform.parent = maze.transform;

				Creature creatureComponent = newCreature.GetComponent<Creature> ();

				creatureComponent.gameController = gameController;
				creatureComponent.mazeLevel = mazeIndex;
				creatureComponent.loadFromSaveData (creatureSaveData);
				creatureList.creatures.Add (creatureComponent);
			}
			creatureLists.Add (creatureList);
			mazeIndex++;
		}
	}
}
