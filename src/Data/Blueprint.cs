using System.Collections.Generic;
using UnityEngine;

namespace Data
{
	/// <summary>
	/// A ship type: its hull grid (width by height cells, each taking the module kinds of its flags), its name and icon,
	/// prices, level, repair terms and modifications. The asset's name is the ship's id.
	/// </summary>
	public class Blueprint : ScriptableObject
	{
		public enum ShipCategory
		{
			None,
			Corvette,
			Frigate,
			Destroyer,
			Cruiser,
			Battleship
		}

		public string bpName;
		public Sprite icon;
		public ShipCategory category;
		public int requiredLevel;
		public int supportShipCount;
		public int width = 1;
		public int height = 1;
		/// <summary>
		/// The cell flags row by row, x first: the cell (x, y) is at y * width + x.
		/// </summary>
		public List<ModuleTypes> cells = new List<ModuleTypes>();
		public List<ModData> mods = new List<ModData>();
		public int cost;
		public int hardCost;
		/// <summary>
		/// Minutes a full repair takes.
		/// </summary>
		public float repairTime;
		/// <summary>
		/// Hard currency that repairs at once a ship whose whole repair time is still ahead.
		/// </summary>
		public int repairCost;
		/// <summary>
		/// Battles the ship fights before it needs a repair.
		/// </summary>
		public int durability;
		public float hardRewardForTrade;
		public float maxSpeed;
		public float turnSpeed;

		/// <summary>
		/// The hull's flags at (x, y), None outside the grid.
		/// </summary>
		public ModuleTypes GetCell(int x, int y)
		{
			if (x < 0 || y < 0 || x >= width || y >= height || y * width + x >= cells.Count)
				return ModuleTypes.None;
			return cells[y * width + x];
		}

		/// <summary>
		/// Ship types of a category are offered in the shop; those of none (enemies only) are not.
		/// </summary>
		public bool IsForSale
		{
			get { return category != ShipCategory.None; }
		}
	}
}
