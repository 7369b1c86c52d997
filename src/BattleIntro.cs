/*
 * Runs as a coroutine that sets up the pre-battle intro. It reads each side's blueprint id from
 * its JSON data, looks the blueprint up, loads its ship sprite and normal map, and shows both
 * names. After four seconds it removes the intro world and itself. It must be started with
 * StartCoroutine, since calling Init alone only creates the iterator.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections;
using Data;
using UnityEngine.UI;


public class BattleIntro : NonPersistentSingleton<BattleIntro>
{
	[SerializeField]
	Animator m_worldAnimator;
	[SerializeField]
	SpriteRenderer m_enemySprite;
	[SerializeField]
	SpriteRenderer m_playerSprite;
	[SerializeField]
	Text m_enemyNameText;
	[SerializeField]
	Text m_playerNameText;

	const string ShipGraphicsPath = "ShipGraphics/";

	public IEnumerator Init(string enemyData, string playerData, string enemyName, string playerName)
	{
		// TypeNameHandling.None keeps Json.NET from creating types named inside the JSON.
		var pData = JsonConvert.DeserializeObject<Dictionary<string, object>>(playerData, new JsonSerializerSettings{
			TypeNameHandling = TypeNameHandling.None
		});
		var eData = JsonConvert.DeserializeObject<Dictionary<string, object>>(enemyData, new JsonSerializerSettings{
			TypeNameHandling = TypeNameHandling.None
		});

		// The data must hold a "blueprint" key with a string value, otherwise the lookup or the
		// cast throws.
		Blueprint playerBlueprint = CustomScriptableObject<BlueprintDatabase>.Instance.GetBlueprint((string)pData["blueprint"]);
		Blueprint enemyBlueprint = CustomScriptableObject<BlueprintDatabase>.Instance.GetBlueprint((string)eData["blueprint"]);



		Sprite eSprite = ShipSpriteCache.Load(ShipGraphicsPath+enemyBlueprint.name, m_enemySprite);
		Texture2D eNormal = ShipSpriteCache.LoadNormal(ShipGraphicsPath+enemyBlueprint.name,m_enemySprite);
		Sprite pSprite = ShipSpriteCache.Load(ShipGraphicsPath+playerBlueprint.name, m_playerSprite);
		Texture2D pNormal = ShipSpriteCache.LoadNormal(ShipGraphicsPath+playerBlueprint.name,m_playerSprite);
		
		m_playerSprite.sprite = pSprite;
		m_playerSprite.material.SetTexture("_BumpMap", pNormal);
		m_enemySprite.sprite = eSprite;
		m_enemySprite.material.SetTexture("_BumpMap", eNormal);

		m_enemyNameText.text = enemyName;
		m_playerNameText.text = playerName;
		yield return new WaitForSeconds(4);
		Destroy(m_worldAnimator.gameObject);
		Destroy(this.gameObject);
	}
}
