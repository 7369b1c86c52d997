using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View that shows enemy ships and if they were destroyed.
/// Enemy ships are represented by their icons.
/// </summary>
public class FFAFleetView: MonoBehaviour
{
#pragma warning disable
    [SerializeField] private List<Image> m_slotIcons;
    [SerializeField] private GameObject m_destroyedIcon;
    [SerializeField] private GameObject m_destroyedIconSlot0;
#pragma warning restore

    public void SetSlotIcon(int slot, Sprite icon)
    {
        // Slot must be within m_slotIcons.
        m_slotIcons[slot].sprite = icon;
    }

    /// <summary>
    /// Spawn a destroyed icon in the slot and put it up to the slot icon in the hierarchy.
    /// Destroyed icon for the flag ship is a bit bigger.
    /// </summary>
    public void ShowDestroyedIcon(int slot)
    {
        // Slot 0 uses its own template, the bigger icon for the flag ship.
        GameObject icon = Instantiate<GameObject>(slot == 0 ? m_destroyedIconSlot0 : m_destroyedIcon);
        icon.gameObject.SetActive(true);
        // Parented beside the slot icon, not under it, so Clear() can find it among the parent's
        // children and remove it.
        icon.transform.SetParent(m_slotIcons[slot].transform.parent, false);
    }

    /// <summary>
    /// Clear the icons in the slots.
    /// </summary>
    internal void Clear()
    {
        foreach(Image slot in m_slotIcons)
        {
            foreach (Transform child in slot.transform.parent)
            {
                // "Icon" and "Flag" children belong to the layout and must survive; everything
                // else is a spawned destroyed marker.
                if (!child.name.Equals("Icon") && !child.name.Equals("Flag"))
                {
                    Destroy(child.gameObject);
                }
            }

            // Resets to the shared empty-slot sprite so ships from a previous battle no longer
            // show.
            slot.sprite = FFASetup.Instance.emptySlotIcon;
        }
    }
}
