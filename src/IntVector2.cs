using System;

/// <summary>
/// A whole-number grid position or size, such as a module's size in cells or a cell's place on a ship's grid.
/// </summary>
[Serializable]
public struct IntVector2
{
	public int x;
	public int y;

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
