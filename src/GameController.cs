using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

/// <summary>
/// Whole-game snapshot, serializable with JsonUtility; each field belongs to one manager.
/// </summary>
[Serializable]
public class GameSaveData {
	public MazeManagerSaveData mazeManager;
	public CreatureManagerSaveData creatureManager;
	public GameControllerSaveData gameController;
}

[Serializable]
public class GameControllerSaveData {
	public int heartIndex;
	public screenTypeIndex currentScreenType;
	public int currentMazeLevel;
	public bool wizardDead;
	public PlayerSaveData player;
}
