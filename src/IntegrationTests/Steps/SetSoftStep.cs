/*
 * Sets soft currency exactly by sending target minus balance as a Soft cheat and then waiting for
 * CheatCompleteEvent. For example, holding 500 with a target of 200 sends -300, and a zero
 * difference returns at once.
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
	public class SetSoftStep : TestStep
	{
		[Inject] private ServerManager _serverManager;
		[Inject] private PlayerData _playerData;

		private readonly int _amount;

		public SetSoftStep(int amount)
		{
			_amount = amount;
		}

		protected override IEnumerator InternalExecute()
		{
			var diff = _amount - _playerData.SoftCurrency;
			if (diff == 0)
			{
				yield break;
			}

			_serverManager.Cheat(CheatType.Soft, diff);
			yield return AddSubStep(new WaitForEvent<CheatCompleteEvent>());
		}
	}
}
