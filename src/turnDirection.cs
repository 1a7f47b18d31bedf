using UnityEngine;

//Describe an enumerated set of the possible directions
//the player could go as they turn
public enum turnDirection
{
	//The player turns to their left
	kLeft,

	//The player turns to their right
	kRight,

	//The player turns around (ie 180 degrees)
	kAround
}
