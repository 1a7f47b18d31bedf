using UnityEngine;

//Describe the index of a direction word in its command's
//list of directions
public enum directionIndex
{
	//LEFT and RIGHT come first for the hand commands, TURN and MOVE
	kLeft = 0, kRight = 1,

	//MOVE's third direction, BACK
	kForward = 2,

	//Stands for a bare MOVE, which steps forward
	kLater = 3,

	//UP comes first for CLIMB
	kUp = 0
}
