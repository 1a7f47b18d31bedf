/*
 * An integer rectangle that keeps x, y, width and height, plus position and size vectors built
 * from them in each constructor. The vectors are not linked to the fields, so assigning x or width
 * later leaves position and size unchanged. The Rect constructor rounds each float with
 * Mathf.RoundToInt, so 2.4 becomes 2 and 2.6 becomes 3.
 */
using UnityEngine;

public class IntRect
{
	public int x;
	public int y;
	public int width;
	public int height;

	public IntVector2 position;
	public IntVector2 size;


	public IntRect (int X, int Y, int Width, int Height)
	{
		this.x = X;
		this.y = Y;
		this.width = Width;
		this.height = Height;

		this.position = new IntVector2 (this.x, this.y);
		this.size = new IntVector2 (Width, Height);
	}

	public IntRect (IntVector2 Position, IntVector2 Size)
	{
		this.x = Position.x;
		this.y = Position.y;
		this.width = Size.x;
		this.height = Size.y;

		this.position = new IntVector2 (x, y);
		this.size = new IntVector2 (this.width, this.height);
	}

	/// <summary>
	/// Copies the four numbers and builds new vectors, so the copy does not share position or size
	/// with orig.
	/// </summary>
	public IntRect (IntRect orig)
	{
		this.x = orig.x;
		this.y = orig.y;
		this.width = orig.width;
		this.height = orig.height;

		this.position = new IntVector2 (x, y);
		this.size = new IntVector2 (width, height);
	}

	public IntRect (Rect orig) {
		x = Mathf.RoundToInt(orig.x);
		y = Mathf.RoundToInt(orig.y);
		width = Mathf.RoundToInt(orig.width);
		height = Mathf.RoundToInt(orig.height);

		this.position = new IntVector2 (x, y);
		this.size = new IntVector2 (width, height);
	}

	public static IntRect zero() {
		return new IntRect (0, 0, 0, 0);
	}

	public string printableProperties() {
		return "("+x+", "+y+", "+width+", "+height+")";
	}
}
