/*
 * Runs a scripted first-time tutorial as a state machine over FlowState. Each state owns a
 * FlowData record saying which menu buttons are usable or visible, which slots and modules are
 * allowed, whether battle results are faked, and which dialog keys to show. Other UI code reads
 * the current record through data and calls its Action hooks, and SetCallbacks wires those hooks
 * to the Enter and On methods here, which show the next dialog, move highlights and call SetState
 * to advance. The state and the fake currency, level and experience are kept in Achievements,
 * restored in OnAchievementsLoaded and saved on every SetState. Dialogs go through PopupManager,
 * and prefixed texts become non-blocking popups that HideNonBlocking replaces or closes on the
 * next dialog call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UI.Popup;
using UnityEngine;
using Utils.Localization;

public class FirstTimeFlow : BehaviourSingleton<FirstTimeFlow>
{
    /// <summary>
    /// Prefix markers that converted dialog text may start with. CreateDialog picks a popup prefab
    /// by prefix and strips the marker with a Substring of the marker's length, so a new marker
    /// needs a matching length there.
    /// </summary>
    private const string FLOW_ID_TOP = "[TOP]";
    private const string FLOW_ID_BOTTOM = "[BOTTOM]";
    private const string FLOW_ID_MIDDLE = "[MIDDLE]";
    private const string FLOW_ID_CIGAR = "[CIGAR]";
    private const string FLOW_ID_CIGAR2 = "[CIGAR2]";

    

    /// <summary>
    /// Per-state tutorial settings. The flags are read by other UI code, and the Action fields
    /// start null and are filled by SetCallbacks after load.
    /// </summary>
    public class FlowData
    {
        public int shipBuildIndex = 0;
        public bool canDragModulesOut = false;
        public bool isMainMenuInteractable = false;
        public bool isMainMenuVisible = false;
        public bool isBattleButtonInteractable = false;
        public bool isBuildButtonInteractable = false;
        public bool isBuyButtonInteractable = false;
        public bool isTechTreeButtonInteractable = false;
        public bool isBuySlotButtonsActive = false;
        public bool isYardSlotButtonsActive = false;
        public bool isFirstShipBuild = false;
        public bool isSecondShipBuild = false;
        public bool fakeBattleResults = false;
        public int battleHardGain = 0;
        public int battleSoftGain = 0;
        public int battleExpGain = 0;
        /// <summary>
        /// Buy1 lists slot 0 and Buy2 lists slot 1; Nickname and the later states set it to null.
        /// </summary>
        public int[] canBuySlots = null;
        public string[] canUseModules = null;
        public Action OnShipBought = null;
        public Action OnShipBuilt = null;
        public Action OnEnterYard = null;
        public Action OnEnterBuy = null;
        public Action OnEnterBuild = null;
        public Action OnShipModifyComplete = null;
        public Action OnBattleEnd = null;
        public Action OnBattleStart = null;
        public Action OnEnterTechTree = null;
        public Action OnTechUnlock = null;
        public Action OnSlotPurchase = null;
        public Action<int> OnChangeSlot = null;
        public Action OnDialogShown = null;
        /// <summary>
        /// Keys shown one at a time and in order by ShowDialog, tracked by m_dialogIndex. When this
        /// is null, as in AllDone, ShowDialog with no text creates nothing.
        /// </summary>
        public string[] dialogs = null;
        /// <summary>
        /// helpModuleDrag and helpHoldDrag default to empty arrays rather than null. Build1 and
        /// Build2 fill the first, and Build3 fills the second.
        /// </summary>
        public string[] helpModuleDrag = new string[0];
        public bool isModuleCategoryForced = false;
        public string[] helpHoldDrag = new string[0];
        public int modulesPlaced = 0;
        public bool isThirdShipBuild = false;
        public bool specialBattleEnd = false;
        public bool hintSlotUnlock = false;
        public bool hideBuildAccept = false;
        public bool isPracticeButtonVisible = false;
        public string highlight;
        public bool highlightSlotPurchase = false;
        /// <summary>
        /// Index into m_enemyShips used by GetBattleShip. The three battles use 0, 1 and 2.
        /// </summary>
        public int fakeShipIndex = 0;
        public bool fakeEnemy = false;
        public float moduleCategoryPosition = 0;
        public bool forceModuleInfoTap = false;
    }


    /// <summary>
    /// Declaration order matters. The state is saved as its int value under "ftf" and compared with
    /// &gt; in OnAchievementsLoaded, so reordering or inserting members changes what saved progress
    /// means. AlmostDone is declared after AllDone, so it compares greater.
    /// </summary>
    public enum FlowState
    {
        Buy1,
        Build1,
        Battle1,
        Tech1,
        Build2,
        Battle2,
        Buy2,
        Build3,
        Battle3,
        Nickname,
        AfterFlow,
        AllDone,
        AlmostDone
    }

    private FlowState m_flowState;
    /// <summary>
    /// Holds one entry for each of the 13 FlowState members, so data never misses a key. Callbacks
    /// are added later by SetCallbacks, not here.
    /// </summary>
    private Dictionary<FlowState, FlowData> m_flowDatas = new Dictionary<FlowState, FlowData>()
    {
        {
            FlowState.Buy1, 
        new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = true,
                isBuySlotButtonsActive = false,
                isYardSlotButtonsActive = false,
                isPracticeButtonVisible = false,
                isMainMenuVisible = false,

                canBuySlots = new int[] {0}, 

                highlight = "buyship",

                dialogs = new [] {
                    "%TUTORIAL_1%",
                    "%TUTORIAL_2%"
                }
            }
        },

        {
            FlowState.Build1,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = false,

                hideBuildAccept = true,
                
                isFirstShipBuild = true,

                canDragModulesOut = false,
                
                isModuleCategoryForced = true,
                isPracticeButtonVisible = false,
                
                
                highlight = "buildbutton",

                canUseModules = new string[]
                {
                    "Ballistic1x1"
                },
                
                dialogs = new [] {
                    "%TUTORIAL_3%",
                    "%TUTORIAL_4%",
                    "%TUTORIAL_5%",
                    "%TUTORIAL_6%",
                    "%TUTORIAL_7%",
                    "%TUTORIAL_7_1%",
                    "%TUTORIAL_8%"
                },

                helpModuleDrag = new string[]
                {
                    "Ballistic1x1"
                },
                moduleCategoryPosition = 0,
            }
        },

        {
            FlowState.Battle1,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = false,

                fakeBattleResults = true,
                isPracticeButtonVisible = false,

                battleSoftGain = 1000,
                battleExpGain = 500,

                highlight = "battlebutton",
                
                dialogs = new[]
                {
                    "%TUTORIAL_9%"
                },

                fakeShipIndex = 0,
                fakeEnemy = true,
            }
        },

        {
            FlowState.Tech1,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isTechTreeButtonInteractable = true,
                isPracticeButtonVisible = false,
                
                isMainMenuVisible = true,
                
                highlight = "techtree",

                dialogs = new []
                {
                    "%TUTORIAL_10%",
                    "%TUTORIAL_11%",
                    "%TUTORIAL_12%",
                }
            }
        },

        {
            FlowState.Build2,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,

                isSecondShipBuild = true,

                hideBuildAccept = true,
                isMainMenuVisible = false,

                isPracticeButtonVisible = false,

                canDragModulesOut = false,

                isModuleCategoryForced = true,

                canUseModules = new []
                {
                    "Ballistic1x2"
                },
                
                helpModuleDrag = new string[]
                {
                    "Ballistic1x2"
                },

                highlight = "buildbutton",

                dialogs = new []
                {
                    "%TUTORIAL_13%",
                    "%TUTORIAL_14%",
                    "%TUTORIAL_15%"
                },
                moduleCategoryPosition = 1
            }
        },

        {
            FlowState.Battle2,
            new FlowData
            {
                isPracticeButtonVisible = false,
                
                isMainMenuInteractable = false,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isMainMenuVisible = true,
                isYardSlotButtonsActive = false,
                
                fakeBattleResults = true,
                battleSoftGain = 1900,
                battleExpGain = 500,

                highlight = "battlebutton",

                dialogs = new []
                {
                    "%TUTORIAL_16%",
                    "%TUTORIAL_16_1%"
                },
                
                fakeShipIndex = 1,
                fakeEnemy = true,
            }
        },

        {
            FlowState.Buy2,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = true,
                isBuySlotButtonsActive = true,
                isYardSlotButtonsActive = false,
                isPracticeButtonVisible = false,

                canBuySlots = new []{1},

                highlight = "buyship",

                dialogs = new []
                {
                    "%TUTORIAL_17%",
                    "%TUTORIAL_18%"
                },
            }
        },

        {
            FlowState.Build3,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = false,

                hideBuildAccept = false,
                isThirdShipBuild = true,

                canDragModulesOut = true,
                
                isModuleCategoryForced = false,
                isPracticeButtonVisible = false,
                
                highlight = "buildbutton",

                helpHoldDrag = new string[]{ "Ballistic1x1" },

                dialogs = new []
                {
                    "%TUTORIAL_19%",
                    "%TUTORIAL_20%"
                },
                moduleCategoryPosition = 0,
                forceModuleInfoTap = true
            }
        },

        {
            FlowState.Battle3,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = true,
                
                fakeBattleResults = true,
                battleSoftGain = 1900,
                battleExpGain = 500,
                isPracticeButtonVisible = false,

                specialBattleEnd = true,

                highlight = "battlebutton",

                dialogs = new []
                {
                    "%TUTORIAL_21%"
                },
                
                fakeShipIndex = 2,
                fakeEnemy = true,
            }
        },

        {
            FlowState.Nickname,
            new FlowData
            {
                isMainMenuInteractable = true,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = true,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isMainMenuVisible = true,
                isPracticeButtonVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                hintSlotUnlock = true,
                canDragModulesOut = true,
                highlightSlotPurchase = true,
                hideBuildAccept = false,
                
                dialogs = new []
                { 
                    "%TUTORIAL_22%"
                }
            }
        },
        
        {
            FlowState.AfterFlow,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isMainMenuVisible = false,
                isPracticeButtonVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                hintSlotUnlock = true,
                canDragModulesOut = true,
                highlightSlotPurchase = true,
                hideBuildAccept = false,
                fakeEnemy = false,
                moduleCategoryPosition = 0,
                
                dialogs = new []
                { 
                    "%TUTORIAL_23%",
                    "%TUTORIAL_24%",
                }
            }
        },
        
        {
            FlowState.AlmostDone,
            new FlowData
            {
                isMainMenuInteractable = true,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = true,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isPracticeButtonVisible = true,
                isMainMenuVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                canDragModulesOut = true,
                hideBuildAccept = false,
                fakeEnemy = false,
                moduleCategoryPosition = 0,

                dialogs = new []
                {
                    "%TUTORIAL_25%"
                }
            }
        },
        {
            FlowState.AllDone,
            new FlowData
            {
                isMainMenuInteractable = true,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = true,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isPracticeButtonVisible = true,
                isMainMenuVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                canDragModulesOut = true,
                hideBuildAccept = false,
                fakeEnemy = false,
                moduleCategoryPosition = 0,
            }
        },
    };

    public FlowData data
    {
        // Returns the shared dictionary entry for the current state, so hooks assigned through
        // m_flowDatas are visible here.
        get { return m_flowDatas[m_flowState]; }
    }

    /// <summary>
    /// Position in the current state's dialogs. SetState resets it to 0, and ShowDialog advances it
    /// by one for each dialog taken from the list.
    /// </summary>
    private int m_dialogIndex = 0;

    private int m_fakeSoft = 0;
    private int m_fakeHard = 0;
    private int m_fakeLevel = 1;
    private long m_fakeExperience = 0;
    public List<string> fakeTechs = new List<string>();

    /// <summary>
    /// Cleared when the restored state is AllDone and in ReallyAllDone.
    /// </summary>
    public bool fakeStatistics = false;

    /// <summary>
    /// Each fake property setter writes its value to Achievements and saves at once. Writing the m_
    /// fields directly, as OnAchievementsLoaded and EnterAfterFlow do, changes the value in memory
    /// without storing it.
    /// </summary>
    public int fakeSoft
    {
        get { return m_fakeSoft; }
        set
        {
            m_fakeSoft = value;
            Achievements.Instance.Set("ftf_soft", m_fakeSoft);
            Achievements.Instance.SaveFile();
        }
    }

    public int fakeHard {
        get { return m_fakeHard; }
        set
        {
            m_fakeHard = value;
            Achievements.Instance.Set("ftf_hard", m_fakeHard);
            Achievements.Instance.SaveFile();
        }
    }

    public int fakeLevel
    {
        get { return m_fakeLevel; }
        set
        {
            m_fakeLevel = value;
            Achievements.Instance.Set("ftf_level", m_fakeLevel);
            Achievements.Instance.SaveFile();
        }
    }

    public long fakeExperience
    {
        get { return m_fakeExperience; }
        set
        {
            m_fakeExperience = value;
            // Stored narrowed to int, so only values within int range load back unchanged.
            Achievements.Instance.Set("ftf_exp", (int) m_fakeExperience);
            Achievements.Instance.SaveFile();
        }
    }

    /// <summary>
    /// Serialized ship text assets, indexed by FlowData.fakeShipIndex in GetBattleShip.
    /// </summary>
    [SerializeField] private TextAsset[] m_enemyShips;

    [SerializeField] private TutorialPopup m_popupPrefab;
    [SerializeField] private TutorialPopup m_topPopupPrefab;
    [SerializeField] private TutorialPopup m_bottomPopupPrefab;
    [SerializeField] private TutorialPopup m_middlePopupPrefab;
    [SerializeField] private TutorialPopup m_cigarPopupPrefab;
    [SerializeField] private TutorialPopup m_cigar2PopupPrefab;

    /// <summary>
    /// m_nonBlockingPopup is the popup made by the latest prefixed dialog. m_oldNonBlockingPopup is
    /// its value at the end of the previous HideNonBlocking, which lets a dialog call tell whether
    /// it made a new one.
    /// </summary>
    private TutorialPopup m_nonBlockingPopup;
    private TutorialPopup m_oldNonBlockingPopup;
    private TutorialPopup m_popup;

    /// <summary>
    /// Sent at the end of OnAchievementsLoaded with the restored state, after the callbacks are
    /// wired and the fake values are set.
    /// </summary>
    public class FlowLoadedEvent : EventManager.IEvent
    {
        public FlowState state;
    }

    /// <summary>
    /// Raised by SetState once the new state is saved.
    /// </summary>
    public event Action StateChanged;

    /// <summary>
    /// State names that another version of the tutorial used, mapped onto FlowState.
    /// </summary>
    public static class State
    {
        /// <summary>
        /// Each alias is a compile-time constant equal to a current member, so code that uses these
        /// names acts on the mapped state.
        /// </summary>
        public const FlowState PopupAfterWinFirstBattleIsOpened = FlowState.Tech1;
        public const FlowState MeleeUnlocked = FlowState.AllDone;
        public const FlowState RemovedNoNeed = FlowState.AllDone;
    }

    /// <summary>
    /// Listens for the achievements load, which is where tutorial state is restored. Nothing is
    /// attached when m_isDestroyed is true.
    /// </summary>
    void OnEnable()
    {
        if (!m_isDestroyed)
        {
            EventManager.Attach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
        }
    }

    void OnDisable()
    {
        EventManager.Detach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
    }

    /// <summary>
    /// Restores progress once achievements are available, then wires callbacks and announces the
    /// state. m_flowState must be final before fakeTechs, the fake values and m_canClickHealthGrid
    /// are derived from it. SetCallbacks must run before FlowLoadedEvent is sent, so listeners find
    /// the hooks filled.
    /// </summary>
    void OnAchievementsLoaded(Achievements.AchievementsLoadedEvent e)
    {
        m_flowState = (FlowState) Achievements.Instance.Get("ftf");

        // A player already at level 3 or higher skips the tutorial, whatever state was saved.
        if (Data.PlayerData.Instance.PlayerLevel >= 3)
        {
            m_flowState = FlowState.AllDone;
        }
            
        // These assign the fields directly, so loading does not save them again.
        m_fakeSoft = Achievements.Instance.Get("ftf_soft");
        m_fakeHard = Achievements.Instance.Get("ftf_hard");
        m_fakeLevel = Achievements.Instance.Get("ftf_level");
        m_fakeExperience = Achievements.Instance.Get("ftf_exp");

        // Rebuilds the tech list used during the tutorial. Ballistic1x2 is added for every state
        // after Tech1 in enum order, matching the unlock made during Tech1.
        fakeTechs.Clear();
        fakeTechs.Add("Ballistic1x1");
        fakeTechs.Add("Armor1x1");
        fakeTechs.Add("Reactor1x1");
        fakeTechs.Add("Engine1x1");
        if (m_flowState > FlowState.Tech1) fakeTechs.Add("Ballistic1x2");


        // A stored level of 0 is treated as level 1.
        if (m_fakeLevel == 0) m_fakeLevel = 1;

        // Resuming at Tech1 sets soft to 1000, the same amount as Battle1's battleSoftGain.
        if (m_flowState == FlowState.Tech1)
            m_fakeSoft = 1000;

            // When resuming at a battle state, the saved fake values are replaced with fixed
            // numbers for that point. Battle1 starts from zero at level 1.
            if (m_flowState == FlowState.Battle1)
            {
                m_fakeExperience = 0;
                m_fakeHard = 0;
                m_fakeSoft = 0;
                m_fakeLevel = 1;
            }

            if (m_flowState == FlowState.Battle2)
            {
                m_fakeExperience = 500;
                m_fakeHard = 0;
                m_fakeSoft = 250;
                m_fakeLevel = 1;
            }

            if (m_flowState == FlowState.Battle3)
            {
                m_fakeExperience = 100;
                m_fakeHard = 0;
                m_fakeSoft = 2150;
                m_fakeLevel = 2;
            }

            // AfterFlow and Nickname both get level 2, 4050 soft and 50 hard, the same numbers
            // EnterAfterFlow sets.
            if (m_flowState == FlowState.AfterFlow)
            {
                m_fakeLevel = 2;
                m_fakeSoft = 4050;
                m_fakeHard = 50;

            }
            
            // Fake statistics stay on for every state except AllDone, including AlmostDone.
            fakeStatistics = m_flowState != FlowState.AllDone;
            

        

        // Runs on each load. The hooks are assigned rather than added to, so repeated loads do not
        // stack them.
        SetCallbacks();

        // Resuming at Nickname sends the player straight back to the NamePrompt scene, as
        // EnterAfterFlow does on first arrival.
        if (m_flowState == FlowState.Nickname)
        {
            m_fakeLevel = 2;
            m_fakeSoft = 4050;
            m_fakeHard = 50;

            

            UI.Doors.Instance.CloseAndChangeScene("NamePrompt");
        }

        // Attaches the half-health listener that EnterBattle2 attaches on the normal path, so the
        // health tutorial can still fire when resuming in Battle2.
        if (m_flowState == FlowState.Battle2)
        {
            EventManager.Attach<UI.ModuleLostHalfHealth>(EnterHGTutorial);
        }

        // Health clicks are on only for states after Battle2 in enum order. Before that they stay
        // off until EnterHGTutorial enables them.
        m_canClickHealthGrid = m_flowState > FlowState.Battle2;
			

        EventManager.Send(new FlowLoadedEvent {state = m_flowState});
    }

    /// <summary>
    /// Binds each state's hooks to the methods that move the flow forward. The chain runs Buy1,
    /// Build1, Battle1, Tech1, Build2, Battle2, Buy2, Build3, Battle3 and then Nickname. A separate
    /// chain runs AfterFlow, AlmostDone and then AllDone, and no hook here leads from Nickname to
    /// AfterFlow.
    /// </summary>
    void SetCallbacks()
    {
        m_flowDatas[FlowState.Buy1].OnShipBought = EnterBuild1;
        m_flowDatas[FlowState.Buy1].OnEnterBuy = EnterBuy1;
        
        m_flowDatas[FlowState.Buy1].OnEnterYard  = ShowDialog;

        
        m_flowDatas[FlowState.Build1].OnEnterYard = ShowDialog;

        // Once the ship is modified, the module UI is locked so the player can only accept the
        // build, the state's last dialog shows and the accept button is highlighted.
        m_flowDatas[FlowState.Build1].OnShipModifyComplete = () =>
        {
            NonPersistentSingleton<UI.ModuleUIHandler>.Instance.Locked = true;
            // Jumps to the last dialog and skips any not yet shown. Build1 has seven keys, so the
            // index becomes 6 and %TUTORIAL_8% is shown.
            m_dialogIndex = data.dialogs.Length - 1;
            ShowDialogHighlightAccept();
        };

        m_flowDatas[FlowState.Build1].OnShipBuilt = EnterBattle1;
        m_flowDatas[FlowState.Build1].OnEnterBuild = OnEnterBuild1;

        m_flowDatas[FlowState.Battle1].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Battle1].OnBattleEnd = EnterTech1;
        m_flowDatas[FlowState.Battle1].OnBattleStart = HideDialog;

        m_flowDatas[FlowState.Tech1].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Tech1].OnEnterTechTree = OnEnterTechTree;
        m_flowDatas[FlowState.Tech1].OnTechUnlock = OnTechUnlocked;

        m_flowDatas[FlowState.Build2].OnEnterYard = OnBuild2EnterYard;
        m_flowDatas[FlowState.Build2].OnEnterBuild = OnBuild2EnterBuild;
        // Unlike Build1, this does not move the index, so it shows whichever Build2 dialog is
        // next.
        m_flowDatas[FlowState.Build2].OnShipModifyComplete = () =>
        {
            NonPersistentSingleton<UI.ModuleUIHandler>.Instance.Locked = true;
            ShowDialogHighlightAccept();
        };
        m_flowDatas[FlowState.Build2].OnShipBuilt = EnterBattle2;

        m_flowDatas[FlowState.Battle2].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Battle2].OnBattleEnd = EnterBuy2;
        m_flowDatas[FlowState.Battle2].OnBattleStart = HideDialog;

        m_flowDatas[FlowState.Buy2].OnShipBought = EnterBuild3;
        m_flowDatas[FlowState.Buy2].OnEnterBuy = OnEnterBuy2;
        
        m_flowDatas[FlowState.Buy2].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Buy2].OnChangeSlot = OnBuy2SlotChanged;

        m_flowDatas[FlowState.Build3].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Build3].OnEnterBuild = OnEnterBuild3;
        m_flowDatas[FlowState.Build3].OnShipBuilt = EnterBattle3;
        m_flowDatas[FlowState.Build3].OnShipModifyComplete = () => { NonPersistentSingleton<UI.ModuleUIHandler>.Instance.Locked = true; ShowDialogHighlightAccept(); };

        m_flowDatas[FlowState.Battle3].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Battle3].OnBattleEnd = EnterAfterFlow;
        m_flowDatas[FlowState.Battle3].OnBattleStart = HideDialog;

        m_flowDatas[FlowState.AfterFlow].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.AfterFlow].OnChangeSlot = OnAfterFlowSlotChanged;
        m_flowDatas[FlowState.AfterFlow].OnSlotPurchase = EnterAllDone;

        // AlmostDone ends on the next yard entry rather than on a player action.
        m_flowDatas[FlowState.AlmostDone].OnEnterYard = ReallyAllDone;
    }

    /// <summary>
    /// Shows the pending AlmostDone dialog before switching state. SetState resets m_dialogIndex
    /// and AllDone has no dialogs, so calling it first would show nothing.
    /// </summary>
    private void ReallyAllDone()
    {
        fakeStatistics = false;

        ShowDialog();
        
        SetState(FlowState.AllDone);
    }

    /// <summary>
    /// Reacts only to slot 1. Arrows and swipe are turned off so the player stays on that slot
    /// while the next AfterFlow dialog shows.
    /// </summary>
    private void OnAfterFlowSlotChanged(int slot)
    {
        if (slot == 1)
        {
            NonPersistentSingleton<UI.ShipyardUI>.Instance.DisableSlotArrows();
            NonPersistentSingleton<UI.ShipyardUI>.Instance.swipeDisabled = true;
            ShowDialog();
        }
    }

    /// <summary>
    /// Shows the next dialog and, once the index has passed the last one, moves to AfterFlow. With
    /// two dialogs, the second call brings the index to 2 and switches the state.
    /// </summary>
    void ShowLastDialogs()
    {
        ShowDialog();
        if (m_dialogIndex >= m_flowDatas[m_flowState].dialogs.Count())
        {
            SetState(FlowState.AfterFlow);
        }
    }

    void ShowDialogHighlightAccept()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightBuildAccept();
    }

    /// <summary>
    /// Closes only the tracked prefixed popup. Blocking popups from CreateDialog's other branches
    /// are not tracked, so this does not reach them.
    /// </summary>
    public void HideDialog()
    {
        if (m_nonBlockingPopup != null)
        {
            m_nonBlockingPopup.Close();
        }
    }

    void OnEnterBuild3()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightNothing();
    }

    /// <summary>
    /// Once the player moves to slot 1, the slot Buy2 allows through canBuySlots, the buy button is
    /// highlighted and moving away is blocked.
    /// </summary>
    void OnBuy2SlotChanged(int slot)
    {
        if (slot == 1)
        {
            FTFHighlighter.Instance.HighlightBuyButton();
            NonPersistentSingleton<UI.ShipyardUI>.Instance.DisableSlotArrows();
            NonPersistentSingleton<UI.ShipyardUI>.Instance.swipeDisabled = true;
        }
    }

    void OnEnterBuy2()
    {
        FTFHighlighter.Instance.HighlightBuyButton();
        ShowDialog();
    }

    void OnEnterBuild1()
    {
        // Registers the start time when the first build screen opens, before its dialog shows.
        Achievements.Instance.RegisterStartTime();
        ShowDialog();
        FTFHighlighter.Instance.HighlightNothing();
    }

    void EnterBuy1()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightBuyButton();
        TrackerManager.Instance.SendEvent(TrackEventName.TE_TutotialEnterBuy1, "Tutotial", "EnterBuy1");
    }

    void OnBuild2EnterBuild()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightNothing();
        TrackerManager.Instance.SendEvent(TrackEventName.TE_TutotialEnterBuild2, "Tutotial", "EnterBuild2");
    }

    void OnBuild2EnterYard()
    {
        FTFHighlighter.Instance.HighlightBuildButton();
        ShowDialog();
        // Leaves only the shipyard usable from the player menu while Build2 waits for the build
        // screen.
        NonPersistentSingleton<UI.PlayerMenu>.Instance.DisableShipyardInteractable();
    }

    void OnEnterTechTree()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightTechUnlock();

    }

    void EnterBattle3()
    {
        FTFHighlighter.Instance.HighlightBattleButton();
        SetState(FlowState.Battle3);
    }

    void EnterAllDone()
    {
        SetState(FlowState.AlmostDone);
    }

    /// <summary>
    /// Called when the Battle3 battle ends. It sets the nickname-step fake values without saving
    /// them through the properties, records Nickname rather than AfterFlow, then leaves for the
    /// NamePrompt scene.
    /// </summary>
    void EnterAfterFlow()
    {
        m_fakeLevel = 2;
        m_fakeSoft = 4050;
        m_fakeHard = 50;
        SetState(FlowState.Nickname);
        UI.Doors.Instance.CloseAndChangeScene("NamePrompt");
    }

    void EnterBuild3()
    {
        SetState(FlowState.Build3);
    }

    void EnterBuy2()
    {
        SetState(FlowState.Buy2);
        TrackerManager.Instance.SendEvent(TrackEventName.TE_TutotialEnterBuy2, "Tutotial", "EnterBuy2");
    }

    void EnterBattle2()
    {
        FTFHighlighter.Instance.HighlightBattleButton();

        SetState(FlowState.Battle2);
        // Listens for a module losing half its health in this battle. EnterHGTutorial detaches
        // itself, so it runs once.
        EventManager.Attach<UI.ModuleLostHalfHealth>(EnterHGTutorial);
        TrackerManager.Instance.SendEvent(TrackEventName.TE_TutotialEnterBattle2, "Tutotial", "EnterBattle2");
    }
    
    /// <summary>
    /// Pauses the battle and scales the drag hint at the centre of the health meter. It then
    /// enables health clicks and marks the tutorial active, so TryExitHGTutorial can resume.
    /// Detaching first stops later half-health events from pausing the battle again.
    /// </summary>
    public void EnterHGTutorial(UI.ModuleLostHalfHealth e)
    {
        BattleManager.Instance.PauseBattle();
        EventManager.Detach<UI.ModuleLostHalfHealth>(EnterHGTutorial);
        var healthPos = NonPersistentSingleton<UI.BattleHealthMeter>.Instance.GetComponent<RectTransform>().GetCenter();
        NonPersistentSingleton<HelpModuleDrag>.Instance.ScaleAtPosition(healthPos,false);
        m_canClickHealthGrid = true;
        m_inHGTutorial = true;
        ShowDialog();
    }

    private bool m_canClickHealthGrid = false;
    private bool m_inHGTutorial = false;

    public bool CanClickHealth
    {
        get { return m_canClickHealthGrid; }
    }

    /// <summary>
    /// Does nothing unless EnterHGTutorial set the flag, so extra calls do not reach
    /// ContinueBattle. Clearing the flag first makes the resume happen once.
    /// </summary>
    public void TryExitHGTutorial()
    {
        if (m_inHGTutorial)
        {
            m_inHGTutorial = false;
            BattleManager.Instance.ContinueBattle();
            HideDialog();
        }
    }

    /// <summary>
    /// Shows the next Tech1 dialog before SetState(Build2) resets the index. If entering the yard
    /// and entering the tech tree each showed one, this is %TUTORIAL_12%.
    /// </summary>
    void OnTechUnlocked()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightShipyardButton();
        NonPersistentSingleton<UI.PlayerMenu>.Instance.OnlyShipyardInteractable();
        SetState(FlowState.Build2);
    }

    void EnterTech1()
    {
        SetState(FlowState.Tech1);
        TrackerManager.Instance.SendEvent(TrackEventName.TE_TutotialEnterTech1, "Tutotial", "EnterTech1");

    }

    void EnterBattle1()
    {
        SetState(FlowState.Battle1);
        TrackerManager.Instance.SendEvent(TrackEventName.TE_TutotialEnterBattle1, "Tutotial", "EnterBattle1");

    }

    public void ShowDialog()
    {
        ShowDialog(null);
    }

    /// <summary>
    /// An explicit string is shown as given and leaves m_dialogIndex unchanged. Otherwise the
    /// state's next dialog is shown and the index advances. When neither applies nothing is
    /// created, but HideNonBlocking still runs, so an extra call closes a prefixed popup left by
    /// the previous dialog.
    /// </summary>
    public void ShowDialog(string str, bool localized = false)
    {
        if (!string.IsNullOrEmpty(str))
        {
            CreateDialog(str, localized);
        }
        else if (data.dialogs != null && data.dialogs.Length > m_dialogIndex)
        {
            CreateDialog(data.dialogs[m_dialogIndex], localized);

            m_dialogIndex++;
        }

        HideNonBlocking();
    }

    void CreateDialog(string str, bool localized = false)
    {
        // Unless the text is marked as already localized, the key is converted first, so prefixes
        // are matched against the converted text.
        string processed = localized ? str : Localizer.Instance.Convert(str, new object[0]);

        // The prefix is stripped by position: [TOP] is 5 characters, [BOTTOM], [MIDDLE] and
        // [CIGAR2] are 8, and [CIGAR] is 7. [CIGAR] does not match [CIGAR2] text, because their
        // seventh characters differ.
        if (processed.StartsWith(FLOW_ID_TOP, StringComparison.Ordinal))
        {
            ShowNonBlocking(m_topPopupPrefab, processed.Substring(5));
        }
        else if (processed.StartsWith(FLOW_ID_BOTTOM, StringComparison.Ordinal))
        {
            ShowNonBlocking(m_bottomPopupPrefab, processed.Substring(8));
        }
        else if (processed.StartsWith(FLOW_ID_MIDDLE, StringComparison.Ordinal))
        {
            ShowNonBlocking(m_middlePopupPrefab, processed.Substring(8));
        }
        else if (processed.StartsWith(FLOW_ID_CIGAR, StringComparison.Ordinal))
        {
            // Cigar popups and the default popup go straight to PopupManager and are not stored in
            // the non-blocking fields.
            var popup = GameObject.Instantiate(m_cigarPopupPrefab);
            popup.text = processed.Substring(7);

            PopupManager.Instance.ShowCustomPopup(popup);
        }
        else if (processed.StartsWith(FLOW_ID_CIGAR2, StringComparison.Ordinal))
        {
            var popup = GameObject.Instantiate(m_cigar2PopupPrefab);
            popup.text = processed.Substring(8);

            PopupManager.Instance.ShowCustomPopup(popup);
        }
        else
        {
            var popup = GameObject.Instantiate(m_popupPrefab);
            popup.text = processed;
            PopupManager.Instance.ShowCustomPopup(popup);
        }
    }

    /// <summary>
    /// Decides what happens to the previous prefixed popup after a dialog call. If no new one was
    /// made, the old one is still current and is closed. If a new one from the same prefab replaced
    /// it, the old one is destroyed outright, and the new one gets dontAnimate set and AnimateText
    /// called. If the new one came from another prefab, the old one is closed normally. For
    /// example, [TOP] followed by [TOP] keeps one top box with new text, while [TOP] followed by a
    /// plain dialog closes the top box.
    /// </summary>
    void HideNonBlocking()
    {
        if (m_oldNonBlockingPopup != null)
        {
            if (m_oldNonBlockingPopup == m_nonBlockingPopup)
            {
                m_nonBlockingPopup.Close();
                m_nonBlockingPopup = null;
            }
            else
            {
                if (m_oldNonBlockingPopup != null && m_oldNonBlockingPopup.name == m_nonBlockingPopup.name)
                {
                    m_nonBlockingPopup.dontAnimate = true;
                    m_nonBlockingPopup.AnimateText();

                    GameObject.Destroy(m_oldNonBlockingPopup.gameObject);
                }
                else if (m_oldNonBlockingPopup != null)
                {
                    m_oldNonBlockingPopup.Close();
                }
            }
        }

        // Remembering the current popup here is what lets the next call tell a fresh popup from a
        // leftover.
        m_oldNonBlockingPopup = m_nonBlockingPopup;
    }

    void ShowNonBlocking(TutorialPopup prefab, string text)
    {
        m_nonBlockingPopup = GameObject.Instantiate(prefab);

        // Copies the prefab name so HideNonBlocking can match two popups from the same prefab;
        // Unity's Instantiate would otherwise add a "(Clone)" suffix.
        m_nonBlockingPopup.name = prefab.name;
        m_nonBlockingPopup.text = text;
        PopupManager.Instance.ShowCustomPopup(m_nonBlockingPopup);
    }

    void EnterBuild1()
    {
        SetState(FlowState.Build1);
        TrackerManager.Instance.SendEvent(TrackEventName.TE_TutotialEnterBuild1, "Tutotial", "EnterBuild1");
    }

    /// <summary>
    /// Entering a state always starts its dialogs from the first. The state is saved and uploaded
    /// before StateChanged and FlowStateChangedEvent fire, so handlers read the new data. Any
    /// dialog that belongs to the old state must be shown before this is called.
    /// </summary>
    public void SetState(FlowState newState)
    {
        Debug.Log("FIRST TIME FLOW STATE CHANGED : " + Enum.GetName(typeof(FlowState), newState));
        m_dialogIndex = 0;
        m_flowState = newState;
        Achievements.Instance.Set("ftf", (int) m_flowState);
        Achievements.Instance.SaveFile();
        Achievements.Instance.UploadFile();
        AnalyticsManager.Instance.TrackTutorial(newState);

        if (newState == FlowState.AllDone)
        {
            TrackerManager.Instance.SendEvent(TrackEventName.TE_TutorialFinish);
        }

        StateChanged?.Invoke();
        EventManager.Send(new FlowStateChangedEvent(newState));
    }

    public FlowState GetCurrentState()
    {
        return m_flowState;
    }

    /// <summary>
    /// Returns the ship text for the current state's fakeShipIndex. States that do not set it use
    /// 0.
    /// </summary>
    internal string GetBattleShip()
    {
        return m_enemyShips[data.fakeShipIndex].text;
    }

    /// <summary>
    /// Shows the next dialog and places the tap hint on the first empty cell of the first Ship
    /// found, so it expects a ship with at least one empty cell.
    /// </summary>
    public void ShowTapHint()
    {
        ShowDialog();
        var emptyCells = FindObjectOfType<Ship>().GetEmptyCells();
        NonPersistentSingleton<HelpModuleDrag>.Instance.ScaleAtPosition(emptyCells[0].gameObject.transform.position,true);
    }

    public bool ForcedTap = false;
}
