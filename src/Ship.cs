using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using Events;
using Newtonsoft.Json;
using ShipBuilding.Modules;
using UI;
using UnityEngine;
using Utils.Localization;

/// <summary>
/// A ship: the cell grid of its blueprint and the modules placed on it.
/// In the shipyard it is built: modules are placed, replaced, picked up and undone, and the layout is saved as JSON.
/// In battle it flies at its nearest enemy, shares its reactors' power among its modules, takes hits cell by cell,
/// and tells the battle when it has lost its last gun or its last module.
/// The ship JSON (a slot's "main" and "support"): {"blueprint": id, "modules": [{"id": module id, "x": x, "y": y}, ...]},
/// plus "trial": true for a trial ship. A module of w by h cells covers x..x+w-1 and y..y+h-1 from its origin; x runs
/// to the right and y toward the bow, and the grid is centred on the ship's transform, one unit to a cell.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class Ship : MonoBehaviour
{
	public enum ModulePlacement
	{
		Valid,
		BlockedByOthers,
		Invalid
	}

	private class ModuleEntry
	{
		public string id;
		public int x;
		public int y;
	}

	private class ShipData
	{
		public string blueprint;
		public List<ModuleEntry> modules = new List<ModuleEntry>();
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool trial;
	}

	private const string ShipGraphicsPath = "ShipGraphics/";

	/// <summary>
	/// The cells of the tutorial hull where the first build puts each tutorial module.
	/// </summary>
	private static readonly Dictionary<string, IntVector2[]> FirstBuildCells = new Dictionary<string, IntVector2[]>
	{
		{ "Ballistic1x1", new[] { new IntVector2(1, 2), new IntVector2(1, 3) } },
		{ "Reactor1x1", new[] { new IntVector2(1, 1) } },
		{ "Engine1x1", new[] { new IntVector2(1, 0) } },
		{ "Armor1x1", new[] { new IntVector2(1, 4), new IntVector2(0, 1), new IntVector2(2, 1) } },
	};

	private const string SecondBuildModule = "Ballistic1x2";
	private static readonly IntVector2 SecondBuildCell = new IntVector2(1, 2);

	[SerializeField]
	private ShipBuildCell m_buildCellPrefab;
	[SerializeField]
	private ShipBattleCell m_battleCellPrefab;
	[SerializeField]
	private SpriteRenderer m_hullRenderer;
	[SerializeField]
	private Color m_enemyHullColor = new Color(1f, 0.75f, 0.75f, 1f);
	[SerializeField]
	private float m_baseHealthAlpha = 0.3f;
	[SerializeField]
	private float m_hullMass = 10f;
	[SerializeField]
	private float m_drag = 0.5f;
	[SerializeField]
	private float m_angularDrag = 2f;
	/// <summary>
	/// The ship closes in until its enemy is within this share of its shortest gun range, so every gun reaches.
	/// </summary>
	[SerializeField]
	private float m_engageRangeShare = 0.8f;
	[SerializeField]
	private float m_warpInTime = 1f;
	[SerializeField]
	private int m_maxUndos = 20;
	[SerializeField]
	private float m_explodeInterval = 0.1f;

	private Blueprint m_blueprint;
	private string m_originalData;
	private bool m_isTrial;
	private bool m_forBattle;
	private bool m_isEnemy;
	private ShipCell[,] m_cells;
	private readonly List<Module> m_modules = new List<Module>();
	private readonly Dictionary<Module, IntVector2> m_origins = new Dictionary<Module, IntVector2>();
	private readonly HashSet<Module> m_offline = new HashSet<Module>();
	private readonly List<string> m_undos = new List<string>();
	/// <summary>
	/// The layout after the last finished change (null: as it stands). A module picked up from the grid is off the
	/// ship while it is dragged, and the undo step of its drop keeps the layout from before the pick-up.
	/// </summary>
	private string m_settledData;

	private int m_mods;
	private int m_highlightedMods;
	private bool m_previewMods;

	private bool m_gridVisible = true;
	private bool m_showModules = true;
	private bool m_isBeingBuilt;

	private int m_side;
	private List<Ship> m_enemies = new List<Ship>();
	private bool m_inBattle;
	private bool m_isGameOver;
	private bool m_stopped;
	private float m_warpTimer;
	private bool m_hadGuns;
	private bool m_gunsLostReported;
	private bool m_destroyedReported;
	private bool m_exploding;
	private Vector2 m_velocity;
	private float m_angularVelocity;

	#region State

	/// <summary>
	/// The battle side, which is also the ship's physics layer (BattleManager.EnemySide or FriendSide).
	/// </summary>
	public int Side
	{
		get { return m_side; }
		set
		{
			m_side = value;
			gameObject.layer = value;
		}
	}

	/// <summary>
	/// The layer mask of the ship's side, which shots aim at.
	/// </summary>
	public LayerMask LayerMask
	{
		get { return 1 << m_side; }
	}

	public bool IsSupport { get; set; }

	public bool IsMainPlayer { get; set; }

	/// <summary>
	/// The owned modifications, one bit each (modification i is 1 &lt;&lt; i); each adds its cells to the hull.
	/// </summary>
	public int Mods
	{
		get { return m_mods; }
		set
		{
			m_mods = value;
			RefreshCells();
		}
	}

	/// <summary>
	/// Set when the battle is decided: the ship stops flying and its modules stop fighting.
	/// </summary>
	public bool isGameOver
	{
		get { return m_isGameOver; }
		set
		{
			m_isGameOver = value;
			if (value)
				EnableEngineJets(0f);
		}
	}

	/// <summary>
	/// True while the ship fights: after its warp-in, and not stopped, decided or wrecked.
	/// </summary>
	public bool isInBattle
	{
		get { return m_inBattle && !m_isGameOver && !m_stopped && !isWarping; }
	}

	/// <summary>
	/// True while the ship warps in at the start of a battle.
	/// </summary>
	public bool isWarping
	{
		get { return m_warpTimer > 0f; }
	}

	/// <summary>
	/// The alpha the battle cells' health colours start from.
	/// </summary>
	public float baseHealthAlpha
	{
		get { return m_baseHealthAlpha; }
	}

	public bool isBeingBuilt
	{
		get { return m_isBeingBuilt; }
		set { m_isBeingBuilt = value; }
	}

	public bool IsBeingBuilt
	{
		get { return isBeingBuilt; }
		set { isBeingBuilt = value; }
	}

	public bool isGridVisible
	{
		get { return m_gridVisible; }
	}

	public bool IsGridVisible
	{
		get { return isGridVisible; }
	}

	/// <summary>
	/// The grid's width and height in cells (one unit each).
	/// </summary>
	public Vector2 gridSize
	{
		get { return m_blueprint != null ? new Vector2(m_blueprint.width, m_blueprint.height) : Vector2.zero; }
	}

	public Vector2 GridSize
	{
		get { return gridSize; }
	}

	public Blueprint Blueprint
	{
		get { return m_blueprint; }
	}

	public string blueprintId
	{
		get { return m_blueprint != null ? m_blueprint.name : string.Empty; }
	}

	public int requiredLevel
	{
		get { return m_blueprint != null ? m_blueprint.requiredLevel : 0; }
	}

	/// <summary>
	/// A ship lent to the player for a trial.
	/// </summary>
	public bool IsTrial
	{
		get { return m_isTrial; }
	}

	/// <summary>
	/// The hard currency the player gets for trading the ship in.
	/// </summary>
	public float HardRewardForTrade
	{
		get { return m_blueprint != null ? m_blueprint.hardRewardForTrade : 0f; }
	}

	public int moduleCount
	{
		get { return m_modules.Count; }
	}

	/// <summary>
	/// The cells that modules cover.
	/// </summary>
	public int GetRealCellCount
	{
		get { return m_modules.Sum(m => m.slotCount); }
	}

	/// <summary>
	/// The ship type's name, localized.
	/// </summary>
	public string GetName()
	{
		if (m_blueprint == null)
			return string.Empty;
		return Localizer.Instance != null ? Localizer.Instance.Convert(m_blueprint.bpName) : m_blueprint.bpName;
	}

	#endregion

	#region Loading

	/// <summary>
	/// Builds the ship from its JSON: the blueprint's grid (battle cells when forBattle, build cells otherwise) and the
	/// modules. Set Side and Mods first. Graphics are loaded too unless skipGraphics is set (LoadGraphics then).
	/// </summary>
	public void LoadData(string json, bool forBattle, bool skipGraphics = false)
	{
		m_originalData = json;
		var data = JsonConvert.DeserializeObject<ShipData>(json) ?? new ShipData();
		m_isTrial = data.trial;

		var blueprint = CustomScriptableObject<BlueprintDatabase>.Instance.GetBlueprint(data.blueprint);
		LoadBlueprint(blueprint, forBattle, m_side == BattleManager.EnemySide, true);

		foreach (var entry in data.modules ?? new List<ModuleEntry>())
		{
			var prefab = CustomScriptableObject<ModuleDatabase>.Instance.GetModulePrefab(entry.id);
			if (prefab == null)
				continue;

			var size = prefab.GetSize();
			if (!CellsFree(entry.x, entry.y, size.x, size.y))
			{
				DebugWrapper.LogWarning("Module " + entry.id + " does not fit at " + entry.x + "," + entry.y);
				continue;
			}

			var module = Instantiate(prefab);
			module.name = entry.id;
			module.SetKey(entry.id);
			PlaceModule(entry.x, entry.y, module, false);
		}

		if (!skipGraphics)
			LoadGraphics(m_isEnemy);
	}

	/// <summary>
	/// The JSON the ship was loaded from.
	/// </summary>
	public string GetOriginalData()
	{
		return m_originalData;
	}

	/// <summary>
	/// The JSON of the ship as it stands now.
	/// </summary>
	public string GetData()
	{
		return JsonConvert.SerializeObject(CurrentData());
	}

	/// <summary>
	/// Makes the blueprint's empty grid, clearing any modules and undo steps the ship had. Graphics are loaded too
	/// unless skipGraphics is set.
	/// </summary>
	public void LoadBlueprint(Blueprint blueprint, bool forBattle, bool isEnemy, bool skipGraphics)
	{
		foreach (var module in m_modules)
			if (module != null)
				Destroy(module.gameObject);
		m_modules.Clear();
		m_origins.Clear();
		m_offline.Clear();
		if (m_cells != null)
			foreach (var cell in m_cells)
				if (cell != null)
					Destroy(cell.gameObject);
		m_cells = null;
		ClearUndos();

		m_blueprint = blueprint;
		m_forBattle = forBattle;
		m_isEnemy = isEnemy;
		if (blueprint == null)
			return;

		var width = blueprint.width;
		var height = blueprint.height;
		m_cells = new ShipCell[width, height];
		ShipCell prefab = forBattle ? (ShipCell)m_battleCellPrefab : m_buildCellPrefab;
		for (var y = 0; y < height; y++)
		{
			for (var x = 0; x < width; x++)
			{
				var cell = Instantiate(prefab, transform);
				cell.name = "Cell_" + x + "_" + y;
				cell.transform.localPosition = CellLocalPosition(x, y);
				cell.transform.localRotation = Quaternion.identity;
				cell.gameObject.SetActive(m_gridVisible);
				cell.Setup(this, new IntVector2(x, y), blueprint.GetCell(x, y));
				m_cells[x, y] = cell;
			}
		}

		GetComponent<BoxCollider2D>().size = new Vector2(width, height);
		RefreshCells();

		if (!skipGraphics)
			LoadGraphics(isEnemy);
	}

	/// <summary>
	/// Shows the hull: its sprite, tinted for an enemy, with its normal map unless it is drawn into a texture.
	/// </summary>
	public void LoadGraphics(bool isEnemy = false, bool isRender = false)
	{
		if (m_blueprint == null || m_hullRenderer == null)
			return;

		var path = ShipGraphicsPath + m_blueprint.name;
		ShipSpriteCache.Load(path, m_hullRenderer);
		if (!isRender)
			ShipSpriteCache.LoadNormal(path, m_hullRenderer);
		m_hullRenderer.color = isEnemy ? m_enemyHullColor : Color.white;
	}

	/// <summary>
	/// Lights the engines' jets at the given power (0 turns them off, 1 burns).
	/// </summary>
	public void EnableEngineJets(float power)
	{
		foreach (var engine in m_modules.OfType<ShipBuilding.Modules.Engine>())
			if (engine != null)
				engine.SetJet(power);
	}

	#endregion

	#region Grid

	public ShipCell GetCell(IntVector2 position)
	{
		return GetCell(position.x, position.y);
	}

	private ShipCell GetCell(int x, int y)
	{
		if (m_cells == null || x < 0 || y < 0 || x >= m_cells.GetLength(0) || y >= m_cells.GetLength(1))
			return null;
		return m_cells[x, y];
	}

	public Transform GetCellTransformAt(int x, int y)
	{
		var cell = GetCell(x, y);
		return cell != null ? cell.transform : null;
	}

	/// <summary>
	/// The hull cells that no module covers.
	/// </summary>
	public List<ShipCell> GetEmptyCells()
	{
		return AllCells().Where(c => c.GetModuleFlags() != ModuleFlags.None && c.IsEmpty()).ToList();
	}

	/// <summary>
	/// The empty cells where the tutorial's first build still wants the modules it allows, in the order it wants them.
	/// </summary>
	public List<ShipCell> GetPossiblePlacementsInFirstBuild()
	{
		var list = new List<ShipCell>();
		var flow = FlowData;
		if (flow == null || flow.canUseModules == null)
			return list;

		foreach (var id in flow.canUseModules)
		{
			IntVector2[] cells;
			if (!FirstBuildCells.TryGetValue(id, out cells))
				continue;
			foreach (var position in cells)
			{
				var cell = GetCell(position);
				if (cell != null && cell.IsEmpty() && !list.Contains(cell))
					list.Add(cell);
			}
		}

		return list;
	}

	private IEnumerable<ShipCell> AllCells()
	{
		if (m_cells == null)
			yield break;
		foreach (var cell in m_cells)
			if (cell != null)
				yield return cell;
	}

	private Vector3 CellLocalPosition(float x, float y)
	{
		return new Vector3(x - (m_blueprint.width - 1) / 2f, y - (m_blueprint.height - 1) / 2f, 0f);
	}

	/// <summary>
	/// The grid cell under a world point, clamped to the grid.
	/// </summary>
	public IntVector2 GetCellPos(Vector2 point)
	{
		var p = GridPoint(point);
		return new IntVector2(
			Mathf.Clamp(Mathf.RoundToInt(p.x), 0, Mathf.Max(0, (int)gridSize.x - 1)),
			Mathf.Clamp(Mathf.RoundToInt(p.y), 0, Mathf.Max(0, (int)gridSize.y - 1)));
	}

	/// <summary>
	/// The cell a shot hits: from the point where it meets the hull, the first cell along its direction that holds a
	/// module; the cell at the point when the shot passes through empty hull only.
	/// </summary>
	public IntVector2 GetCellPos(Vector3 direction, Vector2 hitPoint, float distance)
	{
		const float step = 0.25f;
		var dir = ((Vector2)direction).normalized;
		var steps = Mathf.CeilToInt(gridSize.magnitude / step) + 1;
		for (var i = 0; i <= steps; i++)
		{
			var p = GridPoint(hitPoint + dir * (step * i));
			var cell = GetCell(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y));
			if (cell != null && !cell.IsEmpty())
				return cell.GridPosition;
		}

		return GetCellPos(hitPoint);
	}

	/// <summary>
	/// A world point in grid coordinates, where the cell (x, y) is centred on (x, y).
	/// </summary>
	private Vector2 GridPoint(Vector2 world)
	{
		var local = transform.InverseTransformPoint(world);
		return new Vector2(local.x + (gridSize.x - 1) / 2f, local.y + (gridSize.y - 1) / 2f);
	}

	/// <summary>
	/// The modules whose cells the straight line between two grid positions crosses, each once, from the first end.
	/// </summary>
	public List<Module> GetModulesOnLine(Vector2 from, Vector2 to)
	{
		var list = new List<Module>();
		var length = (to - from).magnitude;
		var steps = Mathf.Max(1, Mathf.CeilToInt(length / 0.25f));
		for (var i = 0; i <= steps; i++)
		{
			var p = Vector2.Lerp(from, to, (float)i / steps);
			var cell = GetCell(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y));
			var module = cell != null ? cell.GetModule() : null;
			if (module != null && !list.Contains(module))
				list.Add(module);
		}

		return list;
	}

	/// <summary>
	/// Shows the grid, with the modules on it or, while modifications are looked at, without them.
	/// </summary>
	public void ShowGrid(bool showModules = true)
	{
		m_gridVisible = true;
		m_showModules = showModules;
		foreach (var cell in AllCells())
		{
			cell.gameObject.SetActive(true);
			cell.UpdateGraphics();
		}
		UpdateModuleRenderers();
	}

	/// <summary>
	/// Hides the grid; the modules stay shown on the hull.
	/// </summary>
	public void HideGrid(bool deselectFirst = false)
	{
		if (deselectFirst)
			CancelHighlight();
		m_gridVisible = false;
		m_showModules = true;
		foreach (var cell in AllCells())
			cell.gameObject.SetActive(false);
		UpdateModuleRenderers();
	}

	private void UpdateModuleRenderers()
	{
		foreach (var module in m_modules)
		{
			var sprite = module != null ? module.GetComponent<SpriteRenderer>() : null;
			if (sprite != null && !m_inBattle)
				sprite.enabled = m_showModules;
		}
	}

	/// <summary>
	/// Colours the build cells by whether the module could go there.
	/// </summary>
	public void HighlightCells(Module module)
	{
		foreach (var cell in AllCells().OfType<ShipBuildCell>())
			cell.SelectHighlight(module);
	}

	public void CancelHighlight()
	{
		foreach (var cell in AllCells().OfType<ShipBuildCell>())
			cell.CancelHighlight();
	}

	#endregion

	#region Building

	/// <summary>
	/// Whether the module can go with its origin at (x, y): Invalid when a cell is off the grid, not hull, or does not
	/// take the module's kind (and, in the tutorial's builds, off the cells the tutorial wants); BlockedByOthers when
	/// the cells fit but other modules cover some, which placing it would remove; Valid otherwise.
	/// </summary>
	public ModulePlacement CanPlace(int x, int y, int w, int h, Module module)
	{
		if (m_cells == null || module == null || !m_isBeingBuilt)
			return ModulePlacement.Invalid;

		var flow = FlowData;
		var firstBuild = flow != null && flow.isFirstShipBuild;
		if (flow != null && (flow.isFirstShipBuild || flow.isSecondShipBuild) && !IsTutorialPlacement(flow, ModuleId(module), x, y))
			return ModulePlacement.Invalid;

		var blocked = false;
		for (var i = x; i < x + w; i++)
		{
			for (var j = y; j < y + h; j++)
			{
				var cell = GetCell(i, j);
				if (cell == null || cell.GetModuleFlags() == ModuleFlags.None || !cell.CanPlaceType(module.moduleType))
					return ModulePlacement.Invalid;
				if (!cell.IsEmpty())
				{
					// The first build never replaces a module.
					if (firstBuild)
						return ModulePlacement.Invalid;
					blocked = true;
				}
			}
		}

		return blocked ? ModulePlacement.BlockedByOthers : ModulePlacement.Valid;
	}

	private static bool IsTutorialPlacement(FirstTimeFlow.FlowData flow, string id, int x, int y)
	{
		if (flow.isSecondShipBuild)
			return id == SecondBuildModule && x == SecondBuildCell.x && y == SecondBuildCell.y;

		IntVector2[] cells;
		return flow.canUseModules != null && flow.canUseModules.Contains(id)
		       && FirstBuildCells.TryGetValue(id, out cells) && cells.Any(c => c.x == x && c.y == y);
	}

	private bool CellsFree(int x, int y, int w, int h)
	{
		for (var i = x; i < x + w; i++)
			for (var j = y; j < y + h; j++)
			{
				var cell = GetCell(i, j);
				if (cell == null || !cell.IsEmpty())
					return false;
			}
		return true;
	}

	/// <summary>
	/// Puts the module on the ship with its origin at (x, y). A player's placement bounces the module and counts for
	/// the tutorial, which is told once the ship is as its build step wants it; before that, the first build shows its
	/// next dialog.
	/// </summary>
	public void PlaceModule(int x, int y, Module module, bool byPlayer)
	{
		var size = module.GetSize();
		module.ship = this;
		module.transform.SetParent(transform, false);
		module.transform.localPosition = CellLocalPosition(x + (size.x - 1) / 2f, y + (size.y - 1) / 2f) + new Vector3(0f, 0f, -0.5f);
		module.transform.localRotation = Quaternion.identity;
		// Modules left of the keel are mirrored, so the two sides look alike.
		if (module.transform.localPosition.x < -0.01f)
			module.Flip();
		else
			module.Unflip();

		for (var i = x; i < x + size.x; i++)
			for (var j = y; j < y + size.y; j++)
			{
				var cell = GetCell(i, j);
				if (cell != null)
					cell.SetModule(module, i == x && j == y);
			}

		m_modules.Add(module);
		m_origins[module] = new IntVector2(x, y);
		m_settledData = GetData();
		module.SetColor(Color.white);
		var sprite = module.GetComponent<SpriteRenderer>();
		if (sprite != null)
			sprite.enabled = m_showModules;
		module.OnModulePlaced();

		if (byPlayer)
		{
			module.Bounce();
			OnPlayerPlacedModule();
		}
	}

	private void OnPlayerPlacedModule()
	{
		var flow = FlowData;
		if (flow == null)
			return;

		flow.modulesPlaced++;
		bool complete;
		if (flow.isFirstShipBuild)
			complete = GetPossiblePlacementsInFirstBuild().Count == 0;
		else if (flow.isSecondShipBuild)
			complete = true;
		else
			complete = IsBattleReady();

		if (complete && flow.OnShipModifyComplete != null)
			flow.OnShipModifyComplete();
		else if (flow.isFirstShipBuild)
			BehaviourSingleton<FirstTimeFlow>.Instance.ShowDialog();
	}

	/// <summary>
	/// Takes the module off the ship, as when the player picks it up; the module is not destroyed.
	/// </summary>
	public void ClearModule(Module module)
	{
		if (!m_modules.Remove(module))
			return;

		m_origins.Remove(module);
		foreach (var cell in AllCells())
			if (cell.GetModule() == module)
				cell.Clear();
		module.transform.SetParent(null, true);
	}

	/// <summary>
	/// Removes and destroys the modules that cover any cell of the area.
	/// </summary>
	public void ClearModules(int x, int y, int w, int h)
	{
		var modules = new List<Module>();
		for (var i = x; i < x + w; i++)
			for (var j = y; j < y + h; j++)
			{
				var cell = GetCell(i, j);
				var module = cell != null ? cell.GetModule() : null;
				if (module != null && !modules.Contains(module))
					modules.Add(module);
			}

		foreach (var module in modules)
		{
			ClearModule(module);
			Destroy(module.gameObject);
		}
	}

	/// <summary>
	/// Keeps the present layout as an undo step (with a module being moved at the place it was picked up from).
	/// </summary>
	public void AddCurrentToUndo()
	{
		m_undos.Add(m_settledData ?? GetData());
		if (m_undos.Count > m_maxUndos)
			m_undos.RemoveAt(0);
		EventManager.Send(new UndoListForShipChangedEvent());
	}

	public bool HasUndos()
	{
		return m_undos.Count > 0;
	}

	/// <summary>
	/// Brings back the layout of the last undo step.
	/// </summary>
	public void Undo()
	{
		if (m_undos.Count == 0)
			return;

		var data = JsonConvert.DeserializeObject<ShipData>(m_undos[m_undos.Count - 1]);
		m_undos.RemoveAt(m_undos.Count - 1);
		m_settledData = null;

		foreach (var module in m_modules.ToList())
		{
			ClearModule(module);
			Destroy(module.gameObject);
		}

		foreach (var entry in data.modules)
		{
			var prefab = CustomScriptableObject<ModuleDatabase>.Instance.GetModulePrefab(entry.id);
			if (prefab == null)
				continue;
			var module = Instantiate(prefab);
			module.name = entry.id;
			module.SetKey(entry.id);
			PlaceModule(entry.x, entry.y, module, false);
		}

		EventManager.Send(new UndoListForShipChangedEvent());
	}

	public void ClearUndos()
	{
		m_settledData = GetData();
		if (m_undos.Count == 0)
			return;
		m_undos.Clear();
		EventManager.Send(new UndoListForShipChangedEvent());
	}

	/// <summary>
	/// Ready to fight: a gun, an engine, and reactors that power every module.
	/// </summary>
	public bool IsBattleReady()
	{
		return m_modules.Any(m => m is Gun) && m_modules.Any(m => m is ShipBuilding.Modules.Engine)
		       && m_modules.Sum(m => m.powerGeneration) >= m_modules.Sum(m => m.powerUsage);
	}

	/// <summary>
	/// How many modules there are of each category; every single category is present, with 0 when the ship has none.
	/// </summary>
	public Dictionary<ModuleCategories, int> GetModuleDistributionData()
	{
		var result = new Dictionary<ModuleCategories, int>();
		foreach (ModuleCategories category in Enum.GetValues(typeof(ModuleCategories)))
		{
			var bits = (int)category;
			if (bits == 0 || (bits & (bits - 1)) != 0)
				continue;
			result[category] = m_modules.Count(m => m != null && (m.category & category) != 0);
		}

		return result;
	}

	private ShipData CurrentData()
	{
		var data = new ShipData { blueprint = blueprintId, trial = m_isTrial };
		foreach (var module in m_modules)
		{
			var origin = m_origins[module];
			data.modules.Add(new ModuleEntry { id = ModuleId(module), x = origin.x, y = origin.y });
		}
		return data;
	}

	private static string ModuleId(Module module)
	{
		return string.IsNullOrEmpty(module.moduleKey) ? module.name : module.moduleKey;
	}

	private static FirstTimeFlow.FlowData FlowData
	{
		get { return BehaviourSingleton<FirstTimeFlow>.Instance != null ? BehaviourSingleton<FirstTimeFlow>.Instance.data : null; }
	}

	#endregion

	#region Modifications

	public int ModCount()
	{
		return m_blueprint != null ? m_blueprint.mods.Count : 0;
	}

	public int GetModHardCost(int index)
	{
		return m_blueprint.mods[index].hc;
	}

	public string GetModName(int index)
	{
		return m_blueprint.mods[index].n;
	}

	/// <summary>
	/// Marks the cells that the modifications in the mask add.
	/// </summary>
	public void HighLightMod(int mask)
	{
		m_highlightedMods = mask;
		RefreshCells();
	}

	/// <summary>
	/// Shows the cells of every modification, those the ship lacks dimmed, until EndModPreview.
	/// </summary>
	public void PreviewMods()
	{
		m_previewMods = true;
		RefreshCells();
	}

	public void EndModPreview()
	{
		m_previewMods = false;
		m_highlightedMods = 0;
		RefreshCells();
	}

	/// <summary>
	/// Adds the modifications in the mask to the ship (after they were bought) and shows their cells.
	/// </summary>
	public void ShowMod(int mask)
	{
		m_mods |= mask;
		RefreshCells();
	}

	/// <summary>
	/// Gives each cell the kinds of module its hull and the owned modifications allow, and marks the modification cells.
	/// </summary>
	private void RefreshCells()
	{
		if (m_cells == null || m_blueprint == null)
			return;

		foreach (var cell in AllCells())
		{
			var x = cell.GridPosition.x;
			var y = cell.GridPosition.y;
			var flags = m_blueprint.GetCell(x, y);
			var highlight = false;
			var dim = false;
			for (var i = 0; i < m_blueprint.mods.Count; i++)
			{
				var mod = m_blueprint.mods[i];
				var index = y * m_blueprint.width + x;
				var modFlags = mod.g != null && index < mod.g.Count ? mod.g[index] : ModuleTypes.None;
				if (modFlags == ModuleTypes.None)
					continue;

				var owned = (m_mods & (1 << i)) != 0;
				if (owned || m_previewMods)
					flags |= modFlags;
				if ((m_highlightedMods & (1 << i)) != 0)
					highlight = true;
				else if (!owned && m_previewMods)
					dim = true;
			}

			cell.SetTypeFlags(flags);
			cell.showHighlight = highlight;
			cell.showDim = dim && !highlight;
			if (cell.gameObject.activeInHierarchy)
				cell.UpdateGraphics();
		}
	}

	#endregion

	#region Battle

	public void SetEnemies(List<Ship> enemies)
	{
		m_enemies = enemies;
	}

	/// <summary>
	/// Starts fighting for the side: the modules take the side and the enemies, power is shared out, and the ship
	/// warps in. The player's main ship drives the battle's health and power meters.
	/// </summary>
	public void StartBattle(int side)
	{
		Side = side;
		m_inBattle = true;
		m_isGameOver = false;
		m_stopped = false;
		m_gunsLostReported = false;
		m_destroyedReported = false;
		m_exploding = false;
		m_velocity = Vector2.zero;
		m_angularVelocity = 0f;
		m_warpTimer = m_warpInTime;
		m_hadGuns = HasGuns();

		foreach (var module in m_modules)
		{
			module.SetSide(side);
			module.StartBattle(m_enemies);
		}

		if (IsMainPlayer && NonPersistentSingleton<BattleHealthMeter>.Instance != null)
		{
			NonPersistentSingleton<BattleHealthMeter>.Instance.ship = this;
			NonPersistentSingleton<BattleHealthMeter>.Instance.Init();
		}

		UpdatePower();
	}

	/// <summary>
	/// Damage per second of all the guns.
	/// </summary>
	public float GetDPS()
	{
		var dps = 0f;
		foreach (var gun in m_modules.OfType<Gun>())
		{
			var shots = gun is Missile ? Mathf.Max(1, ((Missile)gun).missileCount) : 1;
			dps += gun.damage * shots / Mathf.Max(gun.attackSpeed, 0.01f);
		}
		return dps;
	}

	/// <summary>
	/// The engines' push for the ship's mass: how quickly it gathers speed.
	/// </summary>
	public float GetSpeed()
	{
		return EnginePower(false) / GetMass();
	}

	public long GetMass()
	{
		return (long)Mathf.Max(1f, m_hullMass + m_modules.Sum(m => m.mass));
	}

	public long GetHP()
	{
		return (long)m_modules.Sum(m => m.maxHealth);
	}

	public bool HasGuns()
	{
		return m_modules.Any(m => m is Gun);
	}

	/// <summary>
	/// A module going offline stops drawing and giving power until it comes back.
	/// </summary>
	public void SetModulePowered(Module module, bool offline)
	{
		if (offline)
			m_offline.Add(module);
		else
			m_offline.Remove(module);
		UpdatePower();
	}

	/// <summary>
	/// Shares the power of the online reactors among the modules in the order they were placed; a module that no
	/// longer gets its share is switched off, and its cells show it.
	/// </summary>
	private void UpdatePower()
	{
		var generation = 0f;
		foreach (var module in m_modules)
			if (!m_offline.Contains(module))
				generation += module.powerGeneration;

		var left = generation;
		var usage = 0f;
		foreach (var module in m_modules)
		{
			var powered = false;
			if (!m_offline.Contains(module))
			{
				usage += module.powerUsage;
				if (module.powerUsage <= left + 0.0001f)
				{
					left -= module.powerUsage;
					powered = true;
				}
			}

			module.isEnabled = powered;
			foreach (var cell in AllCells().OfType<ShipBattleCell>())
				if (cell.GetModule() == module)
					cell.isOffline = !powered;
		}

		if (IsMainPlayer && m_inBattle && NonPersistentSingleton<PowerMeter>.Instance != null)
			NonPersistentSingleton<PowerMeter>.Instance.UpdateMeter(generation, usage, usage / generation);
	}

	/// <summary>
	/// A hit that pushes the ship: the force changes its motion and spins it about the point hit, the push moves it at
	/// once; both in proportion to its mass.
	/// </summary>
	public void Impact(Vector3 force, Vector3 push, Vector3 at)
	{
		if (!m_inBattle)
			return;

		float mass = GetMass();
		m_velocity += (Vector2)force / mass;
		transform.position += push / mass;
		var arm = at - transform.position;
		m_angularVelocity += (arm.x * force.y - arm.y * force.x) / mass;
	}

	/// <summary>
	/// A hit on the module in the cell; a cell with no module takes nothing.
	/// </summary>
	public void DealDamageAt(float damage, IntVector2 position, bool armorFromDps, float dps = 0f, bool isLaser = false)
	{
		var cell = GetCell(position);
		var module = cell != null ? cell.GetModule() : null;
		if (module == null)
			return;

		FlashCell(cell);
		module.TakeDamage(damage, armorFromDps, dps, isLaser);
	}

	public void DealDamageToModule(Module module, float damage)
	{
		if (module == null)
			return;

		FlashCell(module.cell);
		module.TakeDamage(damage);
	}

	/// <summary>
	/// An explosion: every module with a cell within the radius (in cells) of the position takes the damage once.
	/// </summary>
	public void DealAoeDamageAt(float damage, IntVector2 position, int radius)
	{
		var targets = new List<Module>();
		foreach (var cell in AllCells())
		{
			var module = cell.GetModule();
			if (module == null || targets.Contains(module))
				continue;
			var dx = cell.GridPosition.x - position.x;
			var dy = cell.GridPosition.y - position.y;
			if (dx * dx + dy * dy <= radius * radius)
				targets.Add(module);
		}

		foreach (var module in targets)
		{
			// An earlier explosion of the chain may have destroyed it already.
			if (module == null || module.health <= 0f)
				continue;
			FlashCell(module.cell);
			module.TakeDamage(damage, false, 0f, false, true);
		}
	}

	private static void FlashCell(ShipCell cell)
	{
		var battleCell = cell as ShipBattleCell;
		if (battleCell != null)
			battleCell.FlashDamage();
	}

	/// <summary>
	/// A module was destroyed: it leaves the grid (its cells show the loss) and the power is shared out again. The
	/// battle is told when the ship has lost its last gun, and when it has lost its last module.
	/// </summary>
	public void ModuleDestroyed(Module module, bool explode)
	{
		if (!m_modules.Remove(module))
			return;

		m_origins.Remove(module);
		m_offline.Remove(module);
		foreach (var cell in AllCells())
			if (cell.GetModule() == module)
				cell.Clear();
		UpdatePower();

		var battle = BehaviourSingleton<BattleManager>.Instance;
		if (battle == null)
			return;

		if (m_hadGuns && !m_gunsLostReported && !HasGuns())
		{
			m_gunsLostReported = true;
			battle.GunsDestroyed(this);
		}

		if (m_modules.Count == 0 && !m_destroyedReported)
		{
			m_destroyedReported = true;
			m_inBattle = false;
			EnableEngineJets(0f);
			battle.ShipDestroyed(this);
		}
	}

	/// <summary>
	/// Starts blowing up the ship, module by module in a random order (one every explodeInterval seconds), without
	/// their explosions' damage: the end of a ship whose side has lost. The first blast comes on a later frame, so
	/// the battle hears of the destroyed ship after it has finished deciding.
	/// </summary>
	public void ImminentExplode()
	{
		if (m_exploding || !isActiveAndEnabled)
			return;

		m_exploding = true;
		StartCoroutine(ExplodeModules());
	}

	private IEnumerator ExplodeModules()
	{
		while (m_modules.Count > 0)
		{
			yield return new WaitForSeconds(m_explodeInterval);
			var alive = m_modules.Where(m => m != null).ToList();
			if (alive.Count == 0)
				break;
			alive[UnityEngine.Random.Range(0, alive.Count)].ImminentDestroy();
		}
	}

	/// <summary>
	/// Halts the ship and its modules, as a paused battle does.
	/// </summary>
	public void StopShip()
	{
		m_stopped = true;
		EnableEngineJets(0f);
	}

	public void RestartShip()
	{
		m_stopped = false;
	}

	private void Update()
	{
		if (!m_inBattle || m_isGameOver || m_stopped)
			return;

		var dt = Time.deltaTime;
		if (m_warpTimer > 0f)
		{
			m_warpTimer -= dt;
			return;
		}

		var target = NearestEnemy();
		float mass = GetMass();
		var push = false;
		if (target != null)
		{
			Vector2 toTarget = target.transform.position - transform.position;
			var angle = Vector2.SignedAngle(transform.up, toTarget);
			var turn = TurnRate() * dt;
			transform.Rotate(0f, 0f, Mathf.Clamp(angle, -turn, turn));
			push = toTarget.magnitude > ShortestGunRange() * m_engageRangeShare;
		}

		var power = EnginePower(true);
		if (push && power > 0f)
			m_velocity += (Vector2)transform.up * (power / mass) * dt;
		m_velocity *= Mathf.Max(0f, 1f - m_drag * dt);
		if (m_blueprint != null && m_blueprint.maxSpeed > 0f && m_velocity.magnitude > m_blueprint.maxSpeed)
			m_velocity = m_velocity.normalized * m_blueprint.maxSpeed;
		transform.position += (Vector3)(m_velocity * dt);

		transform.Rotate(0f, 0f, m_angularVelocity * dt);
		m_angularVelocity *= Mathf.Max(0f, 1f - m_angularDrag * dt);

		EnableEngineJets(push && power > 0f ? 1f : 0.5f);
	}

	private Ship NearestEnemy()
	{
		Ship nearest = null;
		var best = float.MaxValue;
		if (m_enemies == null)
			return null;
		foreach (var enemy in m_enemies)
		{
			if (enemy == null)
				continue;
			var d = (enemy.transform.position - transform.position).sqrMagnitude;
			if (d < best)
			{
				best = d;
				nearest = enemy;
			}
		}
		return nearest;
	}

	private float EnginePower(bool poweredOnly)
	{
		return m_modules.OfType<ShipBuilding.Modules.Engine>().Where(e => !poweredOnly || e.isEnabled).Sum(e => e.enginePower);
	}

	/// <summary>
	/// Degrees a second: the hull's own turn speed and its powered engines'.
	/// </summary>
	private float TurnRate()
	{
		var rate = m_blueprint != null ? m_blueprint.turnSpeed : 0f;
		return rate + m_modules.OfType<ShipBuilding.Modules.Engine>().Where(e => e.isEnabled).Sum(e => e.turnSpeed);
	}

	private float ShortestGunRange()
	{
		var guns = m_modules.OfType<Gun>().ToList();
		return guns.Count > 0 ? guns.Min(g => g.range) : 0f;
	}

	#endregion
}
