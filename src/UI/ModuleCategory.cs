/*
 * Fills one panel of the module picker for a category bitmask. Start takes the mask's modules from
 * ModuleDatabase, keeps only those whose name is among the player's tech unlocks (or the
 * first-time flow's fake techs), and sorts them by required player level. If more than ten remain,
 * the panel is split into three subcategory panels rather than listing buttons. Each subcategory
 * is a new ModuleCategory placed beside this one, with a ModuleCategoryButton inside this panel
 * that slides it in through Show. Panels that are not the root start hidden off to the left, and
 * Hide slides them back there.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using Utils.Localization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Data;
using ShipBuilding.Modules;

namespace UI
{
    public class ModuleCategory : MonoBehaviour
    {
        [SerializeField]
        private Button m_backButton;
        [SerializeField]
        private RectTransform m_containerRectTransform;
        [SerializeField]
        private Scrollbar m_scrollbar;
        [SerializeField]
        private ModuleButton m_moduleButtonPrefab;
        [SerializeField]
        private ModuleCategoryButton m_categoryButtonPrefab;
        [SerializeField]
        private ScrollRect m_scrollRect;

        /// <summary>
        /// Must be set, along with isRoot, before Start, because Start builds the panel from it.
        /// CreateSubcategory sets it right after Instantiate, which is still before Start.
        /// </summary>
        private ModuleCategories m_moduleMask;
        private bool m_isRoot = false;

        public void Start()
        {
            var modules = CustomScriptableObject<ModuleDatabase>.Instance.GetModulesOfCategory(m_moduleMask);
            modules.Sort(ModuleLevelSort);
            var display = new List<Module>();
            foreach (var module in modules)
            {
                var techs = PlayerData.Instance.TechUnlocks;

                if(BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
                {
                    techs = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs;
                }

                if (techs.Contains(module.name))
                    display.Add(module);
            }

            // For example, the All mask with 14 unlocked modules gets Weapons, Defense and Utility
            // category buttons and no module buttons.
            if (display.Count > 10 && (m_moduleMask & ModuleCategories.All) == ModuleCategories.All)
            {
                CreateSubcategory(0, ModuleCategories.Weapons);
                CreateSubcategory(1, ModuleCategories.Defense);
                CreateSubcategory(2, ModuleCategories.Utility);
            }
            else if (display.Count > 10 && !BitmaskUtil.OnlyOneBitSet((int)m_moduleMask))
            {
                if (((int)m_moduleMask & (int)ModuleCategories.Weapons) > 0)
                {
                    CreateSubcategory(0, ModuleCategories.Ballistic);
                    CreateSubcategory(1, ModuleCategories.Energy);
                    CreateSubcategory(2, ModuleCategories.Missile);
                }
                else if (((int)m_moduleMask & (int)ModuleCategories.Defense) > 0)
                {
                    CreateSubcategory(0, ModuleCategories.Armor);
                    CreateSubcategory(1, ModuleCategories.Shield);
                    CreateSubcategory(2, ModuleCategories.System);
                }
                else if (((int)m_moduleMask & (int)ModuleCategories.Utility) > 0)
                {
                    CreateSubcategory(0, ModuleCategories.Engine);
                    CreateSubcategory(1, ModuleCategories.Power);
                    CreateSubcategory(2, ModuleCategories.Support);
                }
            }
            else if (display.Count > 0)
            {
                var index = 0;
                foreach (var module in display)
                {
                    var moduleButton = Instantiate(m_moduleButtonPrefab);
                    moduleButton.SetModulePrefab(module);
                    var rt = moduleButton.transform as RectTransform;
                    rt.SetParent(m_containerRectTransform, false);
                    index += 1;
                }

                // The container becomes one square cell per button. For example, six buttons at a
                // height of 80 give a size of 480 × 80.
                var cellSize = m_containerRectTransform.sizeDelta.y;
                m_containerRectTransform.sizeDelta = new Vector2(index * cellSize, cellSize);
                // Moving these to the end of the sibling order draws them above the module buttons
                // just added.
                m_backButton.transform.SetAsLastSibling();
                m_scrollbar.transform.SetAsLastSibling();

                if (m_isRoot)
                    gameObject.AddComponent<VerticalLayoutGroup>();
            }

            if (m_isRoot)
            {
                m_backButton.gameObject.SetActive(false);
            }
            else
            {
                // Subpanels are placed off screen at once and are only brought in by their
                // category button calling Show.
                Hide(true);
            }

            var flow = BehaviourSingleton<FirstTimeFlow>.Instance.data;
            // Restores the horizontal scroll from flow data and centres it vertically.
            m_scrollRect.normalizedPosition = new Vector2(flow.moduleCategoryPosition, 0.5f);
        }

        private int ModuleLevelSort(Module x, Module y)
        {
            // Orders modules by required player level, lowest first.
            if (x.requiredPlayerLevel < y.requiredPlayerLevel)
                return -1;

            return 1;
        }

        /// <summary>
        /// i is the slot from 0 to 2, which sets where the category button sits in the row.
        /// </summary>
        private void CreateSubcategory(float i, ModuleCategories mask)
        {
            var instance = Instantiate(NonPersistentSingleton<ModulePicker>.Instance.moduleCategoryPrefab);
            instance.moduleMask = mask;

            // The new panel is a sibling of this one, anchored at the parent's centre and sized to
            // fill the parent rect.
            instance.transform.SetParent(transform.parent, false);
            var rectTransform = instance.transform as RectTransform;
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            var parentRt = transform.parent as RectTransform;
            rectTransform.offsetMin = new Vector2(-parentRt.rect.width / 2, -parentRt.rect.height / 2);
            rectTransform.offsetMax = new Vector2(parentRt.rect.width / 2, parentRt.rect.height / 2);
            rectTransform.localScale = new Vector3(1f, 1f, 1f);

            var button = Instantiate(m_categoryButtonPrefab);
            button.title = Localizer.Instance.Convert(CustomScriptableObject<ModuleDatabase>.Instance.GetCategoryName(mask));
            button.category = instance;

            var buttonRectTransform = button.transform as RectTransform;
            buttonRectTransform.SetParent(transform);
            buttonRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            buttonRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            // Each button is a square with a side equal to the parent's height h, and its left
            // edge sits at i·h − 1.5h − offset. With h = 100 and no offset the three buttons span
            // −150..−50, −50..50 and 50..150, a centred row.
            var size = parentRt.rect.height * 1.5f;
            // Only panels that are not the root shift left by 55 on narrow screens, such as 1080 ×
            // 1920 (0.5625).
            var offset = (!m_isRoot && (float)Screen.width / Screen.height < 0.625f) ? 55f : 0f; //hardcode
            var left = -offset + i * parentRt.rect.height - size;
            buttonRectTransform.offsetMin = new Vector2(left, -parentRt.rect.height / 2);
            buttonRectTransform.offsetMax = buttonRectTransform.offsetMin + new Vector2(parentRt.rect.height, parentRt.rect.height);
            buttonRectTransform.localScale = new Vector3(1f, 1f, 1f);

            // A panel of category buttons does not scroll, so its scrollbar is hidden.
            m_scrollbar.gameObject.SetActive(false);
        }

        public void Show()
        {
            NonPersistentSingleton<BuildCamera>.Instance.ResetZoomOut();
            (transform as RectTransform).DOAnchorPos(new Vector2(0, 0), 0.25f).Play();
        }

        public void Hide(bool instant = false)
        {
            NonPersistentSingleton<BuildCamera>.Instance.ResetZoomOut();
            var rectTransform = transform as RectTransform;
            var width = rectTransform.rect.width;
            if (instant)
            {
                rectTransform.anchoredPosition = new Vector3(-width, 0);
            }
            else
            {
                rectTransform.DOAnchorPos(new Vector2(-width, 0), 0.25f).Play();
            }
        }

        public ModuleCategories moduleMask
        {
            get
            {
                return m_moduleMask;
            }
            set
            {
                m_moduleMask = value;
                // The GameObject is renamed to the mask's enum name.
                gameObject.name = m_moduleMask.ToString();
            }
        }

        public bool isRoot { set { m_isRoot = value; } }
    }
}
