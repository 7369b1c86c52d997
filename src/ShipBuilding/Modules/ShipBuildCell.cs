/*
 * Draws one grid cell in the ship editor with three sprite renderers (base, half and border),
 * colored from the cell's module-type flags and animated with DOTween. UpdateGraphics sets the
 * resting colors and stores them in _originalColor and _halfOriginalColor. Clear, HighlightRed and
 * CancelHighlight return to those stored colors, so UpdateGraphics has to have run for them to
 * restore the right look. SelectHighlight tints the cell for the module being dragged, with fixed
 * slots during the first two tutorial builds, and CancelHighlight undoes it. Most paths kill the
 * renderers' running tweens before starting new ones, so an earlier fade cannot overwrite the new
 * color.
 */
using UnityEngine;
using DG.Tweening;

namespace ShipBuilding.Modules
{
    public class ShipBuildCell : ShipCell
    {
        [SerializeField]
        private Color m_internalColor;
        [SerializeField]
        private Color m_externalColor;
        [SerializeField]
        private Color m_engineColor;
        [SerializeField]
        private Color m_canPlaceColor;
        [SerializeField]
        private Color m_canPlaceOccupiedColor;
        [SerializeField]
        private Color m_cannotPlaceColor;
        [SerializeField]
        private Color m_occupiedColor;
        [SerializeField]
        private GameObject m_modHighlight;
        [SerializeField]
        private GameObject m_modDim;

        [SerializeField]
        private SpriteRenderer m_baseSpriteRenderer;
        [SerializeField]
        private SpriteRenderer m_halfSpriteRenderer;
        [SerializeField]
        private SpriteRenderer m_borderSpriteRenderer;

        [SerializeField]
        private float m_colorFadeTime = .15f;
        [SerializeField]
        private float m_colorFadeDelay = .3f;
        /// <summary>
        /// Used by the placement flash in SetModule: occupied color to white over 0.4 s, then back
        /// over another 0.4 s.
        /// </summary>
        private Ease _gridFlashEase = Ease.Linear;
        private float _gridFlashDuration = .4f;

        private Color _originalColor;
        private Color _halfOriginalColor;

        /// <summary>
        /// Must be set through ForceRenderersOn before Start or UpdateGraphics runs, or a cell with
        /// no type flags gets its renderers disabled.
        /// </summary>
        private bool _forceRenderersOn;
        
        /// <summary>
        /// Lets SelectHighlight ignore repeated calls for the same module instead of restarting its
        /// fades, and CancelHighlight resets it to null.
        /// </summary>
        private Module _lastHighlightedModule;

        private void Start()
        {
            if (m_moduleTypeFlags == ModuleTypes.None && !_forceRenderersOn)
            {
                m_baseSpriteRenderer.enabled = false;
                m_halfSpriteRenderer.enabled = false;
                m_borderSpriteRenderer.enabled = false;
            }
        }

        public void ForceRenderersOn()
        {
            _forceRenderersOn = true;
        }

        public override void SetModule(Module m, bool isRoot = false)
        {
            base.SetModule(m, isRoot);
            
            // Killing by renderer stops any highlight or earlier flash on that target before the
            // flash starts.
            DOTween.Kill(m_baseSpriteRenderer);
            DOTween.Kill(m_halfSpriteRenderer);

            m_baseSpriteRenderer.color = m_occupiedColor;
            m_halfSpriteRenderer.color = m_occupiedColor;
            Color newColor = new Color(1f,1f,1f,1f);

            m_baseSpriteRenderer.DOColor(newColor, _gridFlashDuration).SetEase(_gridFlashEase).Play();
            // Only the half tween carries the callback, and because both tweens share one
            // duration, that single callback fades both renderers back.
            m_halfSpriteRenderer.DOColor(newColor, _gridFlashDuration).SetEase(_gridFlashEase).OnComplete(OnFlashMaxComplete).Play();
        }

        private void OnFlashMaxComplete()
        {
            m_baseSpriteRenderer.DOColor(m_occupiedColor, _gridFlashDuration).SetEase(_gridFlashEase).Play();
            m_halfSpriteRenderer.DOColor(m_occupiedColor, _gridFlashDuration).SetEase(_gridFlashEase).Play();
        }

        public override void Clear()
        {
            base.Clear();

            DOTween.Kill(m_baseSpriteRenderer);
            DOTween.Kill(m_halfSpriteRenderer);

            // Restores the colors recorded by the last UpdateGraphics, or transparent black if it
            // never ran.
            m_baseSpriteRenderer.color = _originalColor;
            m_halfSpriteRenderer.color = _halfOriginalColor;
        }

