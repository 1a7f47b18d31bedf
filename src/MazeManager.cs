/*
 * Creates one Maze per OriginalMazeInfo entry from mazePrefab under this object, generating each
 * from that entry's seed and sizes, then has creatureManager generate or reset creatures. Saving
 * collects maze data in list order. Loading regenerates mazes without creatures and applies saved
 * entries by position, so saved order must follow origMazeInfoArray order.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MazeManagerSaveData {
    public List<MazeSaveData> mazeList;
}

public class MazeManager : MonoBehaviour {
    public GameController gameController;
    public CreatureManager creatureManager;
    public GameObject mazePrefab;
    public OriginalMazeInfo[] origMazeInfoArray;
    public List<Maze> mazeList;

    /// <summary>
    /// Destroys existing maze objects first, so repeated calls replace the list rather than grow
    /// it. mazeIndex matches each maze's list position.
    /// </summary>
    public void generateOriginalMazes(bool generateCreatures = true) {
        if (null == mazeList) {
            mazeList = new List<Maze>();
        } else {
            foreach (Maze maze in mazeList) {
                Destroy(maze.gameObject);
            }
            mazeList.Clear();
        }

        int mazeIndex = 0;
        foreach (OriginalMazeInfo mazeInfo in origMazeInfoArray) {
            GameObject mazeGO = Instantiate<GameObject>(mazePrefab, transform);
            mazeGO.name = mazeInfo.name;
            Maze maze = mazeGO.GetComponent<Maze>();
            maze.mazeManager = this;
            maze.initMazeWithScreen(gameController.screen, mazeIndex++);
            maze.generateWithSeed(mazeInfo.mazeSeed, mazeInfo.mazeWidth, mazeInfo.mazeHeight, mazeInfo.mazeTotalRooms, mazeInfo.mazeTotalDoors, mazeInfo.mazeTotalSecretDoors);
            mazeList.Add(maze);
        }

        if (generateCreatures) {
            creatureManager.generateOriginalCreatures(origMazeInfoArray, mazeList);
        } else {
            creatureManager.resetCreatureList();
        }
    }

    /// <summary>
    /// Levels at or past the list count are ignored.
    /// </summary>
    public void drawMaze(int mazeLevel) {
        if (mazeLevel < mazeList.Count) {
            mazeList[mazeLevel].drawMaze();
        }
    }
    public void showItemsOnFloor(int mapIndex, bool show) {
        Maze maze = mazeList[mapIndex];
        foreach (Item item in maze.itemsOnFloor) {
            item.showMapIcon(show);
        }
    }

    /// <summary>
    /// Iterates over a ToArray copy because removing from itemsOnFloor while enumerating it would
    /// throw. With the flag set, items whose name contains "ringSupreme" stay.
    /// </summary>
    public void destroyItemsOnFloor(bool exceptSupremeRing) {
        foreach (Maze maze in mazeList) {
            foreach (Item item in maze.itemsOnFloor.ToArray()) {
                if (!exceptSupremeRing || !item.name.Contains("ringSupreme")) {
                    maze.itemsOnFloor.Remove(item);
                    Destroy(item.gameObject);
                }
            }
        }
    }

    public MazeManagerSaveData generateSaveData() {
        MazeManagerSaveData saveData = new MazeManagerSaveData();
        saveData.mazeList = new List<MazeSaveData>();

        foreach (Maze maze in mazeList) {
            saveData.mazeList.Add( maze.generateSaveData());
        }

        return saveData;
    }

    /// <summary>
    /// Expects no more saved entries than there are mazes.
    /// </summary>
    public void loadFromSaveData(MazeManagerSaveData saveData) {
        generateOriginalMazes(false);

        int index = 0;
        foreach (MazeSaveData mazeSaveData in saveData.mazeList) {
            Maze maze = mazeList[index++];
            maze.loadFromSaveData(mazeSaveData);
        }
    }
}
