using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
	/// <summary>
	/// Every ship type of the game, by id. The config's "ships" list makes or updates them (ApplyConfig).
	/// </summary>
	[CreateAssetMenu(fileName = "BlueprintDatabase", menuName = "Scriptable Objects/BlueprintDatabase")]
	public class BlueprintDatabase : CustomScriptableObject<BlueprintDatabase>
	{
		[SerializeField]
		private List<Blueprint> m_values = new List<Blueprint>();

		private Dictionary<string, Blueprint> _blueprints = new Dictionary<string, Blueprint>();

		public override void Initialize()
		{
			base.Initialize();
			_blueprints = m_values.ToDictionary(x => x.name, y => y);
		}

		public List<Blueprint> values
		{
			get { return m_values; }
		}

		/// <summary>
		/// The ship types on sale, in config order.
		/// </summary>
		public IEnumerable<Blueprint> VisibleForPurchaseBlueprints
		{
			get { return m_values.Where(b => b.IsForSale); }
		}

		/// <summary>
		/// Null, with a warning, for an unknown id.
		/// </summary>
		public Blueprint GetBlueprint(string id)
		{
			Blueprint blueprint;
			if (id != null && _blueprints.TryGetValue(id, out blueprint))
				return blueprint;

			DebugWrapper.LogWarning("No such blueprint in database! ID: " + id);
			return null;
		}

		/// <summary>
		/// The type of a slot's main ship; null for a missing or empty slot.
		/// </summary>
		public Blueprint GetMainBlueprint(SlotData slotData)
		{
			if (slotData == null || string.IsNullOrEmpty(slotData.main))
				return null;

			var main = JsonConvert.DeserializeObject<Dictionary<string, object>>(slotData.main,
				new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
			object id;
			return main != null && main.TryGetValue("blueprint", out id) ? GetBlueprint(id as string) : null;
		}

		/// <summary>
		/// Makes or updates a blueprint for each entry of the config's "ships" list.
		/// </summary>
		public void ApplyConfig(List<ShipGridData> ships)
		{
			foreach (var data in ships)
			{
				var blueprint = m_values.FirstOrDefault(b => b.name == data.name);
				if (blueprint == null)
				{
					blueprint = CreateInstance<Blueprint>();
					blueprint.name = data.name;
					m_values.Add(blueprint);
				}

				blueprint.bpName = data.sname;
				blueprint.icon = Resources.Load<Sprite>("ShipIcons/" + data.name);
				blueprint.category = (Blueprint.ShipCategory)data.t;
				blueprint.requiredLevel = data.lr;
				blueprint.supportShipCount = data.ssc;
				blueprint.width = data.w;
				blueprint.height = data.h;
				blueprint.cells = data.g != null ? data.g.ToList() : new List<ModuleTypes>();
				blueprint.mods = data.mData ?? new List<ModData>();
				blueprint.cost = data.cst;
				blueprint.hardCost = data.hc;
				blueprint.repairTime = data.rt;
				blueprint.repairCost = data.rc;
				blueprint.durability = data.d;
				blueprint.hardRewardForTrade = data.hrc;
				blueprint.maxSpeed = data.ms;
				blueprint.turnSpeed = data.ts;
			}

			Initialize();
		}
	}
}