        public override void UpdateGraphics()
        {
            base.UpdateGraphics();

            m_modHighlight.SetActive(showHighlight);
            m_modDim.SetActive(showDim);

            if (m_moduleTypeFlags == ModuleTypes.None && !_forceRenderersOn)
            {
                m_baseSpriteRenderer.enabled = false;
                m_halfSpriteRenderer.enabled = false;
                m_borderSpriteRenderer.enabled = false;
            }
            else
            {
                m_baseSpriteRenderer.enabled = true;
                m_halfSpriteRenderer.enabled = true;
                m_borderSpriteRenderer.enabled = true;
            }
            

            // Both colors start fully transparent, so a cell without flags ends up invisible even
            // when its renderers are enabled.
            Color baseColor = new Color(0f,0f,0f,0f);
            Color halfColor = new Color(0f,0f,0f,0f);

            // Internal takes priority over Engine, and Engine over Weapon, for the base color, and
            // the half color is set only alongside Internal: Internal|Weapon gives
            // internal/external, while Engine|Weapon without Internal gives an engine base and a
            // transparent half.
            if (m_moduleTypeFlags > ModuleTypes.None)
            {
                if ((m_moduleTypeFlags & ModuleTypes.Internal) > 0)
                {
                    baseColor = m_internalColor;

                    if ((m_moduleTypeFlags & ModuleTypes.Weapon) > 0)
                    {
                        halfColor = m_externalColor;
                    }
                    else if ((m_moduleTypeFlags & ModuleTypes.Engine) > 0)
                    {
                        halfColor = m_engineColor;
                    }
                }
                else if ((m_moduleTypeFlags & ModuleTypes.Engine) > 0)
                {
                    baseColor = m_engineColor;
                }
                else if ((m_moduleTypeFlags & ModuleTypes.Weapon) > 0)
                {
                    baseColor = m_externalColor;
                }
            }

             m_baseSpriteRenderer.color = baseColor;
             m_halfSpriteRenderer.color = halfColor;

            _originalColor = m_baseSpriteRenderer.color; 
            
            // For a single cell, the half's restore color is the base color, so restoring paints
            // both renderers in one color.
            if (isDualCell)
                _halfOriginalColor = m_halfSpriteRenderer.color;
            else
                _halfOriginalColor = m_baseSpriteRenderer.color;
        }

        /// <summary>
        /// m is dereferenced before any null check, so callers must pass a module; it can be null
        /// only after the early return for a repeated module.
        /// </summary>
        public void SelectHighlight(Module m)
        {
            if (m == _lastHighlightedModule)
                return;
            
            var moduleType = m.moduleType;

            DOTween.Kill(m_baseSpriteRenderer);
            DOTween.Kill(m_halfSpriteRenderer);
            // The tutorial data overrides the normal placement rules for the first and second
            // builds.
            var firstTimeFlowData = BehaviourSingleton<FirstTimeFlow>.Instance.data;

            // first ship highlight logic
            if (firstTimeFlowData.isFirstShipBuild)
            {
                // if highlight is over another module, can't place there
                if (!IsEmpty())
                {
                    HighlightCannotPlace();
                    _lastHighlightedModule = m;
                    return;
                }
                
                // Each allowed name is checked against fixed slots: Ballistic1x1 at (1,2) or
                // (1,3), Reactor1x1 at (1,1), Engine1x1 at (1,0), Armor1x1 at (1,4), (0,1) or
                // (2,1). A name that does not match its slot starts a cannot-place fade, and the
                // type of m is not consulted.
                foreach (string canUseMod in firstTimeFlowData.canUseModules)
                {
                    if (canUseMod == "Ballistic1x1" && GridPosition.x == 1 && (GridPosition.y == 2 || GridPosition.y == 3))
                        HighlightCanPlace();
                    else if (canUseMod == "Reactor1x1" && GridPosition.x == 1 && GridPosition.y == 1)
                        HighlightCanPlace();
                    else if (canUseMod == "Engine1x1" && GridPosition.x == 1 && GridPosition.y == 0)
                        HighlightCanPlace();
                    else if (canUseMod == "Armor1x1" && ((GridPosition.x == 1 && GridPosition.y == 4) || (GridPosition.x == 0 && GridPosition.y == 1) || (GridPosition.x == 2 && GridPosition.y == 1)))
                        HighlightCanPlace();
                    else
                        HighlightCannotPlace();
                }
                
                _lastHighlightedModule = m;
            }
            else if (firstTimeFlowData.isSecondShipBuild)
            {
                // During the second build, slots (1,2) and (1,3) show as occupied when
                // Ballistic1x2 is allowed, and every other case shows cannot-place.
                foreach (string mod in firstTimeFlowData.canUseModules)
                {
                    // highlight occupied -- so you can't remove it, but know its there
                    if (mod == "Ballistic1x2" && GridPosition.x == 1 && (GridPosition.y == 2 || GridPosition.y == 3))
                        HighlightOccupied();
                    else
                        HighlightCannotPlace();
                }
                
                _lastHighlightedModule = m;
            }
            else
            {
                
                // Cells with no type flags get no new tint in normal building, so after the kill
                // they keep whatever color they had reached.
                if (m_moduleTypeFlags != ModuleTypes.None)
                {
                    // CanPlaceType decides placement, and a placeable cell that already holds a
                    // module gets the occupied-but-placeable tint instead of the plain one.
                    if (CanPlaceType(moduleType))
                        if (m_module)
                            HighlightOccupied();
                        else
                            HighlightCanPlace();
                    else
                        HighlightCannotPlace();
                }
                
                _lastHighlightedModule = m;
            }
        }

