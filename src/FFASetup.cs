using UnityEngine;

/// <summary>
/// The FFA fleet setup screen; it holds the art that the FFA views share.
/// </summary>
public class FFASetup : NonPersistentSingleton<FFASetup>
{
    [SerializeField]
    private Sprite m_emptySlotIcon;

    /// <summary>
    /// Shown in a fleet slot that holds no ship.
    /// </summary>
    public Sprite emptySlotIcon
    {
        get { return m_emptySlotIcon; }
    }
}
