namespace Data.StarterPack
{
	/// <summary>
	/// A starter pack's state as the older starter pack screens read it: the special offer's state under its old name.
	/// </summary>
	public class StarterPackData : SpecialOffer.StarterPackData
	{
		public StarterPackData(SpecialOffer.StarterPackData data)
			: base(data.BundleId, data.ExpiredTime, data.State, data.ChestRestorationExpiredTime, data.ChestOpened,
				data.ChestExpiredTime, data.TimeOfStart)
		{
			FakePackSizeLeft = data.FakePackSizeLeft;
		}
	}
}
