/// <summary>
/// A module's rating on the five-dot scale of the simple module info: Off hides the row, the levels light one to five
/// dots (a level's value is the index of its last lit dot).
/// </summary>
public enum ModuleGeneralStats
{
	Off = -1,
	VeryLow = 0,
	Low = 1,
	Medium = 2,
	High = 3,
	VeryHigh = 4
}
