using UnityEngine;

//Describe the positions of the keywords in a parsed command
public enum keywordIndex
{
	kCommand, kDirection
}

//Describe the commands, in the order of the parser's command list
public enum commandIndex
{
	kAttack, kClimb, kDrop, kExamine, kGet, kIncant, kLook, kMove,
	kPull, kReveal, kStow, kTurn, kUse, kZload, kZsave
}
