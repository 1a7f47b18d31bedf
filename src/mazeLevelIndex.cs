using UnityEngine;

//Describe the maze levels that the game starts on
public enum mazeLevelIndex
{
	//The level a new game starts on
	kFirst = 0,

	//The level the demo plays on
	kThird = 2
}
