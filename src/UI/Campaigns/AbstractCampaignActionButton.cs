/*
 * Base for campaign map buttons that sit on a hex, with a comparer that orders buttons by their
 * hex coordinates; subclasses take action data and react to state changes.
 */
using System.Collections.Generic;
using Campaign;
using Campaign.Data;
using UnityEngine;

namespace UI.Campaigns
{
	public abstract class AbstractCampaignActionButton : MonoBehaviour
	{
		private SimpleHex _hex;

		protected Campaign.Campaign Campaign { get; set; }

		/// <summary>
		/// Looks up the SimpleHex on the same object on first use and caches it.
		/// </summary>
		protected SimpleHex Hex
		{
			get
			{
				if (_hex == null)
				{
					_hex = GetComponent<SimpleHex>();
				}

				return _hex;
			}
		}

		private HexCoord Coords
		{
			get { return Hex.Coords; }
		}

		public class CampaignActionButtonComparer : IComparer<AbstractCampaignActionButton>
		{
			public int Compare(AbstractCampaignActionButton x, AbstractCampaignActionButton y)
			{
				var xCoords = x.Coords;
				var yCoords = y.Coords;

				if (xCoords.R == yCoords.R)
				{
					return xCoords.Q.CompareTo(yCoords.Q);
				}

				// Higher R sorts first, and equal R falls back to ascending Q; for example R=2
				// comes before R=1.
				return xCoords.R.CompareTo(yCoords.R) * -1;
			}
		}

		protected abstract void OnStateChanged(float time = 0.4f);

		public abstract void FetchData(IEnumerable<CampaignActionData> actions);
	}
}
