/*
 * Moves the player to a target level by sending the difference through the ServerManager singleton
 * and waiting for CheatCompleteEvent. For example, level 9 to 15 sends +6, and no request is made
 * when the player is already at the target.
 */
using System.Collections;
using Cheats;
using Data;
using Server;
using Server.Request;
using UnityEngine;
using Zenject;

namespace IntegrationTests.Steps
{
	public class SetLevelStep : TestStep
	{
		[Inject]
		private PlayerData _playerData;

		private readonly int _level;

		public SetLevelStep(int level)
		{
			_level = level;
		}

		protected override IEnumerator InternalExecute()
		{
			var diff = _level - _playerData.PlayerLevel;
			if (diff == 0)
			{
				yield break;
			}

			BehaviourSingleton<ServerManager>.Instance.Cheat(CheatType.Level, diff);
			yield return AddSubStep(new WaitForEvent<CheatCompleteEvent>());
		}
	}
}
