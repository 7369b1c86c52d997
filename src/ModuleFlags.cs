using System;

/// <summary>
/// The kinds of module a ship cell takes, as the build UI reads them; the same bits as ModuleTypes. None marks a cell
/// that is not part of the hull.
/// </summary>
[Flags]
public enum ModuleFlags
{
	None = 0,
	Internal = 1,
	Weapon = 2,
	Engine = 4
}
