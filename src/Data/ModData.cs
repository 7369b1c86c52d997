using System.Collections.Generic;

namespace Data
{
	/// <summary>
	/// One modification of a ship type, as the config's "mData" lists it: its name (a localization id), its price in
	/// hard currency, and the cells it adds to the hull, in the layout of the ship's own "g" (row by row, x first; None
	/// where it adds nothing).
	/// </summary>
	public class ModData
	{
		public string n;
		public int hc;
		public List<ModuleTypes> g = new List<ModuleTypes>();
	}
}
