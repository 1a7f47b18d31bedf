using System;
using UnityEngine;

/// <summary>
/// Integer pair for maze cells and character positions. == and != compare the values, and either
/// side may be null.
/// </summary>
[Serializable]
public class IntVector2
{
	public int x;
	public int y;

	public IntVector2 (int X, int Y)
	{
		this.x = X;
		this.y = Y;
	}

	public IntVector2 (IntVector2 orig) : this (orig.x, orig.y)
	{
	}

	/// <summary>
	/// Truncates each float, e.g. 2.9 becomes 2.
	/// </summary>
	public IntVector2 (Vector2 orig) : this ((int)orig.x, (int)orig.y)
	{
	}

	public static IntVector2 zero() {
		return new IntVector2 (0, 0);
	}

	public IntVector2 plus(IntVector2 v) {
		return new IntVector2 (x + v.x, y + v.y);
	}

	public IntVector2 minus(IntVector2 v) {
		return new IntVector2 (x - v.x, y - v.y);
	}

	/// <summary>
	/// Changes this vector in place.
	/// </summary>
	public void abs() {
		x = Math.Abs (x);
		y = Math.Abs (y);
	}

	public static bool operator == (IntVector2 a, IntVector2 b) {
		if (ReferenceEquals (a, b))
			return true;
		if (ReferenceEquals (a, null) || ReferenceEquals (b, null))
			return false;
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator != (IntVector2 a, IntVector2 b) {
		return !(a == b);
	}

	public override bool Equals(object obj) {
		return this == (obj as IntVector2);
	}

	public override int GetHashCode() {
		return x * 256 + y;
	}
}
