/*
 * Tallies battle damage and destroyed modules from module events, splitting them by whether the
 * hit module's ship is on the friendly side. It later shows the totals in a result panel placed in
 * front of the main camera.
 */
using UnityEngine;

public class BattleDataUI : NonPersistentSingleton<BattleDataUI> {

	int m_enemyModulesDestroyed = 0;
	int m_modulesLost = 0;

	float m_dmgDone = 0;
	float m_dmgReceived = 0;

	[SerializeField]
	TextMesh m_dmgRText;
	[SerializeField]
	TextMesh m_dmgDText;
	[SerializeField]
	TextMesh m_modulesDText;
	[SerializeField]
	TextMesh m_modulesLText;
	[SerializeField]
	TextMesh m_resultText;
	[SerializeField]
	TextMesh m_tapText;

	void Start () {
		EventManager.Attach<UI.ModuleDestroyedEvent>(OnModuleDestroyed);
		EventManager.Attach<UI.ModuleDamagedEvent>(OnModuleDamaged);
	}

	void OnModuleDestroyed(UI.ModuleDestroyedEvent e){
		// Any side other than BattleManager.FriendSide counts as the enemy.
		if(e.module.ship.Side == BattleManager.FriendSide)
			m_modulesLost++;
		else
			m_enemyModulesDestroyed++;
	}
	
	void OnModuleDamaged(UI.ModuleDamagedEvent e){
		if(e.module.ship.Side == BattleManager.FriendSide)
			m_dmgReceived += e.damage;
		else
			m_dmgDone += e.damage;
	}

	public void DisplayStats(bool win){
		var position = Camera.main.transform.position;
		position.z += 4;
		transform.position = position;
		SpriteRenderer rend = gameObject.GetComponent<SpriteRenderer>();
		rend.color = new Color(1,1,1,1);
		m_resultText.text = win? "Victory" : "Defeat";
		m_resultText.text += "\r\nvs.\r\n" + BehaviourSingleton<BattleManager>.Instance.EnemyName;
		var tapColor = m_tapText.color;
		tapColor.a = 1;
		m_tapText.color = tapColor;
		// F1 keeps one decimal, so 12.345 damage shows as 12.3.
		m_dmgDText.text = "Damage done: " + m_dmgDone.ToString("F1");
		m_modulesDText.text = "Modules destroyed: " + m_enemyModulesDestroyed;
		m_dmgRText.text = "Damage taken: " + m_dmgReceived.ToString("F1");
		m_modulesLText.text = "Modules Lost: " + m_modulesLost;
		// Scales with the camera's orthographic size so the panel keeps its on-screen size; a size
		// of 5 gives a scale of 2.
		var scale = Camera.main.orthographicSize*.4f;
		gameObject.transform.localScale = new Vector3(scale,scale,scale);
	}
}
