/*
 * Sets hard currency to an exact amount by sending a cheat for the difference and then waiting for
 * CheatCompleteEvent. For example, holding 40 with a target of 100 sends +60, and an equal balance
 * skips the request.
 */
using System.Collections;
using Cheats;
using Data;
using JetBrains.Annotations;
using Server.Request;
using UnityEngine;
using Zenject;

namespace IntegrationTests.Steps
{
	public class SetHardStep : TestStep
	{
		[Inject] private ServerManager _serverManager;
		[Inject] private PlayerData _playerData;

		private readonly int _amount;

		public SetHardStep(int amount)
		{
			_amount = amount;
		}

		protected override IEnumerator InternalExecute()
		{
			var diff = _amount - _playerData.HardCurrency;
			if (diff == 0)
			{
				yield break;
			}

			_serverManager.Cheat(CheatType.Hard, diff);
			yield return AddSubStep(new WaitForEvent<CheatCompleteEvent>());
		}
	}
}
