using UnityEngine;

//Describe an enumerated set of the possible directions,
//which corresponds to an index into the array of mazeDirectionModifiers
public enum mazeDirectionIndex
{
	/// <summary>
	/// The order must match the mazeDirectionModifiers array, since each value is used as an index
	/// into it.
	/// </summary>
	kUp, kRight, kDown, kLeft,
	kRightUp, kRightDown, kLeftUp, kLeftDown,
	// The number of straight directions, which come first.
	kDirectionCount = 4
}

//Describe an enumerated bit field of the possible room features
public enum roomFeatures
{
	/// <summary>
	/// Each side uses a two-bit field. Wall is the mask of both bits, door is the low bit and
	/// secret door is the high bit; for example, kWallUp 0x03 equals kDoorUp 0x01 plus
	/// kSecretDoorUp 0x02.
	/// </summary>
	kWallUp=0x03, kWallRight=0x0C, kWallDown=0x30, kWallLeft=0xC0,
	kDoorUp=0x01, kDoorRight=0x04, kDoorDown=0x10, kDoorLeft=0x40,
	kSecretDoorUp=0x02, kSecretDoorRight=0x08, kSecretDoorDown=0x20, kSecretDoorLeft=0x80
}

//Describe an enumerated set of right/left hand class
public enum hand
{
	kLeft, kRight
}
