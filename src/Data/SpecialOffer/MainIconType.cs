namespace Data.SpecialOffer
{
	/// <summary>
	/// What an offer's main reward picture shows: an icon from Resources/SpecialOffers, a ship (by blueprint id) or a
	/// module (by module id).
	/// </summary>
	public enum MainIconType
	{
		SimpleIcon,
		ShipId,
		ModuleId
	}
}
