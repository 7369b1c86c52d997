/*
 * Opens one subcategory panel. The title setter sets the label and the object name, the category
 * setter stores the panel and uses its mask's sprite, and MouseDown slides the panel in.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Data;

namespace UI
{
    public class ModuleCategoryButton : MonoBehaviour
    {
        [SerializeField]
        private Text m_text;
        [SerializeField]
        private Image m_icon;

        private ModuleCategory m_category;

        public string title
        {
            set
            {
                m_text.text = value;
                gameObject.name = "CategoryButton: " + value;
            }
        }

        public ModuleCategory category
        {
            set
            {
                // The panel's moduleMask must already be set, because the icon is looked up from
                // it.
                m_category = value;
                m_icon.sprite = CustomScriptableObject<ModuleDatabase>.Instance.GetCategorySprite(m_category.moduleMask);
            }
        }

        public void MouseDown()
        {
            m_category.Show();
        }
    }
}
