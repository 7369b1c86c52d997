/*
 * Runs a slide-out panel holding three chest buttons (starter pack, purchased, free offer) and a
 * toggle button. Events from the starter pack, purchase and free-offer services all lead into
 * UpdateToggleButton. It shows the toggle only while at least one chest button is active, then
 * lights the notification sprite if any chest button is interactable. Toggle flips the open flag
 * and tweens the background and the toggle button sideways by the background's width less 20
 * units, swapping the arrow sprite to match.
 */
using System.Collections.Generic;
using DG.Tweening;
using Purchases;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ContainerPanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform                  m_backgroundRectTransform = null;
    /// <summary>
    /// Starts closed, so the first Toggle call opens the panel.
    /// </summary>
    private bool                           m_isOpen                  = false;
    [SerializeField]
    private Sprite                         m_toggleArrowsOpen        = null;
    [SerializeField]
    private Sprite                         m_toggleArrowsClosed      = null;
    [SerializeField]
    private Image                          m_toggleArrows            = null;
    
    [SerializeField]
    private Button _starterPackChestButton = null;
    [SerializeField]
    private Button _purchasedChestButton   = null;
    [SerializeField]
    private Button _freeOfferChestButton   = null;
    
    /// <summary>
    /// Filled by Zenject; Start dereferences all three services, so injection must have run by
    /// then.
    /// </summary>
    [Inject]
    private PurchasesService _purchasesService  = null;
    [Inject]
    private FreeOffers.FreeOffersService _freeOffersService = null;
    [Inject]
    public StarterPackService _starterPackService = null;

    [SerializeField]
    private GameObject toggleButton             = null;
    [SerializeField]
    private GameObject NotificationSprite       = null;

    private void Start()
    {
        // The purchase and free-offer services share the same two handlers, because every event
        // only triggers a recount of the buttons.
        _starterPackService.StarterPacksUpdated += OnStarterPacksUpdated;
        _purchasesService.ChestsAvailable       += OnChestsAvailable;
        _purchasesService.ChestOpened           += OnChestOpened;
        
        _freeOffersService.ChestsAvailable       += OnChestsAvailable;
        _freeOffersService.ChestOpened           += OnChestOpened;
        // Sets the initial toggle and notification state before any event arrives.
        UpdateToggleButton();
    }

    private void OnDestroy()
    {
        // Removes exactly the handlers added in Start, so the services stop calling into a
        // destroyed panel.
        _starterPackService.StarterPacksUpdated -= OnStarterPacksUpdated;
        _purchasesService.ChestsAvailable       -= OnChestsAvailable;
        _purchasesService.ChestOpened           -= OnChestOpened;
        
        _freeOffersService.ChestsAvailable       -= OnChestsAvailable;
        _freeOffersService.ChestOpened           -= OnChestOpened;
    }

    private void UpdateNotification()
    {
        // Checks interactable rather than visibility, so an active but non-interactable chest
        // button leaves the sprite off.
        if (_starterPackChestButton.interactable)
            NotificationSprite.SetActive(true);
        else if (_purchasedChestButton.interactable)
            NotificationSprite.SetActive(true);
        else if (_freeOfferChestButton.interactable)
            NotificationSprite.SetActive(true);
        else
            NotificationSprite.SetActive(false);
    }

    private void OnChestOpened(string str)
    {
        UpdateToggleButton();
    }
    
    private void OnChestsAvailable(List<string> list)
    {
        UpdateToggleButton();
    }
    
    private void OnStarterPacksUpdated()
    {
        UpdateToggleButton();
    }
    private void UpdateToggleButton()
    {
        // isActiveAndEnabled is false when the button's object or a parent is inactive, so the
        // toggle hides only when all three buttons are hidden that way.
        if (!_starterPackChestButton.isActiveAndEnabled && !_purchasedChestButton.isActiveAndEnabled && !_freeOfferChestButton.isActiveAndEnabled)
            toggleButton.gameObject.SetActive(false);
        else
            toggleButton.gameObject.SetActive(true);

        UpdateNotification();
    }

    
    public 	void Toggle()
    {
        m_isOpen = !m_isOpen;
        if(m_isOpen)
        {
            // The target is relative to the current anchored position: with x at 0 and a width of
            // 300, opening moves to x 280 and closing moves back to 0.
            Vector2 toPos = new Vector2( m_backgroundRectTransform.anchoredPosition.x + m_backgroundRectTransform.rect.width - 20f, m_backgroundRectTransform.anchoredPosition.y);
            m_backgroundRectTransform.DOAnchorPos(toPos, 0.5f).Play();
            (toggleButton.transform as RectTransform).DOAnchorPos(toPos, 0.5f).Play();
            m_toggleArrows.sprite = m_toggleArrowsOpen;
        }
        else
        {
            Vector2 toPos = new Vector2( m_backgroundRectTransform.anchoredPosition.x - m_backgroundRectTransform.rect.width + 20f, m_backgroundRectTransform.anchoredPosition.y);
            m_backgroundRectTransform.DOAnchorPos(toPos, 0.5f).Play();
            (toggleButton.transform as RectTransform).DOAnchorPos(toPos, 0.5f).Play();
            m_toggleArrows.sprite = m_toggleArrowsClosed;
        }
    }
}
