/*
 * Holds per-step settings as plain public fields: flags, gain and index numbers, string arrays and
 * callbacks. It has no behaviour or validation, so every value is whatever a caller last assigned.
 */
using System;

public class FlowData
{
    /// <summary>
    /// Booleans start false and numbers start zero until they are assigned.
    /// </summary>
    public bool canDragModulesOut;
    public bool isMainMenuInteractable;
    public bool isMainMenuVisible;
    public bool isBattleButtonInteractable;
    public bool isBuildButtonInteractable;
    public bool isBuyButtonInteractable;
    public bool isTechTreeButtonInteractable;
    public bool isBuySlotButtonsActive;
    public bool isYardSlotButtonsActive;
    public bool isFirstShipBuild;
    public bool isSecondShipBuild;
    public bool fakeBattleResults;
    public int battleHardGain;
    public int battleSoftGain;
    public int battleExpGain;
    public int shipBuildIndex;
    public int[] canBuySlots;
    public string[] canUseModules;

    /// <summary>
    /// Each callback is null until assigned, and += can add several handlers to one.
    /// </summary>
    public Action OnShipBought;
    public Action OnShipBuilt;
    public Action OnEnterYard;
    public Action OnEnterBuy;
    public Action OnEnterBuild;
    public Action OnShipModifyComplete;
    public Action OnBattleEnd;
    public Action OnBattleStart;
    public Action OnEnterTechTree;
    public Action OnTechUnlock;
    public Action OnSlotPurchase;
    public Action<int> OnChangeSlot;
    public Action OnDialogShown;

    /// <summary>
    /// These two arrays start empty, while dialogs, canBuySlots and canUseModules start null.
    /// </summary>
    public string[] helpModuleDrag = new string[0];
    public string[] helpHoldDrag = new string[0];
    public string[] dialogs;

    public int modulesPlaced;
    public bool isModuleCategoryForced;
    public bool isThirdShipBuild;
    public bool specialBattleEnd;
    public bool hintSlotUnlock;
    public bool hideBuildAccept;
    public bool isPracticeButtonVisible;
    public string highlight;
    public bool highlightSlotPurchase;
    public int fakeShipIndex;
    public bool fakeEnemy;
    public float moduleCategoryPosition;
    public bool forceModuleInfoTap;
}
