using System.Collections.Generic;
using UnityEngine;
using Utils.Localization;

/// <summary>
/// TipManager gets the hint text from the list of hints to show to the player.
/// </summary>
public class TipManager : NonPersistentSingleton<TipManager>
{
    [SerializeField]
    private List<string> m_ballisticTips = new List<string>();

    [SerializeField]
    private List<string> m_missileTips = new List<string>();

    [SerializeField]
    private List<string> m_laserTips = new List<string>();

    [SerializeField]
    private List<string> m_miscTips = new List<string>();

    private Dictionary<ModuleCategories, List<string>> m_tipDatabase = new Dictionary<ModuleCategories, List<string>>();

    /// <summary>
    /// Preheat the tip table on start. 
    /// </summary>
    private void Start()
    {
        m_tipDatabase.Add(ModuleCategories.Ballistic, m_ballisticTips);
        m_tipDatabase.Add(ModuleCategories.Missile, m_missileTips);
        // Energy modules use the laser tips, and Engine uses the miscellaneous tips.
        m_tipDatabase.Add(ModuleCategories.Energy, m_laserTips);
        m_tipDatabase.Add(ModuleCategories.Engine, m_miscTips);
    }

    /// <summary>
    /// Gets a tip from the specified list category.
    /// </summary>
    /// <param name="category"> Which list to pull the tip from.</param>
    /// <returns> Reference to the tip string.</returns>
    public string GetTip(ModuleCategories category)
    {
        // A category not added in Start throws on lookup, and an empty tip list throws when
        // indexed.
        return BehaviourSingleton<Localizer>.Instance.Convert(
            m_tipDatabase[category][Random.Range(0, m_tipDatabase[category].Count)]);
    }
}
