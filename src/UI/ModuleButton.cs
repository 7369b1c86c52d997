/*
 * Runs one shipyard palette button for a single module prefab. It shows the prefab's icon, tints
 * it green while ModuleUIHandler's last picked prefab is this one, and drives first-time-flow drag
 * hints through HelpModuleDrag. Pointer down records where the press began, and a drag that moves
 * more than 15 pixels counts as a drag rather than a click. OnDrag hands the module to
 * ModuleUIHandler.ButtonDrag, which starts placing it on the ship. A click that was not a drag
 * opens the module info popup instead. Drag events are passed on to every ancestor handler so that
 * an enclosing scroll view still scrolls.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ShipBuilding.Modules;
using Audio;
namespace UI
{
    public class ModuleButton : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerClickHandler, IPointerDownHandler
    {
        /// <summary>
        /// Must be assigned, in the inspector or through SetModulePrefab, before Start runs,
        /// because Start reads its icon.
        /// </summary>
        [SerializeField]
        private Module m_modulePrefab;
        [SerializeField]
        private Image m_iconImage;
        [SerializeField]
        private GameObject m_highlight;

        float m_pointerDownTimer = 0;
        float m_pointerPreTimer = 0;

        /// <summary>
        /// Static, so it is shared by every button: the first Start of any button turns on clicks
        /// for all of them.
        /// </summary>
        public static bool Availability = false;

        /// <summary>
        /// Cleared on pointer down and set once the pointer has moved more than 15 pixels, so that
        /// releasing after a drag does not open the info popup.
        /// </summary>
        bool m_isDrag = false;

        FirstTimeFlow.FlowData _flowData;
        FirstTimeFlow.FlowData FlowData { get { return _flowData ?? (_flowData = BehaviourSingleton<FirstTimeFlow>.Instance.data); } }

        /// <summary>
        /// Counts up to 2 and then stays there, so the hint block below is skipped on the first
        /// Update and runs on every Update after that.
        /// </summary>
        int m_frameHack = 0;
        /// <summary>
        /// Makes sure the hold-and-drag hint is shown only once for each button.
        /// </summary>
        bool m_dragShown = false;

        Ship playerShip = null;

        public Module GetModuleInstance()
        {
            var instance = Instantiate(m_modulePrefab);
            // Instantiate appends "(Clone)" to the name, and flow lists and SetKey look modules up
            // by name, so the prefab name is restored.
            instance.name = m_modulePrefab.name;
            return instance;
        }

        public Module GetModulePrefab()
        {
            return m_modulePrefab;
        }

        public void SetModulePrefab(Module module)
        {
            m_modulePrefab = module;
        }

        void Start()
        {
            Availability = true;
            m_iconImage.sprite = m_modulePrefab.icon;
        }

        void Update()
        {
            if (m_frameHack <= 2)
            {
                if(m_frameHack < 2) m_frameHack++;
                if (m_frameHack >= 2)
                {
                    // Hints start only while no hint is playing and the mouse is up, so they never
                    // restart mid-animation or interrupt a press.
                    if (FlowData.isFirstShipBuild && FlowData.helpModuleDrag.Contains(m_modulePrefab.name) && !NonPersistentSingleton<HelpModuleDrag>.Instance.IsPlaying() && !Input.GetMouseButton(0))
                    {
                        if (playerShip == null) playerShip = FindObjectOfType<Ship>();
                        m_highlight.gameObject.SetActive(true);

                        List<ShipCell> list = playerShip.GetPossiblePlacementsInFirstBuild();
                        // With no free placement the button is highlighted but no drag path is
                        // animated.
                        if(list.Count > 0) NonPersistentSingleton<HelpModuleDrag>.Instance.DragPoints(transform, list[0].transform);
                    }

                    // In the second build the hint always drags this one module to the cell at (1,
                    // 2).
                    if (FlowData.isSecondShipBuild && !NonPersistentSingleton<HelpModuleDrag>.Instance.IsPlaying() && !Input.GetMouseButton(0) && m_modulePrefab.name == "Ballistic1x2")
                    {
                        if (playerShip == null) playerShip = FindObjectOfType<Ship>();
                        NonPersistentSingleton<HelpModuleDrag>.Instance.DragPoints(transform, playerShip.GetCellTransformAt(1, 2));
                    }

                    if (FlowData.helpHoldDrag.Contains(m_modulePrefab.name) && !m_dragShown)
                    {
                        m_dragShown = true;
                        NonPersistentSingleton<HelpModuleDrag>.Instance.ScaleAtPosition(transform.position, false);
                    }
                }
            }

            // Runs every frame, so the green tint follows whichever button last started a drag.
            if(NonPersistentSingleton<ModuleUIHandler>.Instance.lastModulePrefab == m_modulePrefab)
            {
                m_iconImage.color = Color.green;
            }
            else
            {
                m_iconImage.color = Color.white;
            }

            if(FlowData.canUseModules != null)
            {
                bool canUse = FlowData.canUseModules.Contains(m_modulePrefab.name);
                // Runs after the hint block and overrides its highlight on the same frame whenever
                // a restricted list is set.
                m_highlight.gameObject.SetActive(canUse);
                if(canUse)
                {
                    NonPersistentSingleton<ShipyardUI>.Instance.HighlightModuleSlots(m_modulePrefab);
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            ModuleScrollRectStopper moduleScrollRectStopper = GetComponentInParent<ModuleScrollRectStopper>();
            if (moduleScrollRectStopper)
            {
                moduleScrollRectStopper.ModuleButtonDown();
            }
            // Forwarding lets a parent ScrollRect keep scrolling while the finger moves over the
            // button.
            DoForParents<IBeginDragHandler>((parent) => parent.OnBeginDrag(eventData));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            DoForParentsEnd<IEndDragHandler>((parent) => parent.OnEndDrag(eventData));
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Vector2.Distance(Input.mousePosition, m_mouseStartDragPosition) > 15)
            {
                m_isDrag = true;
            }
            // A drag starts only while no module is already being dragged. IsDraggingModule turns
            // true once ButtonDrag succeeds, so later OnDrag calls do not start a second drag.
            if (!NonPersistentSingleton<ModuleUIHandler>.Instance.IsDraggingModule && !NonPersistentSingleton<MouseOverFix>.Instance.isOver && !BehaviourSingleton<FirstTimeFlow>.Instance.data.forceModuleInfoTap)
            {
                BehaviourSingleton<UIAudio>.Instance.PlayModuleDragSound();
                NonPersistentSingleton<ModuleUIHandler>.Instance.ButtonDrag(this);
            }

            DoForParents<IDragHandler>((parent) => parent.OnDrag(eventData));
        }

        /// <summary>
        /// Walks from the direct parent up to the root and calls the action on every component that
        /// implements T. The button itself is skipped.
        /// </summary>
        void DoForParents<T>(Action<T> action) where T : IEventSystemHandler
        {
            for (var trans = transform.parent; trans != null; trans = trans.parent)
            {
                foreach (var comp in trans.GetComponents<Component>())
                {
                    if (comp is T)
                        action((T)(IEventSystemHandler)comp);
                }
            }
        }

        void DoForParentsEnd<T>(Action<T> action) where T : IEventSystemHandler
        {
            for (var trans = transform.parent; trans != null; trans = trans.parent)
            {
                foreach (var comp in trans.GetComponents<Component>())
                {
                    if (comp is T)
                        action((T)(IEventSystemHandler)comp);
                }
            }

            // Stops the scaling hint sequence once this hinted module's drag ends during the
            // second build.
            if(FlowData.isSecondShipBuild && m_modulePrefab.name == "Ballistic1x2")  NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!m_isDrag && Availability)
            {
                PlayerMenu.SetModalWindowActive(true);
                BehaviourSingleton<PopupManager>.Instance.ShowModuleInfo(m_modulePrefab);
            }
        }

        Vector3 m_mouseStartDragPosition;
        public void OnPointerDown(PointerEventData eventData)
        {
            // Screen pixels, read from Input.mousePosition, which is the same source OnDrag
            // measures against.
            m_mouseStartDragPosition = Input.mousePosition;
            m_isDrag = false;
        }
    }
}
