/*
 * One of a pair of gender buttons: choosing passes its gender to the name prompt and portrait
 * selector, shows the active sprite, and resets the paired button to inactive. m_pair must point
 * to the other button.
 */
using UnityEngine;
using UnityEngine.UI;

public class NamePromptGenderButton : MonoBehaviour
{
    [SerializeField]
    private Data.Genders m_gender;
    [SerializeField]
    private NicknamePrompt m_namePromprt;
    [SerializeField]
    private NamePromptGenderButton m_pair;
    [SerializeField]
    private PortraitSelector m_portraitSelector;

    [SerializeField]
    private Image m_image;
    [SerializeField]
    private Sprite m_activeSprite;
    [SerializeField]
    private Sprite m_inactiveSprite;

    public void Choose()
    {
        m_namePromprt.SetGender(m_gender);
        m_image.sprite = m_activeSprite;
        m_pair.RemoveHighlight();
        m_portraitSelector.Choose(m_gender);
    }

    public void RemoveHighlight()
    {
        m_image.sprite = m_inactiveSprite;
    }
}
