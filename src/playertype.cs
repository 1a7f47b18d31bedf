using UnityEngine;

//Describe the kinds of player, each an index into
//the game controller's player prefabs
public enum playertype
{
	kPlayer, kDemoPlayer, kLoadedPlayer
}
