using System;
using UnityEngine;

/// <summary>
/// Axial coordinates of a hex on the campaign map: Q is the column and R the row. Rows are horizontal, with a higher R
/// drawn higher up, and each row up is shifted half a hex to the right (pointy-top hexes).
/// </summary>
public struct HexCoord : IEquatable<HexCoord>
{
	/// <summary>
	/// The six neighbour offsets, counter-clockwise from the right: right, lower right, lower left, left, upper left,
	/// upper right.
	/// </summary>
	static readonly HexCoord[] Directions =
	{
		new HexCoord(1, 0),
		new HexCoord(1, -1),
		new HexCoord(0, -1),
		new HexCoord(-1, 0),
		new HexCoord(-1, 1),
		new HexCoord(0, 1)
	};

	public readonly int Q;
	public readonly int R;

	public HexCoord(int q, int r)
	{
		Q = q;
		R = r;
	}

	/// <summary>
	/// The centre of the hex with neighbouring centres one unit apart: (Q + R/2, R·√3/2). For example (0, -2) gives
	/// (-1, -1.732).
	/// </summary>
	public Vector2 Position()
	{
		return new Vector2(Q + R * 0.5f, R * Mathf.Sqrt(3f) * 0.5f);
	}

	/// <summary>
	/// The neighbour in direction 0..5 (see <see cref="Directions"/>); other values wrap around.
	/// </summary>
	public HexCoord Neighbor(int direction)
	{
		return this + Directions[((direction % 6) + 6) % 6];
	}

	public static HexCoord operator +(HexCoord a, HexCoord b)
	{
		return new HexCoord(a.Q + b.Q, a.R + b.R);
	}

	public static bool operator ==(HexCoord a, HexCoord b)
	{
		return a.Q == b.Q && a.R == b.R;
	}

	public static bool operator !=(HexCoord a, HexCoord b)
	{
		return !(a == b);
	}

	public bool Equals(HexCoord other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is HexCoord && this == (HexCoord)obj;
	}

	public override int GetHashCode()
	{
		return Q * 397 ^ R;
	}

	public override string ToString()
	{
		return "(" + Q + ", " + R + ")";
	}
}
