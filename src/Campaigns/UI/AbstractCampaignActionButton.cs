/*
 * Base for buttons that sit on a campaign map hex. Subclasses refresh themselves from campaign
 * action data and animate state changes, and the nested comparer sorts buttons by their hex
 * coordinates.
 */
using System.Collections.Generic;
using Campaign.Data;
using UnityEngine;

namespace Campaigns.UI
{
	public abstract class AbstractCampaignActionButton : MonoBehaviour
	{
		private Campaign.SimpleHex _hex;

		protected Campaign.Campaign Campaign { get; set; }
		/// <summary>
		/// Caches the SimpleHex component on first use. Unity's object truth test treats a
		/// destroyed component as missing, so the component is looked up again in that case.
		/// </summary>
		protected Campaign.SimpleHex Hex => _hex ? _hex : (_hex = this.GetComponent<Campaign.SimpleHex>());
		private HexCoord Coords => Hex.Coords;

		protected abstract void OnStateChanged(float time = 0.4f);
		public abstract void FetchData(IEnumerable<CampaignActionData> actions);

		public class CampaignActionButtonComparer : IComparer<AbstractCampaignActionButton>
		{
			public int Compare(AbstractCampaignActionButton x, AbstractCampaignActionButton y)
			{
				var firstCoord = x.Coords;
				var secondCoord = y.Coords;

				// Orders by R descending, then by Q ascending: (R=2,Q=0) sorts before (R=1,Q=5),
				// and (R=1,Q=3) sorts before (R=1,Q=4).
				return firstCoord.R != secondCoord.R ? firstCoord.R.CompareTo(secondCoord.R) * -1 : firstCoord.Q.CompareTo(secondCoord.Q);
			}
		}
	}
}
