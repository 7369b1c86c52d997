using UnityEngine;

namespace ShipBuilding.Modules
{
	/// <summary>
	/// One cell of a ship's grid: its place on the grid, the kinds of module it takes, and the module that covers it.
	/// The build grid and the battle grid derive their looks from it. Its collider lets the build UI find it under the
	/// pointer.
	/// </summary>
	[RequireComponent(typeof(BoxCollider2D))]
	[RequireComponent(typeof(SpriteRenderer))]
	public class ShipCell : MonoBehaviour
	{
		protected ModuleTypes m_moduleTypeFlags = ModuleTypes.None;
		protected Module m_module;
		protected Ship m_ship;

		private IntVector2 m_gridPosition;
		private bool m_showHighlight;
		private bool m_showDim;

		public IntVector2 GridPosition
		{
			get { return m_gridPosition; }
		}

		/// <summary>
		/// Marks the cell as added by the modification being looked at.
		/// </summary>
		public bool showHighlight
		{
			get { return m_showHighlight; }
			set { m_showHighlight = value; }
		}

		/// <summary>
		/// Marks the cell as added by a modification the ship does not have.
		/// </summary>
		public bool showDim
		{
			get { return m_showDim; }
			set { m_showDim = value; }
		}

		/// <summary>
		/// A cell that takes internal modules and also weapons or engines.
		/// </summary>
		public bool isDualCell
		{
			get
			{
				return (m_moduleTypeFlags & ModuleTypes.Internal) != 0
				       && (m_moduleTypeFlags & (ModuleTypes.Weapon | ModuleTypes.Engine)) != 0;
			}
		}

		/// <summary>
		/// Places the cell on its ship's grid with the kinds of module it takes.
		/// </summary>
		public void Setup(Ship ship, IntVector2 gridPosition, ModuleTypes flags)
		{
			m_ship = ship;
			m_gridPosition = gridPosition;
			m_moduleTypeFlags = flags;
			UpdateGraphics();
		}

		/// <summary>
		/// Changes the kinds of module the cell takes, as a modification does.
		/// </summary>
		public void SetTypeFlags(ModuleTypes flags)
		{
			m_moduleTypeFlags = flags;
		}

		/// <summary>
		/// A module takes the cell when its kind is one the cell takes.
		/// </summary>
		public bool CanPlaceType(ModuleTypes type)
		{
			return (m_moduleTypeFlags & type) != ModuleTypes.None;
		}

		public ModuleFlags GetModuleFlags()
		{
			return (ModuleFlags)m_moduleTypeFlags;
		}

		public bool IsEmpty()
		{
			return m_module == null;
		}

		public Module GetModule()
		{
			return m_module;
		}

		/// <summary>
		/// Covers the cell with the module; the root cell is the module's origin, which the module keeps as its cell.
		/// </summary>
		public virtual void SetModule(Module m, bool isRoot = false)
		{
			m_module = m;
			if (isRoot)
				m.cell = this;
		}

		public virtual void Clear()
		{
			m_module = null;
		}

		public virtual void UpdateGraphics()
		{
		}
	}
}
