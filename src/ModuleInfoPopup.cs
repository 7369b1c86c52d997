/*
 * Shows the details of one ship module in either a simple view (category icon, localized name and
 * description, five-dot stat bars and colored rating labels) or an expert view (one localized text
 * block of numeric stats). Assigning the module property or calling SetInfo stores the module,
 * switches both containers off and then fills the view that the ExpertModuleView setting selects.
 * While the popup exists, each localization event rebuilds the stored module's texts in the new
 * language. The expert text is joined from base, category and addition helpers, each formatted
 * with the serialized format strings and localization ids. The tech-unlock area and its yes button
 * stay hidden until ShowPriceMenu and ShowButtons are called.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

public class ModuleInfoPopup : UI.Popup.Popup
{
	[SerializeField]
	private GameObject			m_expertContainer = null;

	[SerializeField]
	private GameObject			m_simpleContainer = null;

	[SerializeField]
	private GameObject			m_defenseContainer = null;

	[SerializeField]
	private GameObject			m_weaponContainer = null;

	[SerializeField]
	private GameObject			m_durabilityContainer = null;

	[SerializeField]
	private GameObject			m_damageContainer = null;

	[SerializeField]
	private GameObject			m_powerUseContainer = null;

	[SerializeField]
	private GameObject			m_powerGenContainer = null;

	[SerializeField]
	private Text				m_simpleModuleName = null;

	[SerializeField]
	private Text				m_simpleModuleDescription = null;

	[SerializeField]
	private Text				m_expertModuleName = null;

	[SerializeField]
	private Text				m_expertData = null;

	[SerializeField]
	private Text				m_defenseBallistic = null;

	[SerializeField]
	private Text				m_defenseMissile = null;

	[SerializeField]
	private Text				m_defenseEnergy = null;

	[SerializeField]
	private Text				m_weaponArmor = null;

	[SerializeField]
	private Text				m_weaponShield = null;

	/// <summary>
	/// SetSimpleInfo indexes this list and the other three dot lists from 0 to 4, so each must hold
	/// at least five images.
	/// </summary>
	[SerializeField]
	private List<Image>			m_durabilityDots = null;

	[SerializeField]
	private List<Image>			m_damageDots = null;

	[SerializeField]
	private List<Image>			m_powerDots = null;

	[SerializeField]
	private List<Image>			m_powerGenDots = null;

	/// <summary>
	/// GetColor returns this color for ModuleStats.Perfect, while m_strongColor below is used for
	/// Excellent, so these field names do not match the stat names one to one.
	/// </summary>
	[SerializeField]
	private Color				m_bypassColor;

	[SerializeField]
	private Color				m_strongColor;

	[SerializeField]
	private Color				m_goodColor;

	[SerializeField]
	private Color				m_averageColor;

	[SerializeField]
	private Color				m_weakColor;

	[SerializeField]
	private Color				m_uselessColor;

	[SerializeField]
	private Image				m_simpleIcon = null;

	[SerializeField]
	private Image				m_expertIcon = null;

	[SerializeField]
	private Image				m_gradient = null;

	[SerializeField]
	private Transform			m_techUnlockContainer = null;

	[SerializeField]
	private Button				m_techYes = null;

	[SerializeField]
	private Text				m_techUnlockPrice = null;

	[SerializeField]
	private ModuleInfoGrid		m_sizeGrid = null;

	/// <summary>
	/// Localization keys passed to Localizer.Convert to get each label. They are serialized, so the
	/// inspector can override these defaults. The missile and ship explosion radius keys default to
	/// the same string.
	/// </summary>
	[System.Serializable]
	private class ModuleInfoLocales
	{
		public string healthId = "%HEALTH%";
		public string armorId = "%ARMOR%";
		public string reflectId = "%REFLECT%";
		public string powerUsageId = "%POWER_USE%";
		public string massId = "%MASS%";
		public string thurstPowerId = "%THRUST_POWER%";
		public string turnPowerId = "%TURN_POWER%";
		public string shieldRadiusId = "%SHIELD_RADIUS%";
		public string shieldMaxRegenerateId  = "%MAX_REGENERATE%";
		public string shieldRegenSpeedId = "%REGEN_SPEED%";
		public string shieldStrengthId = "%SHIELD_STRENGTH%";
		public string powerRegenerationId = "%POWER_GENERATION%";
		public string weaponDamageId = "%DAMAGE%";
		public string weaponFireRateId = "%FIRE_RATE%";
		public string weaponShotsPerSecondId = "%SHOTS_PER_SECOND%";
		public string weaponFireConeId = "%FIRE_CONE%";
		public string weaponRangeId = "%RANGE%";
		public string weaponLaserDurationId = "%LASER_DURATION%";
		public string weaponMissileExplosionRadiusId = "%EXPLOSION_RADIUS%";
		public string shipExplodesWhenDestroyedId = "%EXPLODES_WHEN_DESTROYED%";
		public string shipExplosionDamageId = "%EXPLOSION_DAMAGE%";
		public string shipExplosionRadiusId = "%EXPLOSION_RADIUS%";
		public string shipSizeId = "%SIZE%";
	}

	/// <summary>
	/// Format strings used with string.Format. Each call site passes as many arguments as its
	/// string has placeholders: shipExplosionInfoStringFormat takes five and
	/// shipSizeInfoStringFormat takes three. For example, detailInfoStringFormat with "Health" and
	/// 120 gives "Health : 120\n".
	/// </summary>
	[System.Serializable]
	private class ModuleInfoStringFormats
	{
		/// <summary>
		/// Turns a stat enum name into a localization key: ModuleStats.Good becomes "GOOD" and then
		/// "%MODULESTATS_GOOD%".
		/// </summary>
		public string moduleStatsStringFormat 			 = "%MODULESTATS_{0}%";
		public string detailInfoStringFormat 			 = "{0} : {1}\n";
		public string weaponDefaultStringFormat 		 = "{0} : {1}\n";
		public string weaponDamageStringFormat 			 = "{0} x {1}\n";
		public string weaponFireRateStringFormat 		 = "{0} : {1} {2}\n";
		public string weaponFireConeStringFormat 		 = "{0} : {1} °\n";
		public string shipExplosionInfoStringFormat 	 = "{0} \\ {1} : {2}\n{3}:{4}\n";
		public string shipSizeInfoStringFormat 			 = "\n{0} : {1} x {2}\n";
	}

	[SerializeField]
	private ModuleInfoLocales 		locales;

	[SerializeField]
	private ModuleInfoStringFormats formates;

	/// <summary>
	/// The last module shown. OnLocaleChanged reads it to rebuild the texts, and it stays null
	/// until the first SetInfo.
	/// </summary>
	private	ShipBuilding.Modules.Module	m_module = null;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected void Awake()
	{
		// The gradient stays off until SetInfo enables it. The unlock area and the yes button stay
		// hidden until ShowPriceMenu and ShowButtons turn them on.
		m_gradient.enabled = false;
		m_techUnlockContainer.gameObject.SetActive(false);
		m_techYes.gameObject.SetActive(false);
		EventManager.Attach<Utils.Localization.Localizer.LocalizeTextsEvent>(OnLocaleChanged);
	}

	private void OnDestroy()
	{
		// Paired with the Attach in Awake, so the event manager keeps no handler for a destroyed
		// popup.
		EventManager.Detach<Utils.Localization.Localizer.LocalizeTextsEvent>(OnLocaleChanged);
	}

	private void OnLocaleChanged(Utils.Localization.Localizer.LocalizeTextsEvent e)
	{
		// Before any module has been set there is nothing to redraw.
		if(m_module != null)
			SetInfo(m_module);
	}

	/// <summary>
	/// Shows the price menu.
	/// </summary>
	public void ShowPriceMenu()
	{
		m_techUnlockContainer.gameObject.SetActive(true);
	}

	/// <summary>
	/// Sets the price.
	/// </summary>
	/// <param name="price">Price.</param>
	public void SetPrice(long price)
	{
		// The price is turned into its decimal string, then passed through TextNumberDotDivider
		// for display.
		m_techUnlockPrice.text = TextNumberDotDivider.Convert(price.ToString());
	}

	/// <summary>
	/// Setter of the module.
	/// </summary>
	/// <value>The module.</value>
	public ShipBuilding.Modules.Module module
	{
		// Write-only. Assigning a module both stores it and renders it right away.
		set	{ m_module = value; SetInfo(m_module); }
	}

	/// <summary>
	/// Gets the tech yes.
	/// </summary>
	/// <value>The tech yes.</value>
	public Button techYes
	{
		get { return m_techYes; }
	}

	public void SetInfo(ShipBuilding.Modules.Module m)
	{
		// SetInfo also drives the first-time flow: it clears forceModuleInfoTap, ends the
		// HelpModuleDrag scaling sequence and hides the dialog in state Build3. These steps run on
		// every call, including refreshes after a locale change.
		BehaviourSingleton<FirstTimeFlow>.Instance.data.forceModuleInfoTap = false;

		m_module = m;
		m_gradient.enabled = true;
		NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();
		if(BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Build3)
		{
			BehaviourSingleton<FirstTimeFlow>.Instance.HideDialog();
		}

		// Both views are switched off first, so that only the one chosen below is active,
		// whichever view was shown before.
		m_expertContainer.SetActive(false);
		m_simpleContainer.SetActive(false);
		if(Data.CustomScriptableObject<Settings>.Instance.ExpertModuleView)
			SetExpertInfo(m);
		else
			SetSimpleInfo(m);
	}

	private void SetSimpleInfo(ShipBuilding.Modules.Module m)
	{
		m_simpleContainer.SetActive(true);
		m_simpleIcon.sprite = Data.CustomScriptableObject<Data.ModuleDatabase>.Instance.GetCategorySprite(m.category);
		m_simpleModuleName.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(m.moduleName);
		m_simpleModuleDescription.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(m.description);

		// turn on / off containers
		m_defenseContainer.SetActive(false);
		m_weaponContainer.SetActive(false);
		// A stat of Off hides its whole row.
		m_durabilityContainer.SetActive(m.durabilityStat != ModuleGeneralStats.Off);
		m_damageContainer.SetActive(m.damageStat != ModuleGeneralStats.Off);
		m_powerUseContainer.SetActive(m.powerUseStat != ModuleGeneralStats.Off);
		m_powerGenContainer.SetActive(m.powerGenStat != ModuleGeneralStats.Off);

		// set colors of dots
		for(int i = 0; i < 5; ++i)
		{
			m_damageDots[i].color = ((int)m.damageStat >= i?(Color.white):(Color.gray));
			m_durabilityDots[i].color = ((int)m.durabilityStat >= i?(Color.white):(Color.gray));
			m_powerDots[i].color = ((int)m.powerUseStat >= i?(Color.white):(Color.gray));
			m_powerGenDots[i].color = ((int)m.powerGenStat >= i?(Color.white):(Color.gray));
		}

		// set category info
		if(((int)m.category & (int)(ModuleCategories.Ballistic | ModuleCategories.Missile | ModuleCategories.Energy)) > 0)
		{
			// weapon info
			m_weaponContainer.SetActive(true);
			// The label text comes from the stat's enum name, made upper case and turned into a
			// key by moduleStatsStringFormat, then localized. Its color comes from GetColor.
			m_weaponArmor.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(string.Format(formates.moduleStatsStringFormat, m.weaponArmorStat.ToString().ToUpper()));
			m_weaponArmor.color = GetColor(m.weaponArmorStat);
			m_weaponShield.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(string.Format(formates.moduleStatsStringFormat, m.weaponShieldStat.ToString().ToUpper()));
			m_weaponShield.color = GetColor(m.weaponShieldStat);
		}
		else
		{
			// default
			m_defenseContainer.SetActive(true);
			m_defenseBallistic.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(string.Format(formates.moduleStatsStringFormat, m.defenseBallisticStat.ToString().ToUpper()));
			m_defenseBallistic.color = GetColor(m.defenseBallisticStat);
			m_defenseMissile.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(string.Format(formates.moduleStatsStringFormat, m.defenseMissileStat.ToString().ToUpper()));
			m_defenseMissile.color = GetColor(m.defenseMissileStat);
			m_defenseEnergy.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(string.Format(formates.moduleStatsStringFormat, m.defenseEnergyStat.ToString().ToUpper()));
			m_defenseEnergy.color = GetColor(m.defenseEnergyStat);
		}

		// force update
		Canvas.ForceUpdateCanvases();

		// set size
		m_sizeGrid.SetSize(m.GetSize().x, m.GetSize().y);
	}

	/// <summary>
	/// Maps a rating to one of the serialized colors. Values not listed fall back to the weak
	/// color.
	/// </summary>
	private Color GetColor(ModuleStats moduleStats)
	{
		switch(moduleStats)
		{
		case ModuleStats.Average:
			return m_averageColor;
		case ModuleStats.Perfect:
			return m_bypassColor;
		case ModuleStats.Good:
			return m_goodColor;
		case ModuleStats.Excellent:
			return m_strongColor;
		case ModuleStats.Useless:
			return m_uselessColor;
		case ModuleStats.Weak:
			return m_weakColor;
		default:
			return m_weakColor;	
		}
	}
	/// <summary>
	/// Called from SetExpertInfo only for the Shield category. It casts the module with as and adds
	/// four lines: radius, maximum regeneration, regeneration speed and absorb amount.
	/// </summary>
	private string GetShieldInfoString(ShipBuilding.Modules.Module	m)
	{
		var sb = new StringBuilder();

		ShipBuilding.Modules.ShieldModule 	shield = m as ShipBuilding.Modules.ShieldModule;

		sb.Append(string.Format(formates.detailInfoStringFormat, BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shieldRadiusId), shield.radius));
		sb.Append(string.Format(formates.detailInfoStringFormat, BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shieldMaxRegenerateId), shield.regen));
		sb.Append(string.Format(formates.detailInfoStringFormat, BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shieldRegenSpeedId), shield.regenSpeed));
		sb.Append(string.Format(formates.detailInfoStringFormat, BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shieldStrengthId), shield.absorbAmount));

		return sb.ToString();
	}

	/// <summary>
	/// Called for the Ballistic, Missile and Energy categories. Damage comes from the Missile cast
	/// when it succeeds and from the Gun cast otherwise. Fire rate, fire cone and range are always
	/// read through the Gun cast. One extra line follows for lasers or missiles.
	/// </summary>
	private string GetWeaponInfoString(ShipBuilding.Modules.Module	m)
	{
		var sb = new StringBuilder();

		ShipBuilding.Modules.Gun		gun = m as ShipBuilding.Modules.Gun;
		ShipBuilding.Modules.Missile	missile = m as ShipBuilding.Modules.Missile;
		ShipBuilding.Modules.Laser		laser = m as ShipBuilding.Modules.Laser;

		if(missile != null)
			sb.Append(string.Format(formates.weaponDamageStringFormat,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponDamageId),
			                        missile.damage));
		else
			sb.Append(string.Format(formates.weaponDamageStringFormat,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponDamageId),
			                        gun.damage));

		if(gun.fireMode == ShipBuilding.Modules.Gun.FireMode.Burst)
		{
			// One burst cycle takes burstFireCount shots plus the pause between bursts. With
			// attackSpeed 0.1, burstFireCount 3 and burstDelay 0.8, the cycle lasts 1.1 seconds,
			// so the rate is 3/1.1 = 2.727, shown as Floor(27.27)/10 = 2.7 shots per second.
			float	cycleSpeed = gun.attackSpeed * gun.burstFireCount + gun.burstDelay;
			float	bShots = gun.burstFireCount;
			sb.Append(string.Format(formates.weaponFireRateStringFormat,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponFireRateId),
			                        (Mathf.Floor(bShots/cycleSpeed*10.0f)/10.0f),
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponShotsPerSecondId)));
		}
		else
		{
			// Without bursts the rate is 1/attackSpeed, cut down to one decimal. With attackSpeed
			// 0.3 that is 3.333, shown as 3.3.
			sb.Append(string.Format(formates.weaponFireRateStringFormat,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponFireRateId),
			                        (Mathf.Floor(1.0f/gun.attackSpeed*10.0f)/10.0f),
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponShotsPerSecondId)));
		}
	

		sb.Append(string.Format(formates.weaponFireConeStringFormat,
		                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponFireConeId),
		                        gun.fireCone));
		
		sb.Append(string.Format(formates.weaponDefaultStringFormat,
		                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponRangeId),
		                        gun.range));

		// The laser check comes first, so the missile explosion radius is shown only when the
		// module is not a Laser.
		if(laser != null)
			sb.Append(string.Format(formates.weaponDefaultStringFormat,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponLaserDurationId),
			                        laser.duration));
		else if(missile != null)
			sb.Append(string.Format(formates.weaponDefaultStringFormat,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.weaponMissileExplosionRadiusId),
			                        missile.missileExplosionRadius));

		return sb.ToString();
	}

	/// <summary>
	/// Builds the lines every module has: the localized description, a line break, then health,
	/// armor, reflect, power usage and mass. Engines add thrust and turn power.
	/// </summary>
	private string GetModuleBaseInfo(ShipBuilding.Modules.Module m)
	{
		var engine 	= m as ShipBuilding.Modules.Engine;
		var sb = new StringBuilder(BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(m.description));
		sb.Append("\n");
		sb.Append(string.Format(formates.detailInfoStringFormat,       	BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.healthId),  	m.maxHealth));
		sb.Append(string.Format(formates.detailInfoStringFormat,       	BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.armorId),  	    m.armor));
		// Reflect is shown as the floored percentage of 1 - reflect. A reflect of 0.25 shows 75.
		sb.Append(string.Format(formates.detailInfoStringFormat,       	BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.reflectId),  	Mathf.FloorToInt((1f-m.reflect) * 100f)));
		sb.Append(string.Format(formates.detailInfoStringFormat,       	BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.powerUsageId),  m.powerUsage));
		sb.Append(string.Format(formates.detailInfoStringFormat,       	BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.massId), 		   m.mass));

		if(engine != null)
		{

			sb.Append(string.Format(formates.detailInfoStringFormat,	BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.thurstPowerId),    engine.enginePower));
			// Turn speed is shown times ten, so 0.5 shows as 5.
			sb.Append(string.Format(formates.detailInfoStringFormat,       BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.turnPowerId), (engine.turnSpeed*10f)));
		}

		return sb.ToString();
	}

	private string GetModuleAdditionInfo(ShipBuilding.Modules.Module m)
	{
		var sb = new StringBuilder();
		// The explosion block is added only when both the radius and the damage are above zero.
		if(m.explosionRadius > 0f && m.explosionDamage > 0f)
		{
			sb.Append(string.Format(formates.shipExplosionInfoStringFormat,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shipExplodesWhenDestroyedId),
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shipExplosionDamageId),
			                        m.explosionDamage,
			                        BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shipExplosionRadiusId),
			                        m.explosionRadius));
		}
		// The size line is added for every module, with or without an explosion.
		sb.Append(string.Format(formates.shipSizeInfoStringFormat, BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.shipSizeId), m.GetSize().x, m.GetSize().y));
		return sb.ToString();
	}

	private void SetExpertInfo(ShipBuilding.Modules.Module m)
	{
		m_expertContainer.SetActive(true);
		m_expertIcon.sprite = Data.CustomScriptableObject<Data.ModuleDatabase>.Instance.GetCategorySprite(m.category);

		m_expertModuleName.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(m.moduleName);
	
		var sb = new StringBuilder();

		sb.Append(GetModuleBaseInfo(m));
		
		ModuleCategories 	category = m.category;
			
		// This switch needs an exact category value. A value equal to none of the cases, such as
		// System, adds no category lines, unlike the bit-mask test in the simple view.
		switch(category)
		{
		case ModuleCategories.Shield:
			sb.Append(GetShieldInfoString(m));
			break;
		case ModuleCategories.Power:
			sb.Append(string.Format(formates.detailInfoStringFormat,       BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(locales.powerRegenerationId),  m.powerGeneration));
			break;
		case ModuleCategories.Ballistic:
		case ModuleCategories.Missile:
		case ModuleCategories.Energy:
			sb.Append(GetWeaponInfoString(m));
			break;
		case ModuleCategories.System:
			break;
		default:
			break;
		}

		// Explosion and size info always come last, after the category lines.
		sb.Append(GetModuleAdditionInfo(m));

		m_expertData.text = sb.ToString();
		m_expertContainer.SetActive(true);
	}

	/// <summary>
	/// Shows the yes button. Callers reach that button through techYes to handle its click.
	/// </summary>
	internal void ShowButtons()
	{
		m_techYes.gameObject.SetActive(true);
	}
}