        private void HighlightOccupied()
        {
            // With the defaults, each highlight waits 0.3 s and then fades over 0.15 s.
            m_baseSpriteRenderer.DOColor(m_canPlaceOccupiedColor, m_colorFadeTime).SetDelay(m_colorFadeDelay).SetEase(Ease.Linear).Play();
            m_halfSpriteRenderer.DOColor(m_canPlaceOccupiedColor, m_colorFadeTime).SetDelay(m_colorFadeDelay).SetEase(Ease.Linear).Play();
        }

        private void HighlightCannotPlace()
        {
            m_baseSpriteRenderer.DOColor(m_cannotPlaceColor, m_colorFadeTime).SetDelay(m_colorFadeDelay).SetEase(Ease.Linear).Play();
            // The half renderer fades to transparent, so only the base shows the refusal color.
            m_halfSpriteRenderer.DOColor(new Color(0f,0f,0f,0f), m_colorFadeTime).SetDelay(m_colorFadeDelay).SetEase(Ease.Linear).Play();
        }

        private void HighlightCanPlace()
        {
            
            m_baseSpriteRenderer.DOColor(m_canPlaceColor, m_colorFadeTime).SetDelay(m_colorFadeDelay).SetEase(Ease.Linear).Play();
            m_halfSpriteRenderer.DOColor(m_canPlaceColor, m_colorFadeTime).SetDelay(m_colorFadeDelay).SetEase(Ease.Linear).Play();
        }

        public void HighlightRed()
        {
            // With the default fade time, flashTime is 0.45 s: each loop turns red and back in 0.9
            // s, and two loops take 1.8 s after the 0.3 s delay. Running tweens are not killed
            // first.
            float flashTime = m_colorFadeTime*3f;
            DOTween.Sequence()
            .Insert(0,
                m_baseSpriteRenderer.DOColor(Color.red, flashTime).SetEase(Ease.Linear)
            )
            .Insert(0,
                m_halfSpriteRenderer.DOColor(Color.red, flashTime).SetEase(Ease.Linear)
            )
            .Insert(flashTime,
                m_baseSpriteRenderer.DOColor(_originalColor, flashTime).SetEase(Ease.Linear)
            )
            .Insert(flashTime,
                m_halfSpriteRenderer.DOColor(_halfOriginalColor, flashTime).SetEase(Ease.Linear)
            )
            .SetLoops(2, LoopType.Restart)
            .SetDelay(m_colorFadeDelay)
            .Play();
        }

        public void CancelHighlight()
        {
            _lastHighlightedModule = null;
            
            DOTween.Kill(m_baseSpriteRenderer);
            DOTween.Kill(m_halfSpriteRenderer);
            
            // An occupied cell returns to the occupied color, and an empty one returns to the
            // resting colors saved by UpdateGraphics.
            if (m_module)
            {
                m_baseSpriteRenderer.DOColor(m_occupiedColor, m_colorFadeTime).Play();
                m_halfSpriteRenderer.DOColor(m_occupiedColor, m_colorFadeTime).Play();
            }
            else
            {
                m_baseSpriteRenderer.DOColor(_originalColor, m_colorFadeTime).Play();
                m_halfSpriteRenderer.DOColor(_halfOriginalColor, m_colorFadeTime).Play();
            }
        }
    }
}
