using UnityEngine;

namespace UI
{
	/// <summary>
	/// The shipyard's panels: the slot carousel (Yard), the shop (Buy), the module grid (Build) and the modifications
	/// (Mods). None is the moment between two panels.
	/// </summary>
	public enum ShipyardTabType
	{
		None,
		Yard,
		Buy,
		Build,
		Mods
	}

	/// <summary>
	/// One shipyard panel; ShipyardTabControl shows the current one and hides the others.
	/// </summary>
	public class ShipyardTab : MonoBehaviour
	{
		[SerializeField]
		private ShipyardTabType _type;

		public ShipyardTabType Type
		{
			get { return _type; }
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}
	}
}
