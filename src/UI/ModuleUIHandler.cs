/*
 * Handles pointer input on the ship grid for placing, moving and removing modules. A drag starts
 * in one of three ways: from a ModuleButton through ButtonDrag, by holding on an occupied cell to
 * lift its module, or by holding on or tapping an empty cell that takes modules, which places a
 * copy of the last used prefab. While dragging, the module snaps to the cell under it and is
 * tinted by Ship.CanPlace. On release HandleMouseUp places it, clearing any blockers and recording
 * undo, or destroys it. A radial fill under the pointer shows hold progress. The ship property
 * must be set before any input arrives.
 */
using Audio;
using ShipBuilding.Modules;
using System;
using System.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ModuleUIHandler : NonPersistentSingleton<ModuleUIHandler>
    {
        /// <summary>
        /// While true, Update returns at once, which freezes every drag, timer and hold circle.
        /// </summary>
        public bool Locked;

        private Ship m_ship;
        private Module m_dragModule;

        /// <summary>
        /// Set only by ButtonDrag. Tap and hold placement reuse it, and ModuleButton compares
        /// against it for its green tint.
        /// </summary>
        private Module m_lastModulePrefab;

        bool m_isDraggingModule = false;
        /// <summary>
        /// True from mouse down until the first HandleDragging frame, so HandleMouseUp cancels the
        /// cell highlight only after a real drag.
        /// </summary>
        bool m_tap = true;

        Vector3 m_mouseDownPosition;
        float m_mouseDownTimer = 0;
        [SerializeField]
        float m_mouseHoldDownTime = 0.5f;

        [SerializeField]
        float m_mouseHoldDownPreTimer = 0;
        bool m_isPanning = false;
        /// <summary>
        /// Set by HandleMouseUp and cleared at the end of HandleDelayedMouse in the same Update, so
        /// the release that ends a drag is not also taken as a tap placement.
        /// </summary>
        bool m_wasDraggingModule = false;

        [SerializeField]
        private Image m_holdCircleImage;
        [SerializeField]
        private RectTransform m_holdCircleTransform;
        /// <summary>
        /// A fill value set from outside. When above zero it replaces the timer-based fill, and it
        /// is reset whenever the button is up.
        /// </summary>
        public float buttonDownAmount;

        public Module lastModulePrefab
        {
            get
            {
                return m_lastModulePrefab;
            }
        }

        private ShipCell RaycastCell(Ray ray)
        {
            // Returns the first hit, in the order given, whose object has a ShipCell, or null if
            // there is none.
            var hits = Physics2D.GetRayIntersectionAll(ray);
            foreach (var hit in hits)
            {
                if (hit.collider != null && hit.collider.gameObject.GetComponent<ShipCell>() != null)
                    return hit.collider.gameObject.GetComponent<ShipCell>();
            }
            return null;
        }

        private void Update()
        {
            if (Locked)
                return;

            HandleCircle();
            if (!Input.GetMouseButton(0))
            {
                buttonDownAmount = 0;
                m_mouseDownTimer = 0;
                m_mouseHoldDownPreTimer = 0;
            }

            // Drag handling runs before HandleDelayedMouse so that the m_wasDraggingModule set on
            // release is still visible there.
            if (m_isDraggingModule)
            {
				if(m_dragModule != null)
				{
					m_dragModule.OnModuleDragged();
				}

                if (Input.GetMouseButtonUp(0))
                {
                    HandleMouseUp();
                }
                else
                {
                    HandleDragging();
                }
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    HandleMouseDown();
                }
            }

            HandleDelayedMouse();
        }

        private void HandleCircle()
        {
            var worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            var point = Camera.main.WorldToViewportPoint(worldPoint);
            m_holdCircleTransform.anchorMin = point;
            m_holdCircleTransform.anchorMax = point;
            if (m_isDraggingModule || m_isPanning) // Don't display while dragging a module
            {
                m_holdCircleImage.fillAmount = 0;
            }
            else if (m_ship == null || !m_ship.isGridVisible || !Input.GetMouseButton(0))
            {
                m_holdCircleImage.fillAmount = 0;
            }
            else
            {
                // For example, 0.25 s held against a 0.5 s hold time draws half the circle.
                var fill = m_mouseDownTimer / m_mouseHoldDownTime;
                if (buttonDownAmount > 0) fill = buttonDownAmount;
                m_holdCircleImage.fillAmount = fill;
            }

            var flow = BehaviourSingleton<FirstTimeFlow>.Instance.data;
            // The first-time flow can block lifting modules out, and then the circle is always
            // hidden.
            if (!flow.canDragModulesOut)
                m_holdCircleImage.fillAmount = 0;
        }

        private void HandleDelayedMouse()
        {
            if (Input.GetMouseButton(0) && !m_isDraggingModule)
            {
                // m_mouseDownPosition stays fixed, so once the pointer is more than 5 pixels from
                // it the timers reset every frame. A hold therefore only triggers if the pointer
                // stays close to where it was pressed.
                if ((Input.mousePosition - m_mouseDownPosition).magnitude > 5)
                {
                    m_mouseHoldDownPreTimer = 0;
                    m_mouseDownTimer = 0;
                    m_isPanning = true;
                }
                m_mouseHoldDownPreTimer += Time.deltaTime;
                if (m_mouseHoldDownPreTimer > 0.2f)
                    m_mouseDownTimer += Time.deltaTime;
                var cell = GetCellFromMouse();
                if (cell == null)
                {
                    // Holding off the grid never counts toward a hold.
                    m_mouseDownTimer = 0;
                    m_mouseHoldDownPreTimer = 0;
                }
                if (m_mouseDownTimer > m_mouseHoldDownTime)
                {
                    // Over the UI area the method returns without resetting the timers, so the
                    // hold fires on the first frame the pointer leaves that area.
                    if (NonPersistentSingleton<MouseOverFix>.Instance.isOver)
                        return;

                    var flow = BehaviourSingleton<FirstTimeFlow>.Instance.data;
                    if (cell && flow.canDragModulesOut)
                    {
                        var module = cell.GetModule();

                        if (module != null)
                        {
                            m_dragModule = module;
                            m_isDraggingModule = true;
                            // The existing module is removed from the ship and the same object
                            // becomes the dragged one, so dropping it later moves it.
                            m_ship.ClearModule(module);
                            m_ship.HighlightCells(m_dragModule);

                            NonPersistentSingleton<BuildCamera>.Instance.OnModuleDragStart(true);
                            BehaviourSingleton<UIAudio>.Instance.PlayModuleDragSound();
                        }
                        else if (m_lastModulePrefab && (cell.GetModuleFlags() != ModuleFlags.None))
                        {
                            m_dragModule = Instantiate(m_lastModulePrefab);
                            m_dragModule.SetKey(m_lastModulePrefab.name);
                            m_isDraggingModule = true;
                            m_ship.HighlightCells(m_dragModule);

                            NonPersistentSingleton<BuildCamera>.Instance.OnModuleDragStart(true);
                        }
                    }
                }
            }
            else if (Input.GetMouseButtonUp(0) && !m_isPanning && !m_wasDraggingModule)
            {
                var cell = GetCellFromMouse();
                if (cell != null && m_lastModulePrefab && cell.GetModuleFlags() != ModuleFlags.None)
                {
                    m_dragModule = Instantiate(m_lastModulePrefab);
                    m_dragModule.SetKey(m_lastModulePrefab.name);
                    m_isDraggingModule = true;
                    NonPersistentSingleton<BuildCamera>.Instance.OnModuleDragStart(true);
                    HandleMouseUp();
                }
            }
            m_wasDraggingModule = false;
        }

        private ShipCell GetCellFromMouse()
        {
            var worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // A zero-direction 2D raycast acts as a point query at the pointer.
            var hits = Physics2D.RaycastAll(worldPoint, Vector2.zero);

            foreach (var hit in hits)
            {
                if (hit.collider != null)
                {
                    var cell = hit.collider.gameObject.GetComponent<ShipCell>();
                    if (cell)
                    {
                        return cell;
                    }
                }
            }

            return null;
        }

        private void HandleMouseUp()
        {
            if (!m_tap)
            {
                m_ship.CancelHighlight();
            }
            NonPersistentSingleton<BuildCamera>.Instance.OnModuleDragEnd();
            m_isDraggingModule = false;
            m_wasDraggingModule = true;
            if (NonPersistentSingleton<MouseOverFix>.Instance.isOver)
            {
                // Dropping onto that UI area destroys the module. For a lifted module this removes
                // it from the ship.
                Destroy(m_dragModule.gameObject);
            }
            else
            {
                Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                
                Vector2 size = m_dragModule.GetSizeVector();
                // The ray origin is shifted by half the module's extent less one cell. A 3 × 1
                // module gives (1, 0), so the cell hit is the one under its corner cell while the
                // pointer sits over its middle.
                size.x = (size.x - 1.0f) / 2.0f;
                size.y = (size.y - 1.0f) / 2.0f;

                var ray = new Ray(worldPoint - (Vector3)size, Vector3.forward * 1000f);
                var cell = RaycastCell(ray);
                if (cell)
                {
                    var p = cell.GridPosition;
                    var moduleSize = m_dragModule.GetSize();
                    switch (m_ship.CanPlace(p.x, p.y, moduleSize.x, moduleSize.y, m_dragModule))
                    {
                        case Ship.ModulePlacement.Valid:
                            // Undo is recorded before any change to the ship, so one undo step
                            // restores the modules a placement clears.
                            m_ship.AddCurrentToUndo();
                            m_ship.PlaceModule(p.x, p.y, m_dragModule, true);
                            break;
                        case Ship.ModulePlacement.BlockedByOthers:
                            m_ship.AddCurrentToUndo();
                            m_ship.ClearModules(p.x, p.y, moduleSize.x, moduleSize.y);
                            m_ship.PlaceModule(p.x, p.y, m_dragModule, true);
                            break;
                        case Ship.ModulePlacement.Invalid:
                            Destroy(m_dragModule.gameObject);
                            break;
                    }
                }
                else
                    Destroy(m_dragModule.gameObject);
            }
        }

        private void HandleDragging()
        {
            m_tap = false;
            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector2 size = m_dragModule.GetSizeVector();
            size.x = (size.x - 1.0f) / 2.0f;
            size.y = (size.y - 1.0f) / 2.0f;

            var ray = new Ray(worldPoint - (Vector3)size, Vector3.forward * 1000f);

            var cell = RaycastCell(ray);
            Vector3 finalPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            if (cell != null)
            {
                // Snapping happens only over cells that take modules. Elsewhere the module follows
                // the pointer freely.
                if (cell.GetModuleFlags() != ModuleFlags.None)
                    finalPosition = cell.transform.position + (Vector3)size;

                var canPlace = m_ship.CanPlace(cell.GridPosition.x, cell.GridPosition.y, m_dragModule.GetSize().x, m_dragModule.GetSize().y, m_dragModule);

                switch (canPlace)
                {
                    case Ship.ModulePlacement.Valid:
                        m_dragModule.SetColor(Color.green);
                        break;
                    case Ship.ModulePlacement.BlockedByOthers:
                        m_dragModule.SetColor(Color.yellow);
                        break;
                    case Ship.ModulePlacement.Invalid:
                        m_dragModule.SetColor(Color.red);
                        break;
                }
            }

            // A fixed z of −1 keeps the dragged module in front of the grid.
            finalPosition.z = -1f;
            m_dragModule.Transform.position = finalPosition;
            NonPersistentSingleton<BuildCamera>.Instance.OnModuleDrag();
        }

        private void HandleMouseDown()
        {
            m_tap = true;
            m_isPanning = false;
            m_mouseDownTimer = 0;
            m_mouseDownPosition = Input.mousePosition;
        }

        public void ButtonDrag(ModuleButton button)
        {
            var flow = BehaviourSingleton<FirstTimeFlow>.Instance.data;
            // While a category is forced, modules outside canUseModules are rejected. A forced tap
            // blocks every drag.
            if(flow.isModuleCategoryForced && !flow.canUseModules.Contains(button.GetModulePrefab().name))
            {
                return;
            }
            if (BehaviourSingleton<FirstTimeFlow>.Instance.ForcedTap) return;

            m_lastModulePrefab = button.GetModulePrefab();
            m_dragModule = button.GetModuleInstance();
            m_dragModule.SetKey(m_lastModulePrefab.name);
            m_isDraggingModule = true;
            // The cells are highlighted now, and HandleMouseUp clears them because the following
            // drag frames turn m_tap off.
            m_ship.HighlightCells(m_dragModule);
            NonPersistentSingleton<BuildCamera>.Instance.OnModuleDragStart(false);
        }

        public bool IsDraggingModule
        {
            get
            {
                return m_isDraggingModule;
            }
        }

        public Ship ship
        {
            set
            {
                m_ship = value;
            }
            get
            {
                return m_ship;
            }
        }

        public Ship Ship
        {
            get
            {
                return m_ship;
            }
        }
    }
}
