using UnityEngine;

/// <summary>
/// Points the player at the one control the tutorial (or a daily quest) wants next: each Highlight call shows that
/// control's marker and hides the others.
/// </summary>
public class FTFHighlighter : NonPersistentSingleton<FTFHighlighter>
{
    [SerializeField]
    private GameObject m_buyButton;
    [SerializeField]
    private GameObject m_buildButton;
    [SerializeField]
    private GameObject m_buildAccept;
    [SerializeField]
    private GameObject m_battleButton;
    [SerializeField]
    private GameObject m_techTreeButton;
    [SerializeField]
    private GameObject m_techUnlock;
    [SerializeField]
    private GameObject m_shipyardButton;
    [SerializeField]
    private GameObject m_ffaButton;
    [SerializeField]
    private GameObject m_socialButton;

    /// <summary>
    /// A scene entered in the middle of the tutorial points at what its state names (FlowData.highlight).
    /// </summary>
    private void Start()
    {
        var flow = BehaviourSingleton<FirstTimeFlow>.Instance;
        switch (flow != null ? flow.data.highlight : null)
        {
            case "buyship":
                HighlightBuyButton();
                break;
            case "buildbutton":
                HighlightBuildButton();
                break;
            case "battlebutton":
                HighlightBattleButton();
                break;
            case "techtree":
                Highlight(m_techTreeButton);
                break;
            default:
                HighlightNothing();
                break;
        }
    }

    public void HighlightNothing()
    {
        Highlight(null);
    }

    public void HighlightBuyButton()
    {
        Highlight(m_buyButton);
    }

    public void HighlightBuildButton()
    {
        Highlight(m_buildButton);
    }

    public void HighlightBuildAccept()
    {
        Highlight(m_buildAccept);
    }

    public void HighlightBattleButton()
    {
        Highlight(m_battleButton);
    }

    public void HighlightTechUnlock()
    {
        Highlight(m_techUnlock);
    }

    public void HighlightShipyardButton()
    {
        Highlight(m_shipyardButton);
    }

    /// <summary>
    /// A daily quest that needs battles points at the battle button.
    /// </summary>
    public void HighlightBattleButtonDQ()
    {
        Highlight(m_battleButton);
    }

    public void GoToFFADQ()
    {
        Highlight(m_ffaButton);
    }

    public void GoToSocial()
    {
        Highlight(m_socialButton);
    }

    private void Highlight(GameObject marker)
    {
        foreach (var m in new[] { m_buyButton, m_buildButton, m_buildAccept, m_battleButton, m_techTreeButton, m_techUnlock, m_shipyardButton, m_ffaButton, m_socialButton })
        {
            m.SetActive(m == marker);
        }
    }
}
