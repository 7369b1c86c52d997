using System;

namespace Data.StarterPack
{
	/// <summary>
	/// Chest of a purchase or a free offer; the same fields as the special offers' chest.
	/// </summary>
	[Serializable]
	public class ChestSettings : SpecialOffer.ChestSettings
	{
	}
}
