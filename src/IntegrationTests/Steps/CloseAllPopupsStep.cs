/*
 * Closes every Popup found in the scene within one frame. A popup whose object name equals the
 * exclusion name is skipped.
 */
using System.Collections;
using System.Linq;
using UI.Popup;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IntegrationTests.Steps
{
	public class CloseAllPopupsStep : TestStep
	{
		private readonly string _exclusionName;

		public CloseAllPopupsStep(string exclusionName = null)
		{
			_exclusionName = exclusionName;
		}

		protected override IEnumerator InternalExecute()
		{
			var popups = Object.FindObjectsOfType<Popup>().AsEnumerable();
			// A null or empty exclusion name spares no popup.
			if (!string.IsNullOrEmpty(_exclusionName))
			{
				popups = popups.Where(p => p.name != _exclusionName);
			}

			foreach (var popup in popups)
			{
				popup.Close();
			}
			yield break;
		}
	}
}
