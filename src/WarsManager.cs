/*
 * Runs the player's side of a state-by-state war map: picking an owned state, buying soldiers into
 * it, moving soldiers to a neighbouring owned state or attacking a neighbour, animating the march
 * and the battle, and handing states between the player and the enemy commanders. A state's owner
 * is its parent Transform in _countries: index 0 is the player, and index i is run by
 * _warCommandersList[i - 1], so most methods branch on the parent and pass enemy work to that
 * commander. The player's soldiers live in _stateSoldierDictionary as pooled soldier packs, and
 * shared transferring packs carry soldiers during animations. SaveFound or SaveNotFound has to run
 * before play, and the Get* methods turn the current state into index-based data that SaveFound
 * reads back. Each HandleYearEvents call refreshes soldier moves, counts down captured military
 * bases and clears the battle history lines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using RTLTMPro;
using System;

public class WarsManager : MonoBehaviour
{
    /// <summary>
    /// When set, soldiers get a second move each year: WakeUpSoldiers fills twoMoveAvailable,
    /// transfers carry it along, and MagicSaddleActivate shows the second energy counter. A loaded
    /// save overrides the inspector value.
    /// </summary>
    [SerializeField]
    private bool _magicalSaddle;
    [SerializeField]
    [Header("Prefabs")]
    private GameObject _soldierPrefab;
    [SerializeField]
    [Header("Geography")]
    private Transform _map;
    /// <summary>
    /// Owner Transforms; a state's parent among these is its owner. Element 0 is the player and
    /// element i (i &gt;= 1) belongs to _warCommandersList[i - 1], which is why every enemy lookup
    /// subtracts one from the country index.
    /// </summary>
    [SerializeField]
    private List<Transform> _countries;
    /// <summary>
    /// Our states that touch another owner. KingIsDead draws the states to give away from this
    /// list, and LostThisState and ConqueredState keep it current.
    /// </summary>
    [SerializeField]
    private List<StateButton> _borderStates = new();
    /// <summary>
    /// Our extreme states in map-local space: [0] rightmost, [1] leftmost, [2] topmost, [3]
    /// bottommost. LookCenter frames the camera on them and UpdateFarthestStates widens them on
    /// each conquest.
    /// </summary>
    [SerializeField]
    private RectTransform[] _farthestStates = new RectTransform[4];
    [SerializeField]
    private List<EnemyWarCommander> _warCommandersList;
    /// <summary>
    /// Count of states we own, raised by ConqueredState and lowered when LostThisState takes one of
    /// ours; KingIsDead uses it to size the loss.
    /// </summary>
    [SerializeField]
    private short _numberOfOurStates = 1;
    [SerializeField]
    private short _totalNumberOFStates = 317;
    /// <summary>
    /// States where soldiers can be bought; StateSelected shows the buy panel only on these. It
    /// starts with bases of every owner, and InitializeMilitaryBases hands the enemy ones to their
    /// commanders so that only ours remain.
    /// </summary>
    [SerializeField]
    private List<StateButton> _militaryBase;
    /// <summary>
    /// Extra war progress markers are created under this state, and InitMap leaves it under its
    /// scene parent while the tutorial is on.
    /// </summary>
    [SerializeField]
    private StateButton _camelot;
    /// <summary>
    /// Order matters, because ConqueredState derives the event number from a state's index in this
    /// array.
    /// </summary>
    [SerializeField]
    private StateButton[] _specialStates = new StateButton[1];
    [SerializeField]
    [Header("Objects Parents")]
    private Transform _soldierBox;
    [SerializeField]
    private Transform _soldierNumTextBox;
    [SerializeField]
    private Transform _borderRoot;
    [SerializeField]
    [Header("Map Tool")]
    private RectTransform _mapTool;
    [SerializeField]
    private GameObject _mapToolPlus;
    [SerializeField]
    private GameObject _mapToolConfirm;
    [SerializeField]
    private GameObject _mapToolTape;
    [SerializeField]
    private RectTransform _buttonsParent;
    /// <summary>
    /// Template for battle history lines; spare lines wait in _deactiveLineHelpers and are reused
    /// before a new one is instantiated.
    /// </summary>
    [SerializeField]
    private Image _prefabLineHelper;
    [SerializeField]
    private Transform _enemyLineHelperBox;
    [SerializeField]
    private Transform _ourLineHelperBox;
    /// <summary>
    /// Arrow drawn between attacker and target. Its color comes from _arrowColors: [0] for a move
    /// inside our own country, [1] for a move into another owner's state.
    /// </summary>
    [SerializeField]
    private Image _arrow;
    /// <summary>
    /// One inactive marker is taken per battle, and a copy of element 0 is made when all are busy,
    /// so element 0 has to be assigned.
    /// </summary>
    [SerializeField]
    private List<Image> _warProgressImage = new List<Image>();
    [SerializeField]
    [Header("UI")]
    private RectTransform _soldierStatus;
    [SerializeField]
    private RTLTextMeshPro _twoEnergyText;
    [SerializeField]
    private RTLTextMeshPro _oneEnergyText;
    [SerializeField]
    private RTLTextMeshPro _zzzText;
    [SerializeField]
    private GameObject _wrongStateSelectedText;
    [SerializeField]
    private RectTransform _armyPartyMoverEffect;
    [SerializeField]
    private Image[] _armyPartyScalerEffect = new Image[2];
    [SerializeField]
    private GameObject _twoEnergyDoublePoint;
    [SerializeField]
    private Image[] _twoEnergyIcon = new Image[2];
    [SerializeField]
    [Header("Pre-Made Soldiers")]
    private List<StateButton> _preMadeSoldierStates;
    [SerializeField]
    private List<byte> _preMadeSoldierNum;
    [SerializeField]
    [Header("Art")]
    private Color[] _warImageColors = new Color[7];
    [SerializeField]
    private Sprite[] _deadSoldierSprites = new Sprite[5];
    [SerializeField]
    private Color[] _arrowColors = new Color[2];
    [SerializeField]
    private Sprite[] _soldierSprites = new Sprite[2];
    /// <summary>
    /// Frames played in order by CollapsingSoldierAnimation, which reads indexes 0 to 7 directly.
    /// </summary>
    [SerializeField]
    private Sprite[] _soldierBreakingSprites = new Sprite[8];
    [SerializeField]
    [Header("Shaders")]
    private Material _whiteOutlineMaterial;
    [SerializeField]
    private AudioClip _stoneCollapsingSFX;
    [Header("Neighbor Highlight")]
    [Tooltip("Seconds for ONE crossfade between the two colors (A->B or B->A), shared by EVERY highlighted state - one shader-global value (see LowLightNeighbors/ShowLineHelpers), not a per-state setting, so there's exactly one place to tune and nothing can drift out of sync.")]
    [SerializeField] private float _neighborHighlightTransitionDuration = 1.0f;
    [Tooltip("Seconds to sit fully at each color, once the crossfade above reaches it, before starting the next crossfade. Same shared shader-global convention as the duration above.")]
    [SerializeField] private float _neighborHighlightHoldDuration = 0.5f;
    /// <summary>
    /// Cached property IDs for the two shader-global highlight timings, so setting them needs no
    /// string lookup each time.
    /// </summary>
    private static readonly int HighlightTransitionDurationShaderId = Shader.PropertyToID("_HighlightTransitionDuration");
    private static readonly int HighlightHoldDurationShaderId = Shader.PropertyToID("_HighlightHoldDuration");
    [SerializeField]
    [Header("Audios")]
    private AudioClip[] _draggingStoneSFX = new AudioClip[3];
    [SerializeField]
    [Tooltip("Battle cry played once, at the start of the march, alongside the dragging-stone SFX - only when the player attacks a state that actually has defenders (2+ soldiers dispatched - see _loneSoldierBattleCrySFX for exactly 1). Banded by CardManager.GetArmyValue() via AudioManager.PlaySFXFromBand: element 0 = highest army band, last element = lowest. Any number of bands works, they split the 0-1 range evenly to match. Each band is itself a pool - put as many clips in it as you want, one is picked at random (never the same one twice in a row) so it doesn't get repetitive.")]
    private AudioClipPool[] _battleCrySFX;
    [SerializeField]
    [Tooltip("Same banding as _battleCrySFX above (independent band count - doesn't have to match), used instead of it when exactly 1 soldier is dispatched into a defended state.")]
    private AudioClipPool[] _loneSoldierBattleCrySFX;
    private const float SCALE = 1000f;
    /// <summary>
    /// Index into _draggingStoneSFX for the march sound. It starts at 0 and this class never
    /// changes it, so element 0 is the clip played.
    /// </summary>
    private int _draggingStoneIndex = 0;
    private bool _isStateSelectedBefore = false;
    /// <summary>
    /// Our soldiers per owned state. A state has an entry only while it holds at least one soldier:
    /// MakeASoldierPacket adds it and RemoveSoldierFromState removes it at zero, so ContainsKey
    /// doubles as a "has soldiers" test.
    /// </summary>
    private Dictionary<StateButton, SoldierPackWM> _stateSoldierDictionary = new();
    /// <summary>
    /// Soldier Images whose prefab instances are idle; DequeueSoldierFromPool reuses these before
    /// instantiating a new prefab under _soldierBox.
    /// </summary>
    private Queue<Image> _soldiersPool = new Queue<Image>();
    private Queue<TextMeshProUGUI> _soldiersNumberTextQueue = new Queue<TextMeshProUGUI>();
    /// <summary>
    /// Captured bases still counting down before they can be used. _newMilitaryBasesTimers and
    /// _newMilitaryBasesTimersNumber are parallel to this list, so every add or remove has to touch
    /// all three at the same index.
    /// </summary>
    private List<StateButton> _newMilitaryBases = new();
    private List<RTLTextMeshPro> _newMilitaryBasesTimers = new List<RTLTextMeshPro>();
    private List<byte> _newMilitaryBasesTimersNumber = new List<byte>();
    /// <summary>
    /// Current selection: the owned state tapped first, then the neighbour chosen as target.
    /// ResetTool clears both, and WarAnimation copies them at its start because the next selection
    /// reuses these fields while it runs.
    /// </summary>
    private StateButton _attackerStateButton;
    private StateButton _targetStateButton;
    private bool _isRightHand = true;
    private bool _isTempNewSoldier = false;
    StateButton _tempAttackerStateButton;
    StateButton _tempTargetStateButton;
    int _targetCountryIndex;
    /// <summary>
    /// Cleared by WorldMapChanged(true) during a hand drag so that the tap ending the drag is
    /// ignored; StateSelected sets it back on that dropped tap, and PremissinTrue also restores it.
    /// </summary>
    private bool _permissionToSelectOneTime = true;
    public bool PermissionToSelectOneTime
    {
        get
        {
            return _permissionToSelectOneTime;
        }
    }
    /// <summary>
    /// Outlines put into a pulse by LowLightNeighbors and stopped together by HighLightNeighbors.
    /// </summary>
    private List<StateInnerOutline> _highlightedNeighborOutlines = new List<StateInnerOutline>();
    /// <summary>
    /// Single instance set in Awake; a second WarsManager destroys its own GameObject.
    /// </summary>
    public static WarsManager instance;
    /// <summary>
    /// Year number to action, looked up by HandleYearEvents; InitializeYearActions creates it
    /// empty.
    /// </summary>
    Dictionary<int, Action> _yearActions;
    /// <summary>
    /// Country Transform to its index in _countries, built by InitializeCountryTransformToNum.
    /// Every owner lookup goes through it, so it has to exist before any soldier is added, removed
    /// or saved.
    /// </summary>
    Dictionary<Transform, byte> _countryTransformToByteDictionary;
    /// <summary>
    /// Every state, gathered in Awake in scene order. A state's index here is its saved ID, so the
    /// scene's state order has to match the one a save was written with.
    /// </summary>
    List<StateButton> _stateButtonsList;
    /// <summary>
    /// Owner index per state ID, the form the save keeps; GetStatesParentNumber refreshes it from
    /// the current parents.
    /// </summary>
    List<byte> _statesParentByte;
    /// <summary>
    /// Battle history since the last year change, split by whose state was hit. Each record keeps
    /// its line plus enough owner data to redraw the previous owner or save it.
    /// </summary>
    private List<BattleHistoryRecord> _ourActiveLineHelpers = new List<BattleHistoryRecord>();
    private List<BattleHistoryRecord> _enemyActiveLineHelpers = new List<BattleHistoryRecord>();
    private List<Image> _deactiveLineHelpers = new List<Image>();
    /// <summary>
    /// Packs whose moves WakeUpSoldiers refills. A pack is added each time soldiers are added to
    /// it, and the list is emptied at a year change only once the war has begun.
    /// </summary>
    private List<SoldierPackWM> _inactiveSoldierPacks = new List<SoldierPackWM>();
    /// <summary>
    /// Battle numbers worked out by SendSoldiers and copied by WarAnimation. On a win the "our"
    /// value is our dead and the "enemy" value is defenders who retreat; on a loss the "enemy"
    /// value is defenders killed and the "our" value is attackers who retreat.
    /// </summary>
    byte _numberAttackerSoldiers;
    byte _soldiersInTargetState;
    byte _enemyWinDeadLostRetretedSoldiers;
    byte _ourWinDeadLostRetretedSoldiers;
    /// <summary>
    /// True when SendSoldiers decided the attack wins.
    /// </summary>
    bool _winOrLost;
    /// <summary>
    /// Set once the right-hand layouts are captured, so later calls mirror from that snapshot
    /// rather than from a layout that is already mirrored.
    /// </summary>
    private bool _handLayoutCaptured;
    private HandLayout _arcsRightLayout;
    private HandLayout _buttonsRightLayout;
    float _warAnimationImageAngle;
    private List<StateInnerOutline> _ourHighlightedBattleStates = new List<StateInnerOutline>();
    private List<StateInnerOutline> _enemyHighlightedBattleStates = new List<StateInnerOutline>();
    /// <summary>
    /// Groups whose direct children get their x scale flipped back when the panel is mirrored, so
    /// their contents do not read backwards.
    /// </summary>
    [SerializeField]
    private RectTransform[] _keepUnmirrored = new RectTransform[0];
    private bool _isWarBegins = false;
    /// <summary>
    /// Counts won attacks; read through GetConqueredStates or the property and reset by
    /// SetConqueredStatesToZero.
    /// </summary>
    private int _conqueredStatesInThisKing = 0;
    float _armyValue;
    /// <summary>
    /// Alpha of 0.3 subtracted from the destination state's color while a transfer is under way and
    /// added back when it lands.
    /// </summary>
    Color _tempColor;
    TextMeshProUGUI _tempSoldiersNumText;
    StateButton _retreatedToState;
    /// <summary>
    /// Longer-lived gate set through PremissionToSelectLifeTime; while it is false, StateSelected
    /// only restores the one-time flag.
    /// </summary>
    private bool _premissionToSelectLifeTime = true;
    /// <summary>
    /// Canvas size times 0.9, used by LookCenter so framed states keep a margin.
    /// </summary>
    private Vector2 _screenSize;
    private bool _tutorial = true;
    int textureWidth = 2048;
    int textureHeight = 2048;
    Texture2D maskTexture;
    List<StateButton> _aEnemyStatesList = new List<StateButton>();
    private List<StateButton> _dividedStatesList = new List<StateButton>();
    /// <summary>
    /// Shared packs that carry soldiers during an animation; a pack is free when its parent
    /// GameObject is inactive. Three are made at start and PrepareTransferingPack adds more on
    /// demand.
    /// </summary>
    List<SoldierPackWM> _transferingSoldierPack = new List<SoldierPackWM>();
    /// <summary>
    /// Transferring pack used to preview a soldier bought into a state that has none yet, or -1;
    /// ConfirmSoldier and ResetTool hide it.
    /// </summary>
    private int _indexOfBoughtTransferingSoldierPack = -1;
    private int _indexOfResetToolTransfeingSoldierPack = -1;
    private float _soldierBuyingPrice;

    /// <summary>
    /// Collects every StateButton under each country before InitMap reparents any of them, so the
    /// list order, and with it every state ID, comes from the scene.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }
        _stateButtonsList = new List<StateButton>();
        foreach (Transform country in _countries)
        {
            if (country.GetComponentsInChildren<StateButton>() != null)
            {
                _stateButtonsList.AddRange(country.GetComponentsInChildren<StateButton>());
            }
        }
        // Sized to the state count and filled with zeros, so every state maps to country 0 until a
        // save or GetStatesParentNumber replaces the values.
        _statesParentByte = new List<byte>(new byte[_stateButtonsList.Count]);
        _tempColor = new Color(0, 0, 0, 0.3f);
        // Pushes the inspector timings to the shader globals at start; LowLightNeighbors pushes
        // them again on each selection.
        Shader.SetGlobalFloat(HighlightTransitionDurationShaderId, _neighborHighlightTransitionDuration);
        Shader.SetGlobalFloat(HighlightHoldDurationShaderId, _neighborHighlightHoldDuration);
    }

    /// <summary>
    /// Restores a saved game. Order matters: the country lookup and transferring packs come first,
    /// InitMap reparents states to their saved owners before any soldier is added
    /// (AddSoldierToState routes by parent), and battle history loads last so successful lines take
    /// the loaded owners' colors.
    /// </summary>
    public void      SaveFound(PlayerData.DataWarsManager dcm)
    {
        InitializeYearActions();
        InitializeCountryTransformToNum();
        InitializeTransferingSoldierPacket(3);

        _magicalSaddle = dcm.magicalSaddle;
        MagicSaddleActivate();
        _numberOfOurStates = dcm.numberOfOurStates;
        _isRightHand = dcm.isRightHand;
        _conqueredStatesInThisKing = dcm.conqueredStatesInThisKing;
        _statesParentByte = dcm.statesParentNumberList;
        _tutorial = dcm.tutorial;
        InitMap(dcm.statesParentNumberList);

        // Saved soldiers are grouped by count: each key is a soldier count and its list holds
        // state IDs, ours and enemy alike. For example {3: [12, 40]} puts 3 soldiers in states 12
        // and 40, each routed to whoever owns it now.
        foreach (byte soldierNum in dcm.soldierNumTOStateIDListDictionary.Keys)
        {
            foreach (short statesID in dcm.soldierNumTOStateIDListDictionary[soldierNum])
            {
                AddSoldierToState(_stateButtonsList[statesID], soldierNum);
            }
        }
        // Four IDs, in the order rightmost, leftmost, topmost, bottommost.
        for (short i = 0; i < 4; i++)
        {
            _farthestStates[i] = _stateButtonsList[dcm.farthestStates[i]].GetComponent<RectTransform>();
        }
        _borderStates = new List<StateButton>();
        for(int i = 0; i < dcm.ourBorderStates.Count; i++)
        {
            _borderStates.Add(_stateButtonsList[dcm.ourBorderStates[i]]);
        }
        // Rebuilds each commander's border lists and planned wars from IDs; saved entry n belongs
        // to _warCommandersList[n]. A null saved border list becomes an empty list so later lists
        // stay at the same position j.
        for (int n = 0; n < _warCommandersList.Count; n++)
        {
            List<List<StateButton>> _inBorders = new List<List<StateButton>>();
            int j = 0;
            foreach (List<short> borders in dcm.enemyBorderStates[n])
            {
                _inBorders.Add(new List<StateButton>());
                if (borders != null)
                {
                    foreach (short stateId in borders)
                    {
                        _inBorders[j].Add(_stateButtonsList[stateId]);
                    }
                }
                j++;
            }
            _warCommandersList[n].SetInBorders(_inBorders);
            List<List<StateButton>> _warSides = new List<List<StateButton>>();
            // Each planned war is saved as an ID pair: [0] the commander's own state and [1] the
            // state it fights, as GetEnemyWarSides writes them.
            for(int i = 0; i < dcm.enemyWarSides[n].Count; i++)
            {
                _warSides.Add(new List<StateButton>());
                _warSides[i].Add(_stateButtonsList[dcm.enemyWarSides[n][i][0]]);
                _warSides[i].Add(_stateButtonsList[dcm.enemyWarSides[n][i][1]]);
            }
            _warCommandersList[n].SetWarSides(_warSides);
        }
        // Gives the restored soldiers their moves, because AddSoldierToState above queued each
        // pack in _inactiveSoldierPacks.
        WakeUpSoldiers();
        _screenSize = WorldMap.instance.GetCanvasSize();
        _screenSize *= 0.9f;
        // Closes the map tool, soldier status and the map's parent so the game starts with nothing
        // selected.
        _mapToolTape.SetActive(false);
        _mapToolPlus.transform.parent.gameObject.SetActive(false);
        _mapTool.gameObject.SetActive(false);
        _soldierStatus.gameObject.SetActive(false);
        _map.parent.gameObject.SetActive(false);
        ApplyHandLayout();
        // Runs after InitMap so each base's parent is its loaded owner when enemy bases are handed
        // to their commanders.
        InitializeMilitaryBases();
        LoadBattleHistory(dcm.ourBattleHistory, true);
        LoadBattleHistory(dcm.enemyBattleHistory, false);
    }
    /// <summary>
    /// New game: the same setup as SaveFound, except soldiers come from the pre-made lists, states
    /// keep their scene owners and there is no history to load.
    /// </summary>
    public void      SaveNotFound()
    {
        InitializeYearActions();
        InitializeCountryTransformToNum();
        InitializeTransferingSoldierPacket(3);
        InitializeSoldiers();
        WakeUpSoldiers();
        MagicSaddleActivate();
        _screenSize = WorldMap.instance.GetCanvasSize();
        _screenSize *= 0.9f;
        _mapToolTape.SetActive(false);
        _mapToolPlus.transform.parent.gameObject.SetActive(false);
        _mapTool.gameObject.SetActive(false);
        _soldierStatus.gameObject.SetActive(false);
        Debug.Log("        _map.parent.gameObject.SetActive(false);\n");
        _map.parent.gameObject.SetActive(false);
        ApplyHandLayout();
        InitializeMilitaryBases();
    }
    void              InitializeYearActions()
    {
        Debug.Log("Initialize Year Actions");
        _yearActions = new();
    }
    void              InitializeCountryTransformToNum()
    {
        _countryTransformToByteDictionary = new Dictionary<Transform, byte>();
        for(byte b = 0; b < _countries.Count; b++)
        {
            _countryTransformToByteDictionary.Add(_countries[b], b);
        }
    }
    /// <summary>
    /// Makes count hidden transferring packs from the soldier pool. Each pack's number text is
    /// found among its prefab's children, and the prefab is hidden so PrepareTransferingPack treats
    /// it as free.
    /// </summary>
    void              InitializeTransferingSoldierPacket(int count)
    {
        for(int i = 0; i < count; i++)
        {
            _transferingSoldierPack.Add(new());
            _transferingSoldierPack[_transferingSoldierPack.Count - 1].image = DequeueSoldierFromPool();
            _transferingSoldierPack[_transferingSoldierPack.Count - 1].numText = _transferingSoldierPack[_transferingSoldierPack.Count - 1].image.transform.parent.GetComponentInChildren<TextMeshProUGUI>();
            _transferingSoldierPack[_transferingSoldierPack.Count - 1].image.transform.parent.gameObject.SetActive(false);
        }
    }
    void              InitializeSoldiers()
    {
        for (int i = 0; i < _preMadeSoldierStates.Count; i++)
        {
            AddSoldierToState(_preMadeSoldierStates[i], _preMadeSoldierNum[i]);
        }
    }
    /// <summary>
    /// Walks backwards because bases not owned by us are removed inside the loop. Each enemy base
    /// goes to the commander of its parent country (index - 1), leaving _militaryBase with our
    /// bases only.
    /// </summary>
    void              InitializeMilitaryBases()
    {
        for (int i = _militaryBase.Count-1; i >= 0; i--)
        {
            if (_militaryBase[i].transform.parent == _countries[0])
            {
                continue;
            }
            _warCommandersList[_countryTransformToByteDictionary[_militaryBase[i].transform.parent] - 1].AddMilitaryBase(_militaryBase[i], true);
            _militaryBase.RemoveAt(i);
        }
    }
    /// <summary>
    /// Recomputes each state's owner index from its current parent and returns the field itself, so
    /// a later call overwrites the values an earlier caller holds.
    /// </summary>
    public List<byte> GetStatesParentNumber()
    {
        for (int i = 0; i < _stateButtonsList.Count; i++)
        {
            _statesParentByte[i] = _countryTransformToByteDictionary[_stateButtonsList[i].transform.parent];
        }
        return _statesParentByte;
    }
    /// <summary>
    /// Refills moves on every queued pack: every soldier gets a first move, and with the saddle
    /// also a second one. Example: a pack of 6 gets oneMoveAvailaible 6 and twoMoveAvailable 6 with
    /// the saddle, 6 and 0 without; the zzz marker is hidden in both cases.
    /// </summary>
    void              WakeUpSoldiers()
    {
        if (_magicalSaddle)
        {
            foreach (SoldierPackWM soldierPack in _inactiveSoldierPacks)
            {
                soldierPack.oneMoveAvailaible = soldierPack.countt;
                soldierPack.twoMoveAvailable = soldierPack.countt;
                soldierPack.zzz.SetActive(false);
            }
        }
        else
        {
            foreach (SoldierPackWM soldierPack in _inactiveSoldierPacks)
            {
                soldierPack.oneMoveAvailaible = soldierPack.countt;
                soldierPack.twoMoveAvailable = 0;
                soldierPack.zzz.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tap handler for states. A tap ending a map drag is dropped. With an attacker that holds
    /// soldiers, a tap on its neighbour sets the target and opens the tape for choosing how many to
    /// send. Any other tap moves the camera to the state, and an owned state becomes the new
    /// attacker while any other state resets the tool.
    /// </summary>
    public void StateSelected(StateButton statesData)
    {
        Debug.Log("_permissionToSelect: " + _permissionToSelectOneTime);
        if (_permissionToSelectOneTime && _premissionToSelectLifeTime)
        {
            // Once a target is chosen, further taps do nothing until ResetTool or SendSoldiers
            // clears it.
            if (_targetStateButton != null)
            {
                return;
            }
            // The neighbour can be ours (a move) or another owner's (an attack).
            if (_attackerStateButton != null && _attackerStateButton.neighborStates.Contains(statesData) && _stateSoldierDictionary.ContainsKey(_attackerStateButton))
            {
                Debug.Log("War || Transition");
                Debug.Log("Attacker: " + _attackerStateButton);
                //Wars or Transition
                _targetStateButton = statesData;
                _arrow.gameObject.SetActive(true);
                // The arrow sits halfway between the states and points from attacker to target:
                // atan2 of attacker minus target gives the reverse direction's angle, and the
                // extra 90 degrees turns the sprite's vertical axis onto it.
                _arrow.transform.position = (_attackerStateButton.transform.position + _targetStateButton.transform.position) / 2;
                float actorStatesDistance = Vector3.Distance(_attackerStateButton.transform.position, _targetStateButton.transform.position);
                float rectTransDist = Vector3.Distance(_attackerStateButton.stateImage.rectTransform.localPosition, _targetStateButton.stateImage.rectTransform.localPosition);
                // Scale grows with distance measured in arrow heights and is clamped to 0.45-0.75.
                // Example: a distance of 0.25 heights gives 4.4 * 0.25 - 0.1 = 1.0, clamped to
                // 0.75.
                _arrow.transform.localScale = (Vector3.one * Mathf.Clamp(4.4f * Vector3.Distance(_attackerStateButton.transform.position, _targetStateButton.transform.position) / _arrow.rectTransform.rect.height - 0.1f, 0.45f, 0.75f));
                _arrow.transform.eulerAngles = new Vector3(0, 0, (Mathf.Atan2(_attackerStateButton.transform.position.y - _targetStateButton.transform.position.y, _attackerStateButton.transform.position.x - _targetStateButton.transform.position.x) * 180 / Mathf.PI) + 90f);
                if (_targetStateButton.transform.parent == _attackerStateButton.transform.parent)
                {
                    _arrow.color = _arrowColors[0];
                }
                else
                {
                    _arrow.color = _arrowColors[1];
                }
                _mapTool.gameObject.SetActive(true);
                _mapToolPlus.transform.parent.gameObject.SetActive(true);
                _mapToolTape.SetActive(true);
                _mapToolPlus.SetActive(false);
                _mapToolConfirm.SetActive(true);
                TapeController.instance.enabled = true;
                // The tape's maximum is the attacker's soldiers that still have a move, not its
                // total.
                TapeController.instance.SetSoldierNum(_stateSoldierDictionary[_attackerStateButton].oneMoveAvailaible);
            }
            else
            {
                WorldMap.instance.WatchPosition(statesData.transform.position, 2.2f);
                if (statesData.transform.parent == _countries[0])
                {
                    // Tapping the current attacker again only recentres the camera.
                    if (_attackerStateButton != statesData)
                    {
                        Debug.Log("First: " + statesData);
                        ResetTool();
                        _attackerStateButton = statesData;
                        LowLightNeighbors();
                        _soldierStatus.gameObject.SetActive(true);
                        _mapTool.gameObject.SetActive(true);
                        SoldierStatueUIUpdater();
                        // Only our military bases show the buy panel, and its plus button is
                        // hidden once the state holds 10 soldiers.
                        if (_militaryBase.Contains(statesData))
                        {
                            Debug.Log("_militaryBase");
                            _mapTool.gameObject.SetActive(true);
                            _mapToolPlus.transform.parent.gameObject.SetActive(true);
                            if (_stateSoldierDictionary.ContainsKey(statesData))
                            {
                                if (_stateSoldierDictionary[statesData].countt < 10)
                                {
                                    _mapToolPlus.gameObject.SetActive(true);
                                }
                                else
                                {
                                    _mapToolPlus.SetActive(false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    ResetTool();
                }
            }
        }
        else
        {
            // The dropped tap re-arms the one-time permission, so one tap is ignored per drag.
            _permissionToSelectOneTime = true;
        }
    }
    /// <summary>
    /// Splits the attacker's soldiers into three counters: twoMoveAvailable for the two-energy text
    /// (written only with the saddle), oneMoveAvailaible minus that for one energy, and the rest as
    /// sleeping. Example: 10 soldiers with 7 first moves and 3 second moves show 3, 4 and 3.
    /// </summary>
    void              SoldierStatueUIUpdater()
    {
        if (_stateSoldierDictionary.ContainsKey(_attackerStateButton))
        {
            Debug.Log("SoldierStatueUIUpdater Yessssssssss");
            Debug.Log("_stateSoldierDictionary[_attackerStateButton].countt: " + _stateSoldierDictionary[_attackerStateButton].countt);
            Debug.Log("_stateSoldierDictionary[_attackerStateButton].oneMoveAvailaible: " + _stateSoldierDictionary[_attackerStateButton].oneMoveAvailaible);
            if (_magicalSaddle)
            {
                _twoEnergyText.text = (_stateSoldierDictionary[_attackerStateButton].twoMoveAvailable).ToString();
            }
            _oneEnergyText.text = (_stateSoldierDictionary[_attackerStateButton].oneMoveAvailaible - _stateSoldierDictionary[_attackerStateButton].twoMoveAvailable).ToString();
            _zzzText.text = (_stateSoldierDictionary[_attackerStateButton].countt - _stateSoldierDictionary[_attackerStateButton].oneMoveAvailaible).ToString();
        }
        else
        {
            Debug.Log("SoldierStatueUIUpdater Noooooooo");
            _twoEnergyText.text = "0";
            _oneEnergyText.text = "0";
            _zzzText.text = "0";
        }
    }
    /// <summary>
    /// Starts a pulse from white to the country's neighbour highlight color on each neighbour of
    /// the attacker and records it so HighLightNeighbors can stop it. Neighbours without a
    /// StateInnerOutline, or whose country has no PuzzleShapeOutline, are skipped.
    /// </summary>
    void              LowLightNeighbors()
    {
        // The crossfade timing of every highlighted outline comes from these two shader globals.
        Shader.SetGlobalFloat(HighlightTransitionDurationShaderId, _neighborHighlightTransitionDuration);
        Shader.SetGlobalFloat(HighlightHoldDurationShaderId, _neighborHighlightHoldDuration);
        _attackerStateButton.transform.SetSiblingIndex(-1);
        for (int i = 0; i < _attackerStateButton.neighborStates.Count; i++)
        {
            StateButton neighbor = _attackerStateButton.neighborStates[i];
            StateInnerOutline innerController = neighbor.GetComponent<StateInnerOutline>();
            PuzzleShapeOutline outlineController = neighbor.transform.parent.GetComponent<PuzzleShapeOutline>();
            if (innerController == null || outlineController == null)
            {
                continue;
            }
            innerController.SetColorPulse(Color.white, outlineController.neighborHighlightColor, null, outlineController.neighborHighlightColor, false);
            _highlightedNeighborOutlines.Add(innerController);
        }
    }

    /// <summary>
    /// Stops the pulses started by LowLightNeighbors; destroyed outlines are skipped, and the list
    /// is emptied so the next selection starts clean.
    /// </summary>
    public void HighLightNeighbors()
    {
        foreach (StateInnerOutline highlightedOutline in _highlightedNeighborOutlines)
        {
            if (highlightedOutline != null)
            {
                highlightedOutline.ClearColorPulse();
            }
        }
        _highlightedNeighborOutlines.Clear();
    }

    #region UPDATE
    /// <summary>
    /// Carries out the tape choice from the current attacker to the current target. A target we own
    /// gets a TransferAnimation; any other target gets a battle whose result is settled here,
    /// before any animation, and stored in fields that WarAnimation copies. The dispatched soldiers
    /// leave the sender at the end.
    /// </summary>
    public void SendSoldiers(byte dispatchSoldiers)
    {
        if (_attackerStateButton == null || _attackerStateButton.transform.parent != _countries[0])
        {
            return;
        }
        // The army value feeds the battle formulas below; the worked examples use 0.5.
        _armyValue = CardManager.instance.GetArmyValue();
        // The moving pack shows the sender's sprite, so it faces the same way as the pack it left.
        Sprite transferinfSoldierSprite = GetSoldierPack(_attackerStateButton).image.sprite;
        // Removed after the march starts, so the march pack still reads the sender's second moves.
        StateButton senderState = _attackerStateButton;
        _numberAttackerSoldiers = dispatchSoldiers;
        if (_targetStateButton.transform.parent == _countries[0])
        {
            StartCoroutine(TransferAnimation( _targetStateButton, _attackerStateButton, false, dispatchSoldiers, -1, transferinfSoldierSprite));
        }
        else
        {
            Debug.Log("WAR!!");
            _soldiersInTargetState = GetSoldiersNumberInState(_targetStateButton);
            Debug.Log("_soldiersInTargetState" + _soldiersInTargetState);
            // Win rule: defenders weighted by (2 - armyValue) must be fewer than the attackers.
            // Example: 4 defenders at 0.5 weigh 6, so 7 attackers win and 6 lose.
            if (_soldiersInTargetState *  (2 - 1f * _armyValue)< _numberAttackerSoldiers)
            {
                _winOrLost = true;
                _conqueredStatesInThisKing += 1;
                Debug.Log("We Win");
                // Our dead on a win are defenders times (2 - 1.5 * armyValue), truncated by the
                // byte cast: 4 defenders at 0.5 cost 5 attackers. Defenders who try to retreat are
                // defenders times (1 - armyValue), here 2.
                _ourWinDeadLostRetretedSoldiers = (byte)(_soldiersInTargetState * (2 - 1.5f * _armyValue));
                Debug.Log("_ourWinDeadLostRetretedSoldiers: " + _ourWinDeadLostRetretedSoldiers);
                _enemyWinDeadLostRetretedSoldiers = 0;
                byte retreatSoldiersNum = (byte)(_soldiersInTargetState * (1 - _armyValue));
                Debug.Log("float of Number of Soldiers who retreated: " + _soldiersInTargetState * (1 - _armyValue));
                // Retreaters go to the first same-owner neighbour holding fewer than 30 soldiers,
                // capped by its free room: 2 retreaters and a neighbour with 29 move 1. With no
                // such neighbour the retreat count stays 0 and every defender falls in
                // WarAnimation.
                if(retreatSoldiersNum > 0)
                {
                    Debug.Log("Some Enemy Soldiers Want to Retreat");
                    foreach (StateButton item in _targetStateButton.neighborStates)
                    {
                        if(item.transform.parent == _targetStateButton.transform.parent)
                        {
                            int number = GetSoldiersNumberInState(item);
                            if (number < 30)
                            {
                                Debug.Log("They Retreated to " + item);
                                _enemyWinDeadLostRetretedSoldiers = (byte)System.Math.Min(30 - number, retreatSoldiersNum);
                                _retreatedToState = item;
                                break;
                            }
                        }
                    }
                }
                _armyValue -= 0.05f;
            }
            else
            {
                Debug.Log("We Lost");
                _winOrLost = false;
                // On a loss, defenders killed are attackers times armyValue and our retreaters
                // half that, both truncated: 6 attackers at 0.5 kill 3 defenders and 1 attacker
                // retreats, so 5 die.
                _enemyWinDeadLostRetretedSoldiers = (byte)(_numberAttackerSoldiers * _armyValue);
                _ourWinDeadLostRetretedSoldiers = (byte)(_numberAttackerSoldiers * _armyValue / 2);
                Debug.Log("byte of Number of Our Soldiers who retreated: " + _ourWinDeadLostRetretedSoldiers);
                Debug.Log("byte of Number of Enemy Soldiers who died: " + _enemyWinDeadLostRetretedSoldiers);
                _retreatedToState = _attackerStateButton;
            }
            // A started coroutine runs up to its first yield at once, so WarAnimation's
            // PrepareTransferingPack reads the sender's soldiers before RemoveSoldierFromState
            // below takes them.
            StartCoroutine(WarAnimation(_stateSoldierDictionary.ContainsKey(_attackerStateButton), dispatchSoldiers, transferinfSoldierSprite));
        }
        RemoveSoldierFromState(senderState, dispatchSoldiers);
    }
    /// <summary>
    /// Takes the first transferring pack whose parent is inactive, or adds one, and places it at
    /// the origin with the given count. For our packs with the saddle, up to the origin's
    /// twoMoveAvailable soldiers keep a move after arrival: sending 5 from a state with 2 second
    /// moves lands 2 ready soldiers. That case needs originState in _stateSoldierDictionary.
    /// Returns the pack index.
    /// </summary>
    int               PrepareTransferingPack(byte dispatchSoldiers, StateButton originState, bool isOurTransferPack)
    {
        Debug.Log("PrepareTransferingPack: " + dispatchSoldiers);
        int availableIndex = -1;
        for (int i = 0; i < _transferingSoldierPack.Count; i++)
        {
            if (!_transferingSoldierPack[i].image.transform.parent.gameObject.activeSelf)
            {
                availableIndex = i;
                Debug.Log("                availableIndex = i;: " + availableIndex);
                break;
            }
        }
        if (availableIndex == -1)
        {
            InitializeTransferingSoldierPacket(1);
            availableIndex = _transferingSoldierPack.Count - 1;
        }
        Transform originTransform = _transferingSoldierPack[availableIndex].image.transform.parent;
        // Child 0 and the number text can be hidden and the color faded by a collapse, so all
        // three are restored before the pack is reused.
        originTransform.GetChild(0).gameObject.SetActive(true);
        _transferingSoldierPack[availableIndex].numText.gameObject.SetActive(true);
        _transferingSoldierPack[availableIndex].image.color = Color.white;
        _transferingSoldierPack[availableIndex].countt = dispatchSoldiers;

        _transferingSoldierPack[availableIndex].numText.text = _transferingSoldierPack[availableIndex].countt.ToString();
        if (_magicalSaddle & isOurTransferPack)
        {
            _transferingSoldierPack[availableIndex].oneMoveAvailaible = (byte)Mathf.Min(_stateSoldierDictionary[originState].twoMoveAvailable, dispatchSoldiers);
        }
        else
        {
            _transferingSoldierPack[availableIndex].oneMoveAvailaible = 0;
        }
        Debug.Log("before error: " + originState);
        _transferingSoldierPack[availableIndex].image.transform.parent.position = originState.transform.position;
        Debug.Log("availableIndex: " + availableIndex);
        return availableIndex;
    }
    /// <summary>
    /// Moves a pack from origin to destination and adds its soldiers there through
    /// AddSoldierToState, so the destination's owner decides where they count. A plain move
    /// (wasItAttack false) prepares its own pack and closes the tool; battles pass -1 to prepare
    /// one or the index of a pack they already hold. The destination is dimmed during the trip.
    /// </summary>
    IEnumerator       TransferAnimation(StateButton destinationState, StateButton originState, bool wasItAttack, byte dispatchSoldiers, int indexOFPreparedSoldier, Sprite transferinfSoldierSprite)
    {
        Debug.Log("Transfering");
        int availabeSoldierPackIndex;
        if (!wasItAttack)
        {
            availabeSoldierPackIndex = PrepareTransferingPack(dispatchSoldiers, originState, true);
            ResetTool();
        }
        else
        {
            if (indexOFPreparedSoldier == -1)
            {
                availabeSoldierPackIndex = PrepareTransferingPack(dispatchSoldiers, originState, originState.transform.parent == _countries[0]);
            }
            else
            {
                availabeSoldierPackIndex = indexOFPreparedSoldier;
            }
        }
        _transferingSoldierPack[availabeSoldierPackIndex].image.sprite = transferinfSoldierSprite;
        yield return new WaitForSeconds(0.1f);
        Vector3 warAnimationMovement = Vector3.zero;
        float animationTimePassed = 0;
        _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.gameObject.SetActive(true);
        Vector3 soldierSize = _transferingSoldierPack[availabeSoldierPackIndex].image.GetComponent<RectTransform>().rect.size;
        Image targetStateColor = destinationState.GetComponent<Image>();
        targetStateColor.color = targetStateColor.color - _tempColor;
        warAnimationMovement = destinationState.transform.position - _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position;
        // Duration is distance over a speed of one eighth of the soldier's diagonal, scaled by the
        // map and canvas: an 80-unit diagonal at scale 1 gives speed 10, so 40 units take 4
        // seconds.
        float animationTime = warAnimationMovement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8);
        Debug.Log("TransformAnimationTime: " + animationTime);
        AudioManager.instance.PlaySFXWithDuration(_draggingStoneSFX[_draggingStoneIndex], animationTime);
        // Each frame moves the share of the trip that deltaTime is of the duration, stopping
        // before a step would pass the duration; the line after the loop adds a final step.
        while (animationTime > animationTimePassed + Time.deltaTime)
        {
            _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += warAnimationMovement * (Time.deltaTime / animationTime);
            // Keeps the draw order by height while moving; see UpdateSoldierSiblingIndex.
            UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
            animationTimePassed += Time.deltaTime;
            yield return null;
        }
        _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += warAnimationMovement * (animationTime - animationTimePassed);
        UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
        Debug.Log("_transferingSoldierPack[availabeSoldierPackIndex].countt: " + _transferingSoldierPack[availabeSoldierPackIndex].countt);
        Debug.Log("_transferingSoldierPack[availabeSoldierPackIndex].oneMoveAvailaible: " + _transferingSoldierPack[availabeSoldierPackIndex].oneMoveAvailaible);
        // The pack's oneMoveAvailaible holds the carried second moves and is added to the
        // destination's first moves.
        AddSoldierToState(destinationState, _transferingSoldierPack[availabeSoldierPackIndex].countt, _transferingSoldierPack[availabeSoldierPackIndex].oneMoveAvailaible);
        _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.gameObject.SetActive(false);
        Image destinationStateColor = destinationState.GetComponent<Image>();
        destinationStateColor.color = destinationStateColor.color + _tempColor;
        yield return new WaitForSeconds(0.1f);
        // Only a plain move hands map control back here; battles do it at the end of WarAnimation.
        if (!wasItAttack)
        {
            WorldMap.instance.enabled = true;
        }
        yield break;
    }
    /// <summary>
    /// Plays one attack and applies its result. It first copies the selection and the numbers from
    /// SendSoldiers into locals, because ResetTool clears the selection and a later attack can
    /// overwrite those fields while this runs. Then it marches toward the target, shows losses,
    /// retreats and collapses, moves the progress marker and the conquest wipe, and ends by
    /// conquering the state or logging the failed attack.
    /// </summary>
    IEnumerator       WarAnimation(bool AttackerHaveMoreSoldiers, byte dispatchSoldiers, Sprite transferinfSoldierSprite)
    {
        int availabeSoldierPackIndex = PrepareTransferingPack(dispatchSoldiers, _attackerStateButton, true);
        _transferingSoldierPack[availabeSoldierPackIndex].image.sprite = transferinfSoldierSprite;
        // Both sides turn to face each other.
        SetSoldierSpriteAngle(_attackerStateButton, _targetStateButton);
        SetSoldierSpriteAngle(_targetStateButton, _attackerStateButton);
        StateButton _fightingState = _attackerStateButton;
        StateButton _tempTargetStateButton = _targetStateButton;
        StateButton _tempRetreatedToState = _retreatedToState;
        byte tempOurWinDeadLostRetretedSoldiers = _ourWinDeadLostRetretedSoldiers;
        byte tempNumberAttackerSoldiers = _numberAttackerSoldiers;
        byte tempSoldiersInTargetState = _soldiersInTargetState;
        byte tempEnemyWinDeadLostRetretedSoldiers = _enemyWinDeadLostRetretedSoldiers;
        int indexOfattackerWarProgressImage = -1;
        // Takes the first idle war progress marker, or clones element 0 under _camelot when all
        // are busy.
        for(int i = 0; i < _warProgressImage.Count; i++)
        {
            if (!_warProgressImage[i].gameObject.activeSelf)
            {
                indexOfattackerWarProgressImage = i;
                break;
            }
        }
        if (indexOfattackerWarProgressImage == -1)
        {
            _warProgressImage.Add(Instantiate(_warProgressImage[0].gameObject, _camelot.transform).GetComponent<Image>());
            indexOfattackerWarProgressImage = (_warProgressImage.Count - 1);
        }
        ResetTool();
        Vector3 warAnimationMovement = Vector3.zero;
        float animationTime;
        float animationTimePassed = 0;
        _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.gameObject.SetActive(true);
        _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position = _fightingState.transform.position;
        _transferingSoldierPack[availabeSoldierPackIndex].numText.text = tempNumberAttackerSoldiers.ToString();
        Vector3 soldierSize = _transferingSoldierPack[availabeSoldierPackIndex].image.rectTransform.rect.size;
        soldierSize = new Vector3(soldierSize.x, soldierSize.x);
        StateInnerOutline stateOutline = _tempTargetStateButton.GetComponent<StateInnerOutline>();
        PuzzleShapeOutline trigger = _tempTargetStateButton.transform.parent.GetComponent<PuzzleShapeOutline>();
        Image targetStateImage = _tempTargetStateButton.GetComponent<Image>();
        PuzzleShapeOutline attackerOutlineCtrl = _fightingState.transform.parent.GetComponent<PuzzleShapeOutline>();
        // The wipe uses the attacker country's outline color, or white when that country has no
        // PuzzleShapeOutline.
        Color conqOutlineColor = attackerOutlineCtrl != null ? attackerOutlineCtrl.outlineColor : Color.white;
        Color wipeFillColor = Color.white;
        warAnimationMovement = _tempTargetStateButton.transform.position - _fightingState.transform.position;
        // The conquest fill wipe runs along the march, from the attacker state toward the target.
        Vector2 wipeDirection = warAnimationMovement;
        // Falls back to right when attacker and target share a position, since a zero vector has
        // no direction to wipe along.
        Vector2 conquestWipeDirNormalized = wipeDirection.sqrMagnitude > 0.000001f ? wipeDirection.normalized : Vector2.right;
        Transform worldMapTransform = WorldMap.instance.transform;
        // Measures the target's width along the march in WorldMap-local space: each corner is
        // projected onto the direction and the spread between the smallest and largest projection
        // is the extent. AdvanceWipe divides by it, so it is kept above zero.
        Vector3[] targetCorners = new Vector3[4];
        (_tempTargetStateButton.transform as RectTransform).GetWorldCorners(targetCorners);
        float targetMinAlongDir = float.MaxValue;
        float targetMaxAlongDir = float.MinValue;
        for (int c = 0; c < 4; c++)
        {
            Vector3 localCorner = worldMapTransform.InverseTransformPoint(targetCorners[c]);
            float proj = Vector2.Dot((Vector2)localCorner, conquestWipeDirNormalized);
            if (proj < targetMinAlongDir) targetMinAlongDir = proj;
            if (proj > targetMaxAlongDir) targetMaxAlongDir = proj;
        }
        float targetExtentAlongDir = Mathf.Max(0.0001f, targetMaxAlongDir - targetMinAlongDir);
        _warProgressImage[indexOfattackerWarProgressImage].transform.position = _fightingState.transform.position;
        float currentWipeProgress = 0f;
        // The wipe starts at 0 and the target's country outline gets a cutout for the fight; the
        // shared cleanup at the end undoes both on every path.
        if (stateOutline != null) stateOutline.SetConquestWipe(0f, wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
        if (trigger != null)
        {
            trigger.AddCutout(targetStateImage, this, true);
        }
        yield return new WaitForSeconds(0.1f);
        StartCoroutine(ArmyPartyScaler());
        // Defended target: march, fight, then win or lose. An empty target is taken in the else
        // branch without a fight.
        if (tempSoldiersInTargetState > 0)
        {
            // The attacker stops short of the defenders instead of walking onto them.
            Vector3 marchDirection = warAnimationMovement.normalized;
            float horizontalness = Mathf.Abs(marchDirection.x);
            // stopFactor is 1 for a horizontal march and 0.5 for a vertical one, and the march is
            // shortened by that share of half the soldier's scaled width.
            float stopFactor = Mathf.Lerp(0.5f, 1f, horizontalness);
            warAnimationMovement -= marchDirection * _transferingSoldierPack[availabeSoldierPackIndex].image.rectTransform.lossyScale.x * (soldierSize.x / 2f) * stopFactor;
            animationTime = warAnimationMovement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8);
            WorldMap.instance.StartMoveWithSoldier();
            AudioManager.instance.PlaySFXWithDuration(_draggingStoneSFX[_draggingStoneIndex], animationTime);
            // A single soldier uses the lone-soldier cries; both pools are banded by the current
            // army value.
            AudioManager.instance.PlaySFXFromBand(dispatchSoldiers == 1 ? _loneSoldierBattleCrySFX : _battleCrySFX, CardManager.instance.GetArmyValue());
            while (animationTime > animationTimePassed + Time.deltaTime)
            {
                _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += warAnimationMovement * (Time.deltaTime / animationTime);
                _warProgressImage[indexOfattackerWarProgressImage].transform.position += warAnimationMovement * (Time.deltaTime / animationTime);
                UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
                WorldMap.instance.MoveWithSoldier(warAnimationMovement * (Time.deltaTime / animationTime));
                animationTimePassed += Time.deltaTime;
                if (stateOutline != null) stateOutline.SetConquestWipe(AdvanceWipe(warAnimationMovement * (Time.deltaTime / animationTime)), wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
                yield return null;
            }
            _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += warAnimationMovement * (animationTime - animationTimePassed);
            _warProgressImage[indexOfattackerWarProgressImage].transform.position += warAnimationMovement * (animationTime - animationTimePassed);
            UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
            WorldMap.instance.MoveWithSoldier(warAnimationMovement * (animationTime - animationTimePassed));
            if (stateOutline != null) stateOutline.SetConquestWipe(AdvanceWipe(warAnimationMovement * (animationTime - animationTimePassed)), wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
            yield return new WaitForSeconds(0.1f);
            // The count is read again on arrival; if the target emptied during the march, neither
            // outcome runs and only the shared cleanup at the end does.
            if (GetSoldiersNumberInState(_tempTargetStateButton) > 0)
            {
                if (_winOrLost)
                {
                    Debug.Log("Win");
                    // Our dead count down alongside while the defenders' count is awaited; the
                    // defenders shown dying are those who do not retreat.
                    StartCoroutine(DeadSoldiersAnimation(_transferingSoldierPack[availabeSoldierPackIndex], tempOurWinDeadLostRetretedSoldiers));
                    yield return StartCoroutine(DeadSoldiersAnimation(GetSoldierPack(_tempTargetStateButton), (byte)(tempSoldiersInTargetState - tempEnemyWinDeadLostRetretedSoldiers)));
                    if (CardManager.instance.GeFillerAlpha(1) > 0.9f)
                    {
                        CardController.instance.PartyGoUp(1);
                        CardManager.instance.AddToParty(1, 0.03f);
                    }
                    // With retreaters, they walk to the retreat state in their own pack while
                    // every defender leaves the target; without, the defenders' pack collapses
                    // first. Either way the state is handed over through LostThisState and our
                    // pack then moves onto it.
                    if (tempEnemyWinDeadLostRetretedSoldiers > 0)
                    {
                        transferinfSoldierSprite = GetSoldierPack(_tempTargetStateButton).image.sprite;
                        StartCoroutine(TransferAnimation(_tempRetreatedToState, _tempTargetStateButton, true, tempEnemyWinDeadLostRetretedSoldiers, -1, transferinfSoldierSprite));
                        RemoveSoldierFromState(_tempTargetStateButton, tempSoldiersInTargetState);
                        LostThisState(_tempTargetStateButton, _fightingState);
                        yield return StartCoroutine(MarchToTarget());
                    }
                    else
                    {
                        yield return StartCoroutine(CollapsingSoldierAnimation(GetSoldierPack(_tempTargetStateButton)));
                        RemoveSoldierFromState(_tempTargetStateButton, tempSoldiersInTargetState);
                        LostThisState(_tempTargetStateButton, _fightingState);
                        yield return StartCoroutine(MarchToTarget());
                    }
                    // After the march the marker covers twice the march distance in half the time,
                    // so it moves four times as fast.
                    warAnimationMovement *= 2f;
                    animationTime /= 2;
                    animationTimePassed = 0;
                    while (animationTime > animationTimePassed + Time.deltaTime)
                    {
                        Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                        _warProgressImage[indexOfattackerWarProgressImage].transform.position += step;
                        animationTimePassed += Time.deltaTime;
                        if (stateOutline != null) stateOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
                        yield return null;
                    }
                    _warProgressImage[indexOfattackerWarProgressImage].transform.position += warAnimationMovement * (animationTime - animationTimePassed);
                    if (stateOutline != null) stateOutline.SetConquestWipe(1f, wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
                    _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.gameObject.SetActive(false);
                    ConqueredState(_tempTargetStateButton);
                    // Survivors are the attackers minus our dead: 7 attackers losing 5 leave 2.
                    AddSoldierToState(_tempTargetStateButton, (byte)(tempNumberAttackerSoldiers - tempOurWinDeadLostRetretedSoldiers));
                    if (stateOutline != null) stateOutline.ClearConquestWipe();
                    if (trigger != null)
                    {
                        trigger.RemoveCutout(targetStateImage, this);
                    }
                }
                else
                {
                    Debug.Log("Lost");
                    // The failed attack gets its black history line before the losses play.
                    RecordFailedAttack(_tempTargetStateButton, _fightingState);
                    // Our dead are attackers minus retreaters, and the defenders lose the killed
                    // count; both counters run together and the fixed 3-second wait covers them.
                    StartCoroutine(DeadSoldiersAnimation(_transferingSoldierPack[availabeSoldierPackIndex], (byte)(tempNumberAttackerSoldiers - tempOurWinDeadLostRetretedSoldiers)));
                    StartCoroutine(DeadSoldiersAnimation(GetSoldierPack(_tempTargetStateButton), tempEnemyWinDeadLostRetretedSoldiers));
                    yield return new WaitForSeconds(3);
                    Debug.Log(" RemoveSoldierFromState(_targetStateButton, soldiersInTargetState);: " + tempSoldiersInTargetState);
                    Debug.Log(" AddSoldierToState(_targetStateButton, (byte)(numberAttackerSoldiers - ourWinDeadLostRetretedSoldiers));: " + (tempNumberAttackerSoldiers - tempOurWinDeadLostRetretedSoldiers));
                    // Survivors walk back to the attacking state in the same pack, whose count is
                    // set to the retreaters; with none, the pack collapses where it stands. Killed
                    // defenders leave the target either way.
                    if (tempOurWinDeadLostRetretedSoldiers > 0)
                    {
                        _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.gameObject.SetActive(false);
                        RemoveSoldierFromState(_tempTargetStateButton, tempEnemyWinDeadLostRetretedSoldiers);
                        _transferingSoldierPack[availabeSoldierPackIndex].countt = tempOurWinDeadLostRetretedSoldiers;
                        StartCoroutine(TransferAnimation(_fightingState, _tempTargetStateButton, true, tempOurWinDeadLostRetretedSoldiers, availabeSoldierPackIndex, transferinfSoldierSprite));
                    }
                    else
                    {
                        yield return StartCoroutine(CollapsingSoldierAnimation(_transferingSoldierPack[availabeSoldierPackIndex]));
                        _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.gameObject.SetActive(false);
                        RemoveSoldierFromState(_tempTargetStateButton, tempEnemyWinDeadLostRetretedSoldiers);
                    }
                    // The progress marker runs back toward the attacker after the lost fight.
                    warAnimationMovement *= -2f;
                    animationTime /= 2;
                    animationTimePassed = 0;
                    while (animationTime > animationTimePassed + Time.deltaTime)
                    {
                        Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                        _warProgressImage[indexOfattackerWarProgressImage].transform.position += step;
                        animationTimePassed += Time.deltaTime;
                        if (stateOutline != null) stateOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
                        yield return null;
                    }
                    _warProgressImage[indexOfattackerWarProgressImage].transform.position += warAnimationMovement * (animationTime - animationTimePassed);
                    if (stateOutline != null) stateOutline.ClearConquestWipe();
                    if (trigger != null)
                    {
                        trigger.RemoveCutout(targetStateImage, this);
                    }
                    CardController.instance.PartyGoUp(2);
                    CardManager.instance.AddToParty(2, -0.1f);
                }
            }
        }
        else
        {
            // Empty target: march the full distance, take the state, then finish the wipe with the
            // marker at four times speed as in a won battle. Every attacker arrives.
            animationTime = warAnimationMovement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8);
            Debug.Log("sarbaz Nadare");
            WorldMap.instance.StartMoveWithSoldier();
            AudioManager.instance.PlaySFXWithDuration(_draggingStoneSFX[_draggingStoneIndex], animationTime);
            while (animationTime > animationTimePassed + Time.deltaTime)
            {
                _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += warAnimationMovement * (Time.deltaTime / animationTime);
                _warProgressImage[indexOfattackerWarProgressImage].transform.position += warAnimationMovement * (Time.deltaTime / animationTime);
                UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
                WorldMap.instance.MoveWithSoldier(warAnimationMovement * (Time.deltaTime / animationTime));
                animationTimePassed += Time.deltaTime;
                if (stateOutline != null) stateOutline.SetConquestWipe(AdvanceWipe(warAnimationMovement * (Time.deltaTime / animationTime)), wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
                yield return null;
            }
            _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += warAnimationMovement * (animationTime - animationTimePassed);
            _warProgressImage[indexOfattackerWarProgressImage].transform.position += warAnimationMovement * (animationTime - animationTimePassed);
            UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
            WorldMap.instance.MoveWithSoldier(warAnimationMovement * (animationTime - animationTimePassed));
            if (stateOutline != null) stateOutline.SetConquestWipe(AdvanceWipe(warAnimationMovement * (animationTime - animationTimePassed)), wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
            LostThisState(_tempTargetStateButton, _fightingState);
            yield return StartCoroutine(MarchToTarget());
            if (CardManager.instance.GeFillerAlpha(2) > 0.9f)
            {
                CardController.instance.PartyGoUp(1);
                CardManager.instance.AddToParty(1, 0.03f);
            }
            warAnimationMovement *= 2f;
            animationTime /= 2;
            animationTimePassed = 0;
            while (animationTime > animationTimePassed + Time.deltaTime)
            {
                Vector3 step = warAnimationMovement * (Time.deltaTime / animationTime);
                _warProgressImage[indexOfattackerWarProgressImage].transform.position += step;
                animationTimePassed += Time.deltaTime;
                if (stateOutline != null) stateOutline.SetConquestWipe(AdvanceWipe(step), wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
                yield return null;
            }
            _warProgressImage[indexOfattackerWarProgressImage].transform.position += warAnimationMovement * (animationTime - animationTimePassed);
            if (stateOutline != null) stateOutline.SetConquestWipe(1f, wipeDirection, conqOutlineColor, wipeFillColor, attackerOutlineCtrl);
            _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.gameObject.SetActive(false);
            ConqueredState(_tempTargetStateButton);
            AddSoldierToState(_tempTargetStateButton, tempNumberAttackerSoldiers);
            if (stateOutline != null) stateOutline.ClearConquestWipe();
            if (trigger != null)
            {
                trigger.RemoveCutout(targetStateImage, this);
            }
        }
        // Shared cleanup for every path, including the one where the target emptied during the
        // march.
        if (stateOutline != null) stateOutline.ClearConquestWipe();
        if (trigger != null)
        {
            trigger.RemoveCutout(targetStateImage, this);
        }
        // Frees the marker for the next battle and hands map control back.
        _warProgressImage[indexOfattackerWarProgressImage].gameObject.SetActive(false);
        WorldMap.instance.enabled = true;

        // Converts a world movement into WorldMap-local space, adds its share of the target's
        // extent along the march to the running progress and returns it clamped to 0-1. Example:
        // with an extent of 200, a step projecting to 50 adds 0.25.
        float AdvanceWipe(Vector3 worldDelta)
        {
            Vector3 localDelta = worldMapTransform.InverseTransformVector(worldDelta);
            currentWipeProgress += Vector2.Dot((Vector2)localDelta, conquestWipeDirNormalized) / targetExtentAlongDir;
            return Mathf.Clamp01(currentWipeProgress);
        }

        // Moves the attacker pack from wherever it stopped onto the target's centre at march
        // speed, with the camera following each step.
        IEnumerator MarchToTarget()
        {
            Vector3 marchMovement = _tempTargetStateButton.transform.position - _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position;
            float marchTime = marchMovement.magnitude / (soldierSize.magnitude * _map.localScale.x * UIManager.instance.GetCanvas().scaleFactor / 8);
            float marchTimePassed = 0f;
            while (marchTime > marchTimePassed + Time.deltaTime)
            {
                Vector3 step = marchMovement * (Time.deltaTime / marchTime);
                _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += step;
                UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
                WorldMap.instance.MoveWithSoldier(step);
                marchTimePassed += Time.deltaTime;
                yield return null;
            }
            Vector3 remainingStep = marchMovement * (marchTime - marchTimePassed);
            _transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent.position += remainingStep;
            UpdateSoldierSiblingIndex(_transferingSoldierPack[availabeSoldierPackIndex].image.transform.parent);
            WorldMap.instance.MoveWithSoldier(remainingStep);
        }
    }
    /// <summary>
    /// Counts the pack's number text down in red over about 2 seconds, one step per dead soldier,
    /// without touching the pack's real count. Example: 4 dead from 10 wait 0.5 s between 9, 8, 7
    /// and 6, then the text turns white after 0.25 s.
    /// </summary>
    IEnumerator       DeadSoldiersAnimation(SoldierPackWC soldierPack, byte deadSoldiersNum)
    {
        soldierPack.numText.color = Color.red;
        float delay = 2f / deadSoldiersNum;
        deadSoldiersNum += 1;
        for (int i = 1; i < deadSoldiersNum; i++)
        {
            soldierPack.numText.text = (soldierPack.countt - i).ToString();
            yield return new WaitForSeconds(delay);
        }
        yield return new WaitForSeconds(0.25f);
        soldierPack.numText.color = Color.white;
    }
    /// <summary>
    /// Hides the number and child 0, plays the breaking frames at 0.05 s each, waits 0.5 s, then
    /// fades the image's alpha to zero over 1 second. Callers hide or reuse the pack afterwards,
    /// and PrepareTransferingPack restores what this hides when a transferring pack is reused.
    /// </summary>
    IEnumerator       CollapsingSoldierAnimation(SoldierPackWC soldierPack)
    {
        soldierPack.numText.gameObject.SetActive(false);
        soldierPack.image.transform.parent.GetChild(0).gameObject.SetActive(false);
        AudioManager.instance.PlaySFX(_stoneCollapsingSFX);
        for (int i = 0; i < 8; i++)
        {
            soldierPack.image.sprite = _soldierBreakingSprites[i];
            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(0.5f);
        float fadeDuration = 1f;
        Color startColor = soldierPack.image.color;
        float fadeTimer = 0f;
        while (fadeTimer < fadeDuration)
        {
            fadeTimer += Time.deltaTime;
            float alpha = Mathf.Lerp(startColor.a, 0f, fadeTimer / fadeDuration);
            soldierPack.image.color = new Color(startColor.r, startColor.g, startColor.b, alpha);
            yield return null;
        }
        soldierPack.image.color = new Color(startColor.r, startColor.g, startColor.b, 0);
        yield break;
    }
    #endregion

    /// <summary>
    /// Yearly update: runs the action registered for the year, advances base countdowns, refills
    /// soldier moves, clears battle highlights and lines, and, once the war has begun, lets each
    /// enemy commander take its year.
    /// </summary>
    public void      HandleYearEvents(int year)
    {
        Debug.Log("HandleYearEvents");
        if (_yearActions != null)
        {
            if (_yearActions.TryGetValue(year, out var action))
            {
                action.Invoke();
            }
        }
        // Backwards loop because finished entries are removed. New bases start at 2: the first
        // year shows 1 and the second turns the state into a usable base, removing it from all
        // three parallel lists.
        for (int i = _newMilitaryBases.Count - 1; i >= 0; i--)
        {
            if (_newMilitaryBasesTimersNumber[i] == 1)
            {
                _newMilitaryBasesTimers[i].gameObject.SetActive(false);
                _militaryBase.Add(_newMilitaryBases[i]);
                _newMilitaryBasesTimers.RemoveAt(i);
                _newMilitaryBasesTimersNumber.RemoveAt(i);
                _newMilitaryBases.RemoveAt(i);
            }
            else
            {
                _newMilitaryBasesTimersNumber[i]--;
                _newMilitaryBasesTimers[i].text = _newMilitaryBasesTimersNumber[i].ToString();
            }
        }
        // Runs before the list is emptied below, so packs queued this year wake up first.
        WakeUpSoldiers();
        foreach (StateInnerOutline battleState in _ourHighlightedBattleStates)
        {
            if (battleState != null) battleState.ClearColorPulse();
        }
        _ourHighlightedBattleStates.Clear();
        // Last year's lines go to the reuse list and the active lists are replaced, so
        // ShowLineHelpers shows only battles from the new year.
        foreach (BattleHistoryRecord record in _ourActiveLineHelpers)
        {
            _deactiveLineHelpers.Add(record.line);
        }
        _ourActiveLineHelpers = new List<BattleHistoryRecord>();
        foreach (StateInnerOutline battleState in _enemyHighlightedBattleStates)
        {
            if (battleState != null) battleState.ClearColorPulse();
        }
        _enemyHighlightedBattleStates.Clear();
        foreach (BattleHistoryRecord record in _enemyActiveLineHelpers)
        {
            _deactiveLineHelpers.Add(record.line);
        }
        _enemyActiveLineHelpers = new List<BattleHistoryRecord>();
        if (_isWarBegins)
        {
            _inactiveSoldierPacks.Clear();
            foreach (EnemyWarCommander _warCommander in _warCommandersList)
            {
                _warCommander.YearChanged();
            }
        }
    }
    /// <summary>
    /// On the king's death, picks some of our border states to lose, pairs each with its first
    /// foreign neighbour and shows them in red on the death menu; RedStatesBelongToOthers later
    /// applies the choice. With no border states the menu opens with nothing to lose.
    /// </summary>
    public void      KingIsDead()
    {
        _dividedStatesList.Clear();
        _aEnemyStatesList.Clear();
        if(_borderStates.Count == 0)
        {
            DeathMenuController.instance.TurnOn();
            return;
        }
        // How many states are at stake: (owned % (1 + owned / 10)) + 1. Example: 25 states give 25
        // % 3 + 1 = 2, and 9 states give 9 % 1 + 1 = 1.
        int dividedStatesListNum = ((_numberOfOurStates % (1 + (_numberOfOurStates / 10))) + 1);
        int borderStatesNum = dividedStatesListNum;
        bool dividedOrEnemy = true;
        StateButton toBeDividedState;
        StateButton aenemyState = null;
        for(int i = 0; i < dividedStatesListNum; i++)
        {
            // The pick walks the border list with an index that starts at that count and doubles
            // each round, wrapping by modulo: 2 states and 5 borders check index 2, then 4.
            int j = borderStatesNum % _borderStates.Count;
            toBeDividedState = _borderStates[j];
            // Our last military base is passed over for the next border state, unless it is the
            // only border state.
            if (_militaryBase.Contains(toBeDividedState) && _militaryBase.Count < 2 && _borderStates.Count > 1)
            {
                j = (borderStatesNum + 1) % _borderStates.Count;
                toBeDividedState = _borderStates[j];
            }
            // Steps past states already chosen; if a full lap finds none free, the outer loop
            // stops early.
            for (int k = 0; _dividedStatesList.Contains(toBeDividedState) && k < _borderStates.Count; k++)
            {
                j = (j + 1) % _borderStates.Count;
                toBeDividedState = _borderStates[j];
            }
            if (_dividedStatesList.Contains(toBeDividedState))
            {
                break;
            }
            borderStatesNum *= 2;
            Debug.Log("dividedState: " + toBeDividedState);
            aenemyState = null;
            // Our neighbours of the chosen state join _borderStates, since they border the new
            // owner after the loss, and its first foreign neighbour becomes the new owner. A state
            // with no foreign neighbour is not chosen.
            foreach (StateButton state in toBeDividedState.neighborStates)
            {
                if (state.transform.parent == _countries[0] && _borderStates.Contains(state) == false)
                {
                    _borderStates.Add(state);
                }
                else if (dividedOrEnemy && state.transform.parent != _countries[0])
                {
                    aenemyState = state;
                    dividedOrEnemy = false;
                }
            }
            dividedOrEnemy = true;
            if (aenemyState == null)
            {
                continue;
            }
            Debug.Log("Divided: " + toBeDividedState);
            _dividedStatesList.Add(toBeDividedState);
            _aEnemyStatesList.Add(aenemyState);
            DeathMenuController.instance.AddRedState(toBeDividedState.GetComponent<Image>());
        }
        DeathMenuController.instance.TurnOn();
    }
    /// <summary>
    /// Gives each chosen state to the owner of its paired neighbour: our soldiers there are
    /// removed, the loss is recorded, the commander conquers it and the same number of soldiers is
    /// added back on its side. States no longer ours, or whose partner is not an enemy country, are
    /// skipped.
    /// </summary>
    public void      RedStatesBelongToOthers()
    {
        byte numOfUnitsToRemove = 0;
        for (int i = 0; i < _dividedStatesList.Count; i++)
        {
            StateButton dividsedState = _dividedStatesList[i];
            if (dividsedState.transform.parent != _countries[0])
            {
                continue;
            }
            if (!_countryTransformToByteDictionary.TryGetValue(_aEnemyStatesList[i].transform.parent, out byte aenemyStateCountryINdex) || aenemyStateCountryINdex == 0)
            {
                continue;
            }
            if (_stateSoldierDictionary.ContainsKey(dividsedState))
            {
                numOfUnitsToRemove = _stateSoldierDictionary[dividsedState].countt;
                RemoveSoldierFromState(dividsedState, numOfUnitsToRemove);
            }
            LostThisState(dividsedState, _aEnemyStatesList[i]);
            _warCommandersList[aenemyStateCountryINdex - 1].ConquerThisState(dividsedState, _aEnemyStatesList[i]);
            if(numOfUnitsToRemove > 0)
            {
                _warCommandersList[aenemyStateCountryINdex - 1].AddSoldierToState(dividsedState, numOfUnitsToRemove);
            }
            numOfUnitsToRemove = 0;
        }
        _dividedStatesList.Clear();
        _aEnemyStatesList.Clear();
    }
    /// <summary>
    /// Country numbers are 1-based into _warCommandersList; sets country1's stance toward
    /// otherCountry1 and country2's toward otherCountry2.
    /// </summary>
    void              ChangeCountriesRelations(short country1, short otherCountry1, short country2, short otherCountry2, bool RelattionsStatue)
    {
        _warCommandersList[country1 - 1].InWarWithStatus(otherCountry1, RelattionsStatue);
        _warCommandersList[country2 - 1].InWarWithStatus(otherCountry2, RelattionsStatue);
        Debug.Log(_countries[country1].name + " & " + _countries[country2].name + " are at War!");
    }
    /// <summary>
    /// Reparents every state under the country in the saved owner list (indexed by state ID) and
    /// colors it: white for ours, the commander's color otherwise. In the tutorial _camelot stays
    /// where the scene put it.
    /// </summary>
    public void      InitMap(List<byte> statesParentNumberList)
    {
        if (_tutorial == false)
        {
            for (int i = 0; i < _stateButtonsList.Count; i++)
            {
                _stateButtonsList[i].transform.parent = _countries[statesParentNumberList[i]];
                if (statesParentNumberList[i] == 0)
                {
                    _stateButtonsList[i].stateImage.color = Color.white;
                }
                else
                {
                    _stateButtonsList[i].stateImage.color = _warCommandersList[statesParentNumberList[i] - 1].GetCountryColor();
                }
            }
        }
        else
        {
            for (int i = 0; i < _stateButtonsList.Count; i++)
            {
                if (_stateButtonsList[i] == _camelot)
                {
                    continue;
                }
                _stateButtonsList[i].transform.parent = _countries[statesParentNumberList[i]];
                if (statesParentNumberList[i] == 0)
                {
                    _stateButtonsList[i].stateImage.color = Color.white;
                }
                else
                {
                    _stateButtonsList[i].stateImage.color = _warCommandersList[statesParentNumberList[i] - 1].GetCountryColor();
                }
            }
        }
    }
    /// <summary>
    /// Adds one bought soldier with no move; a state without soldiers gets a new pack that starts
    /// asleep. Also updates the sleeping counter in the status panel.
    /// </summary>
    public void      AddBoughtSoldierToState(StateButton state)
    {
        if (!_stateSoldierDictionary.ContainsKey(state))
        {
            MakeASoldierPacket(state);
            _stateSoldierDictionary[state].zzz.SetActive(true);
        }
        _stateSoldierDictionary[state].countt++;
        _inactiveSoldierPacks.Add(_stateSoldierDictionary[state]);
        _stateSoldierDictionary[state].numText.text = _stateSoldierDictionary[state].countt.ToString();
        _zzzText.text = (_stateSoldierDictionary[state].countt - _stateSoldierDictionary[state].oneMoveAvailaible).ToString();
    }
    /// <summary>
    /// Adds soldiers to whoever owns the state. For ours, havesecondMoveAvailabilty is added to the
    /// first moves, so soldiers carried with a second move can still act, and the zzz marker shows
    /// only when none can move. Enemy states go to their commander.
    /// </summary>
    public void      AddSoldierToState(StateButton state, byte soldiersNum, byte havesecondMoveAvailabilty = 0)
    {
        if (state.transform.parent == _countries[0])
        {
            if (!_stateSoldierDictionary.ContainsKey(state))
            {
                MakeASoldierPacket(state);
            }
            _stateSoldierDictionary[state].countt += soldiersNum;
            _stateSoldierDictionary[state].oneMoveAvailaible += havesecondMoveAvailabilty;
            _inactiveSoldierPacks.Add(_stateSoldierDictionary[state]);
            _stateSoldierDictionary[state].numText.text = _stateSoldierDictionary[state].countt.ToString();
            if (_stateSoldierDictionary[state].oneMoveAvailaible > 0)
            {
                _stateSoldierDictionary[state].zzz.SetActive(false);
            }
            else
            {
                _stateSoldierDictionary[state].zzz.SetActive(true);
            }
        }
        else
        {
            _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].AddSoldierToState(state, soldiersNum);
        }
    }
    /// <summary>
    /// Builds our pack for a state from the pool: prefab child 2 is the number text and child 3 the
    /// zzz marker. It faces a foreign neighbour (the last one found wins) or defaults to sprite 0
    /// unrotated, and starts with no soldiers and no moves.
    /// </summary>
    void              MakeASoldierPacket(StateButton state)
    {
        _stateSoldierDictionary[state] = new();
        _stateSoldierDictionary[state].image = DequeueSoldierFromPool();
        _stateSoldierDictionary[state].numText = _stateSoldierDictionary[state].image.transform.parent.GetChild(2).GetComponent<TextMeshProUGUI>();
        _stateSoldierDictionary[state].image.transform.parent.position = new Vector3(state.transform.position.x, state.transform.position.y);
        _stateSoldierDictionary[state].zzz = _stateSoldierDictionary[state].image.transform.parent.GetChild(3).gameObject;
        _stateSoldierDictionary[state].zzz.SetActive(false);
        _stateSoldierDictionary[state].numText.gameObject.SetActive(true);
        _stateSoldierDictionary[state].countt = 0;
        bool soldierSet = false;
        foreach (StateButton neighborState in state.neighborStates)
        {
            if (neighborState.transform.parent != _countries[0])
            {
                SetSoldierSpriteAngle(state, neighborState);
                soldierSet = true;
            }
        }
        if (soldierSet == false)
        {
            _stateSoldierDictionary[state].image.sprite = _soldierSprites[0];
            _stateSoldierDictionary[state].image.transform.eulerAngles = new Vector3(0, 0, 0);
        }
        _stateSoldierDictionary[state].oneMoveAvailaible = 0;
        _stateSoldierDictionary[state].twoMoveAvailable = 0;
        UpdateSoldierSiblingIndex(_stateSoldierDictionary[state].image.transform.parent);
        _stateSoldierDictionary[state].image.color = Color.white;
    }
    /// <summary>
    /// Previews a purchase: the pack shows one more in green, or a transferring pack shows 1 in
    /// green when the state has none. The price of 0.1 is previewed on the auxiliary sliders, down
    /// for parties 1 and 3 and up for party 2; ConfirmSoldier applies it and ResetTool cancels it.
    /// </summary>
    public void      ShowTempNewSoldier()
    {
        if (_stateSoldierDictionary.ContainsKey(_attackerStateButton))
        {
            _stateSoldierDictionary[_attackerStateButton].numText.text = (_stateSoldierDictionary[_attackerStateButton].countt + 1).ToString();
            Debug.Log(_stateSoldierDictionary[_attackerStateButton].countt + 1);
            Debug.Log((_stateSoldierDictionary[_attackerStateButton].countt + 1).ToString());
            _stateSoldierDictionary[_attackerStateButton].numText.color = Color.green;
        }
        else
        {
            _indexOfBoughtTransferingSoldierPack = PrepareTransferingPack(1, _attackerStateButton, false);
            _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(true);
            _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].numText.color = Color.green;
        }
        _soldierBuyingPrice = 0.1f;
        _isTempNewSoldier = true;
        CardManager.instance.AuxiliarySlider(1, -_soldierBuyingPrice);
        CardManager.instance.AuxiliarySlider(3, -_soldierBuyingPrice);
        CardManager.instance.AuxiliarySlider(2, _soldierBuyingPrice);
        CardController.instance.PartyGoUp(1);
        CardController.instance.PartyGoUp(3);
        CardController.instance.PartyGoUp(2);
        TutorialManager.instance.NextState(7);
    }
    /// <summary>
    /// Confirm button: completes a previewed purchase, or sends the tape's count. The tutorial path
    /// lets the tutorial approve the count and hides the plus above 5 soldiers; the normal path
    /// refuses a purchase when party 1 or 3 holds less than the price and hides the plus above 9.
    /// </summary>
    public void      ConfirmSoldier()
    {
        if (_tutorial == true)
        {
            if (_isTempNewSoldier)
            {
                _mapToolPlus.SetActive(true);
                _mapToolConfirm.SetActive(false);
                AddBoughtSoldierToState(_attackerStateButton);
                _stateSoldierDictionary[_attackerStateButton].numText.color = Color.white;
                // The first soldier now has a real pack, so the preview pack is hidden.
                if (_stateSoldierDictionary[_attackerStateButton].countt == 1)
                {
                    _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);
                    _indexOfBoughtTransferingSoldierPack = -1;
                }
                if (_stateSoldierDictionary[_attackerStateButton].countt > 5)
                {
                    _mapToolPlus.SetActive(false);
                }
                CardManager.instance.TurnOffAuxiliarySliders();
                CardController.instance.PartiesGoDown();
                CardManager.instance.AddToParty(1, -_soldierBuyingPrice);
                CardManager.instance.AddToParty(3, -_soldierBuyingPrice);
                CardManager.instance.AddToParty(2, _soldierBuyingPrice);
                _isTempNewSoldier = false;
                MenuManager.instance.NewSoldiersTrained(1);
                TutorialManager.instance.NextState(11);
                TutorialManager.instance.NextState(10);
            }
            else if (TutorialManager.instance.DispatchedSoilder(TapeController.instance.DispatchedSoilderNum()))
            {
                SendSoldiers(TapeController.instance.DispatchedSoilderNum());
                _mapToolPlus.transform.parent.gameObject.SetActive(false);
                _mapTool.gameObject.SetActive(false);
                _arrow.transform.localScale = Vector3.one;
                _arrow.gameObject.SetActive(false);
            }
        }
        else
        {
            _mapToolPlus.SetActive(true);
            _mapToolConfirm.SetActive(false);
            if (_isTempNewSoldier)
            {
                float[] playerPartysValue = CardManager.instance.GetPartysValue();
                // Only parties 1 and 3 are checked, the two the price is taken from.
                if (playerPartysValue[1] < _soldierBuyingPrice)
                {
                    TutorialManager.instance.NotEnoughCurrenciesToTrainSoldier(1);
                }
                else if (playerPartysValue[3] < _soldierBuyingPrice)
                {
                    TutorialManager.instance.NotEnoughCurrenciesToTrainSoldier(2);
                }
                else
                {
                    _mapToolPlus.SetActive(true);
                    _mapToolConfirm.SetActive(false);
                    AddBoughtSoldierToState(_attackerStateButton);
                    _stateSoldierDictionary[_attackerStateButton].numText.color = Color.white;
                    if (_stateSoldierDictionary[_attackerStateButton].countt == 1)
                    {
                        _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);
                    }
                    if (_stateSoldierDictionary[_attackerStateButton].countt > 9)
                    {
                        _mapToolPlus.SetActive(false);
                    }
                    CardManager.instance.TurnOffAuxiliarySliders();
                    CardController.instance.PartiesGoDown();
                    CardManager.instance.AddToParty(1, -_soldierBuyingPrice);
                    CardManager.instance.AddToParty(3, -_soldierBuyingPrice);
                    CardManager.instance.AddToParty(2, _soldierBuyingPrice);
                    _isTempNewSoldier = false;
                    MenuManager.instance.NewSoldiersTrained(1);
                }
            }
            else
            {
                _mapToolPlus.SetActive(true);
                _mapToolConfirm.SetActive(false);
                SendSoldiers(TapeController.instance.DispatchedSoilderNum());
                _mapToolPlus.transform.parent.gameObject.SetActive(false);
                _mapTool.gameObject.SetActive(false);
                _arrow.transform.localScale = Vector3.one;
                _arrow.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Takes soldiers from whoever owns the state. For ours, count and moves drop but not below
    /// zero: the subtraction is done in int and clamped before the byte cast, so 3 - 5 gives 0. At
    /// zero the pack returns to the pool and the entry is removed; otherwise the zzz marker shows
    /// when no first moves are left.
    /// </summary>
    public void      RemoveSoldierFromState(StateButton state, byte soldierNum)
    {
        if (state.transform.parent == _countries[0])
        {
            if (_stateSoldierDictionary.ContainsKey(state))
            {
                _stateSoldierDictionary[state].countt = (byte)Mathf.Max(0, _stateSoldierDictionary[state].countt - soldierNum);
                _stateSoldierDictionary[state].oneMoveAvailaible = (byte)Mathf.Max(0, _stateSoldierDictionary[state].oneMoveAvailaible - soldierNum);
                if (_magicalSaddle)
                {
                    _stateSoldierDictionary[state].twoMoveAvailable = (byte)Mathf.Max(0, _stateSoldierDictionary[state].twoMoveAvailable - soldierNum);
                }
                _stateSoldierDictionary[state].numText.text = _stateSoldierDictionary[state].countt.ToString();
                if (_stateSoldierDictionary[state].countt == 0)
                {
                    _stateSoldierDictionary[state].image.transform.parent.gameObject.SetActive(false);
                    EnqeueSoldierInPool(_stateSoldierDictionary[state].image);
                    _stateSoldierDictionary.Remove(state);
                }
                else if (_stateSoldierDictionary[state].oneMoveAvailaible == 0)
                {
                    _stateSoldierDictionary[state].zzz.SetActive(true);
                }
            }
        }
        else
        {
            _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].RemoveSoldierFromState(state, soldierNum);
        }
    }
    /// <summary>
    /// Our pack, or null when the state has none; enemy states ask their commander.
    /// </summary>
    public SoldierPackWC GetSoldierPack(StateButton state)
    {
        if (state.transform.parent == _countries[0])
        {
            if (_stateSoldierDictionary.ContainsKey(state))
            {
                return _stateSoldierDictionary[state];
            }
            return null;
        }
        else
        {
            Debug.Log(state);
            Debug.Log(_warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1]);
            Debug.Log(_warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].GetSoldierPack(state));
            return _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].GetSoldierPack(state);
        }
    }
    /// <summary>
    /// Same routing as GetSoldierPack; an owned state without an entry counts as 0.
    /// </summary>
    public byte       GetSoldiersNumberInState(StateButton state)
    {
        if (state.transform.parent == _countries[0])
        {
            if (_stateSoldierDictionary.ContainsKey(state))
            {
                return (_stateSoldierDictionary[state].countt);
            }
            return 0;
        }
        else
        {
            return _warCommandersList[_countryTransformToByteDictionary[state.transform.parent] - 1].GetSoldiersNumberInState(state);
        }
    }
    /// <summary>
    /// Widens the bounds with a newly owned state by local position; the else-ifs replace at most
    /// one end per axis.
    /// </summary>
    private void    UpdateFarthestStates(StateButton conqState)
    {
        if(conqState.transform.localPosition.x > _farthestStates[0].transform.localPosition.x)
        {
            _farthestStates[0] = conqState.GetComponent<RectTransform>();
        }
        else if(conqState.transform.localPosition.x < _farthestStates[1].transform.localPosition.x)
        {
            _farthestStates[1] = conqState.GetComponent<RectTransform>();
        }
        if(conqState.transform.localPosition.y > _farthestStates[2].transform.localPosition.y)
        {
            _farthestStates[2] = conqState.GetComponent<RectTransform>();
        }
        else if(conqState.transform.localPosition.y < _farthestStates[3].transform.localPosition.y)
        {
            _farthestStates[3] = conqState.GetComponent<RectTransform>();
        }
    }
    /// <summary>
    /// Closes the selection. If the tool is open, a previewed purchase is undone (our pack's text
    /// restored, or the preview pack hidden) and the tool, tape and arrow are hidden. With
    /// highlight true the status panel closes and the neighbour pulses stop. Attacker and target
    /// are cleared in every case and the tutorial is told.
    /// </summary>
    public void      ResetTool(bool highlight = true)
    {
        if (_mapTool.gameObject.activeSelf)
        {
            Debug.Log("Reset");
            if (_isTempNewSoldier)
            {
                if (_stateSoldierDictionary.ContainsKey(_attackerStateButton))
                {
                    _stateSoldierDictionary[_attackerStateButton].numText.text = _stateSoldierDictionary[_attackerStateButton].countt.ToString();
                    _stateSoldierDictionary[_attackerStateButton].numText.color = Color.white;
                }
                else
                {
                    if (_indexOfBoughtTransferingSoldierPack != -1)
                    {
                        _transferingSoldierPack[_indexOfBoughtTransferingSoldierPack].image.transform.parent.gameObject.SetActive(false);
                    }
                    else
                    {
                        Debug.Log("                        _transferingSoldierPack[_indexOfResetToolTransfeingSoldierPack].image.transform.parent.gameObject.SetActive(false);");
                        _transferingSoldierPack[_indexOfResetToolTransfeingSoldierPack].image.transform.parent.gameObject.SetActive(false);
                    }
                }
                CardManager.instance.TurnOffAuxiliarySliders();
                CardController.instance.PartiesGoDown();
                _isTempNewSoldier = false;
            }
            _mapToolPlus.SetActive(true);
            _mapToolConfirm.SetActive(false);
            _mapToolPlus.transform.parent.gameObject.SetActive(false);
            _mapToolTape.SetActive(false);
            _mapTool.gameObject.SetActive(false);
            _arrow.transform.localScale = Vector3.one;
            _arrow.gameObject.SetActive(false);
        }
        if (highlight)
        {
            _soldierStatus.gameObject.SetActive(false);
            _mapTool.gameObject.SetActive(false);
            Debug.Log("highlight");
            HighLightNeighbors();
        }
        _attackerStateButton = null;
        _targetStateButton = null;
        TutorialManager.instance.SelectedStateCanceled();
    }
    public void      WorldMapChanged(bool isHand)
    {
        if (isHand)
        {
            _permissionToSelectOneTime = false;
        }
    }
    public void      PremissinTrue()
    {
        _permissionToSelectOneTime = true;
    }
    public void EnqeueSoldierInPool(Image so)
    {
        _soldiersPool.Enqueue(so);
    }
    /// <summary>
    /// Reuses a pooled soldier, turning its text (child 2), child 0 and prefab root back on because
    /// removal and collapse hide them. Otherwise a new prefab goes under _soldierBox and its child
    /// 1 Image is returned; callers treat that Image's parent as the pack root.
    /// </summary>
    public Image DequeueSoldierFromPool()
    {
        if (_soldiersPool.Count > 0)
        {
            _soldiersPool.Peek().transform.parent.GetChild(2).gameObject.SetActive(true);
            _soldiersPool.Peek().transform.parent.GetChild(0).gameObject.SetActive(true);
            _soldiersPool.Peek().transform.parent.gameObject.SetActive(true);
            return (_soldiersPool.Dequeue());
        }
        else
        {
            return (Instantiate(_soldierPrefab, _soldierBox).transform.GetChild(1).GetComponent<Image>());
        }
    }
    public float GetPrefabHeight()
    {
        return (_soldierPrefab.transform.GetChild(1).GetComponent<Image>().rectTransform.rect.height);
    }
    /// <summary>
    /// Takes the oldest spare line or instantiates one under _ourLineHelperBox; callers set the
    /// final parent.
    /// </summary>
    Image GetOrCreateLineHelperImage()
    {
        Image line;

        if (_deactiveLineHelpers.Count > 0)
        {
            line = _deactiveLineHelpers[0];
            _deactiveLineHelpers.RemoveAt(0);
        }
        else
        {
            line = Instantiate(_prefabLineHelper, _ourLineHelperBox);
        }
        return line;
    }
    /// <summary>
    /// Centres the line between the states and turns it along the attacker-target axis, with the
    /// same angle rule as the arrow in StateSelected.
    /// </summary>
    void              PositionLineHelper(Image line, StateButton attackerState, StateButton targetState)
    {
        line.transform.position = (attackerState.transform.position + targetState.transform.position) / 2;
        Vector3 direction = attackerState.transform.position - targetState.transform.position;
        line.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90f);
    }
    /// <summary>
    /// Records a state changing hands and updates the losing side; callers invoke it before the
    /// state is reparented to its conqueror. Our losses leave the border list and may hand a ready
    /// or pending military base to the conqueror; enemy losses go to that commander along with the
    /// attacker's country index.
    /// </summary>
    public void       LostThisState(StateButton lostState, StateButton attackerState)
    {
        Image line = GetOrCreateLineHelperImage();
        PositionLineHelper(line, attackerState, lostState);
        line.color = attackerState.stateImage.color;
        // Captures the state's last owner before the new one takes over, so ShowLineHelpers can show it again.
        PuzzleShapeOutline lostOutlineCtrl = lostState.transform.parent.GetComponent<PuzzleShapeOutline>();
        Color prevOwnerColor = lostState.stateImage.color; // state is still its old owner's child at this point
        Color prevOwnerLineColor = lostOutlineCtrl != null ? lostOutlineCtrl.outlineColor : prevOwnerColor;
        BattleHistoryRecord record = new BattleHistoryRecord
        {
            line = line,
            wasSuccessful = true,
            attackerState = attackerState,
            targetState = lostState,
            previousOwnerColor = prevOwnerColor,
            previousOwnerLineColor = prevOwnerLineColor,
            previousOwnerCountryIndex = _countryTransformToByteDictionary[lostState.transform.parent]
        };
        if (lostState.transform.parent == _countries[0])
        {
            line.transform.parent = _ourLineHelperBox;
            _ourActiveLineHelpers.Add(record);
            _numberOfOurStates--;
            _borderStates.Remove(lostState);
            // Our neighbours of a lost state now border its new owner.
            foreach (StateButton state in lostState.neighborStates)
            {
                if (state.transform.parent == _countries[0] && !_borderStates.Contains(state)) _borderStates.Add(state);
            }
            // A ready base is handed over directly; a pending one is also dropped from the three
            // countdown lists at its index.
            if (_militaryBase.Contains(lostState))
            {
                AddMilitaryBase(lostState, _countryTransformToByteDictionary[attackerState.transform.parent]);
                _militaryBase.Remove(lostState);
            }
            else if (_newMilitaryBases.Contains(lostState))
            {
                AddMilitaryBase(lostState, _countryTransformToByteDictionary[attackerState.transform.parent]);
                int pendingIndex = _newMilitaryBases.IndexOf(lostState);
                _newMilitaryBasesTimers.RemoveAt(pendingIndex);
                _newMilitaryBasesTimersNumber.RemoveAt(pendingIndex);
                _newMilitaryBases.Remove(lostState);
            }
        }
        else
        {
            line.transform.parent = _enemyLineHelperBox;
            _enemyActiveLineHelpers.Add(record);
            _warCommandersList[_countryTransformToByteDictionary[lostState.transform.parent] - 1].LostThisState(lostState, _countryTransformToByteDictionary[attackerState.transform.parent]);
        }
    }
    /// <summary>
    /// Logs a repelled attack with a black line in the box of the side whose state was attacked.
    /// </summary>
    public void       RecordFailedAttack(StateButton targetState, StateButton attackerState)
    {
        Image line = GetOrCreateLineHelperImage();
        PositionLineHelper(line, attackerState, targetState);
        line.color = Color.black;
        // wasSuccessful=false - ShowLineHelpers keeps this line's own black color and draws no
        // border on it (the state never changes hands).
        BattleHistoryRecord record = new BattleHistoryRecord { line = line, wasSuccessful = false, attackerState = attackerState, targetState = targetState, previousOwnerColor = Color.clear, previousOwnerLineColor = Color.clear };
        if (targetState.transform.parent == _countries[0])
        {
            line.transform.parent = _ourLineHelperBox;
            _ourActiveLineHelpers.Add(record);
        }
        else
        {
            line.transform.parent = _enemyLineHelperBox;
            _enemyActiveLineHelpers.Add(record);
        }
    }
    /// <summary>
    /// Makes the state ours and one of our border states. A state in _specialStates fires event 200
    /// plus its index, so the first special state fires 200.
    /// </summary>
    void              ConqueredState(StateButton conqState)
    {
        conqState.transform.parent = _countries[0].transform;
        _numberOfOurStates++;
        if (!_borderStates.Contains(conqState)) _borderStates.Add(conqState);
        conqState.stateImage.color = Color.white;
        if (MapEventsHandler.instance != null) MapEventsHandler.instance.OnStateConquered(conqState);
        if (Array.IndexOf(_specialStates, conqState) != -1)
        {
            EventHandler.instance.PlayEvent((byte)(Array.IndexOf(_specialStates, conqState) + 200));
        }
        // Keeps LookCenter's framing wide enough to include the new state.
        UpdateFarthestStates(conqState);
    }
    public int        GetConqueredStates()
    {
        return _conqueredStatesInThisKing;
    }
    public void       SetConqueredStatesToZero()
    {
        _conqueredStatesInThisKing = 0;
    }
    /// <summary>
    /// For us (index 0) a captured base starts a countdown of 2, shown by the state's child 0 text
    /// and advanced by HandleYearEvents. Any other conqueror receives it through its commander's
    /// AddMilitaryBase with false.
    /// </summary>
    public void       AddMilitaryBase(StateButton state, byte conquererIndex)
    {
        if (conquererIndex == 0)
        {
            _newMilitaryBases.Add(state);
            _newMilitaryBasesTimers.Add(state.transform.GetChild(0).GetComponent<RTLTextMeshPro>());
            _newMilitaryBasesTimers[_newMilitaryBasesTimers.Count - 1].gameObject.SetActive(true);
            _newMilitaryBasesTimersNumber.Add(2);
            _newMilitaryBasesTimers[_newMilitaryBasesTimers.Count - 1].text = 2.ToString();
        }
        else
        {
            _warCommandersList[conquererIndex - 1].AddMilitaryBase(state, false);
        }
    }
    public byte       GetByteOfCountry(Transform t)
    {
        return _countryTransformToByteDictionary[t];
    }
    public void       RLHand()
    {
        RLHand_isR(!_isRightHand);
    }
    public void       RLHand_isR(bool b)
    {
        _isRightHand = b;
        ApplyHandLayout();
    }
    // Mirrors the map tool panel and the buttons to the other side for left-handed play,
    // keeping texts and the groups in _keepUnmirrored readable.
    void              ApplyHandLayout()
    {
        if (MenuManager.instance != null) MenuManager.instance.MenuRightHand(_isRightHand);
        RectTransform leftPanel = _mapTool.parent as RectTransform;
        if (leftPanel == null) return;
        // The first call stores the scene layout as the right-hand one, and later calls restore or
        // mirror from that snapshot, so repeated switching does not drift.
        if (!_handLayoutCaptured)
        {
            _arcsRightLayout = new HandLayout(leftPanel);
            _buttonsRightLayout = new HandLayout(_buttonsParent);
            _handLayoutCaptured = true;
        }
        _arcsRightLayout.Apply(leftPanel, !_isRightHand, true);
        _buttonsRightLayout.Apply(_buttonsParent, !_isRightHand, false);
        // Each element that has to stay readable gets an x scale of this sign: positive for right
        // hand, negative for left to cancel the mirrored parent.
        float sign = _isRightHand ? 1f : -1f;
        SetScaleXSign(_mapToolConfirm.transform, sign);
        foreach (RectTransform group in _keepUnmirrored)
        {
            if (group == null) continue;
            foreach (Transform child in group) SetScaleXSign(child, sign);
        }
        // Every text in the panel, inactive ones included, is flipped back, except texts inside a
        // kept group, which the loop above already handled.
        foreach (TMP_Text text in leftPanel.GetComponentsInChildren<TMP_Text>(true))
        {
            if (!IsInsideKeptGroup(text.transform, leftPanel)) SetScaleXSign(text.transform, sign);
        }
    }
    /// <summary>
    /// True when an ancestor of t below root is one of _keepUnmirrored.
    /// </summary>
    private bool IsInsideKeptGroup(Transform t, Transform root)
    {
        for (Transform p = t.parent; p != null && p != root; p = p.parent)
            if (Array.IndexOf(_keepUnmirrored, p) >= 0) return true;
        return false;
    }
    /// <summary>
    /// Sets the sign of the x scale and keeps its size: 0.8 with sign -1 becomes -0.8, and -0.8
    /// with sign 1 becomes 0.8.
    /// </summary>
    private static void SetScaleXSign(Transform t, float sign)
    {
        Vector3 s = t.localScale;
        s.x = Mathf.Abs(s.x) * sign;
        t.localScale = s;
    }
    public void       ActiveCommanders()
    {
        _isWarBegins = true;
    }
    /// <summary>
    /// Frames our territory. Zoom is the smallest of the screen-to-span ratio on each axis and 2.5,
    /// each span running from the outer edge of one extreme state to the outer edge of the opposite
    /// one: a 900 by 1440 area over spans of 600 and 400 gives min(1.5, 3.6, 2.5) = 1.5. The centre
    /// is the midpoint of those outer edges.
    /// </summary>
    public void       LookCenter(bool instantWatch = false)
    {
        float targetZoom = Mathf.Min(_screenSize.x / (_farthestStates[0].transform.localPosition.x + _farthestStates[0].rect.width / 2 - (_farthestStates[1].transform.localPosition.x - _farthestStates[1].rect.width / 2)), _screenSize.y / (_farthestStates[2].transform.localPosition.y + _farthestStates[2].rect.height / 2 - (_farthestStates[3].transform.localPosition.y - _farthestStates[3].rect.height / 2)), 2.5f);
        if (instantWatch)
        {
            WorldMap.instance.InstantWatchPosition(new Vector2((_farthestStates[0].transform.position.x + _farthestStates[0].rect.width / 2 + _farthestStates[1].transform.position.x - _farthestStates[1].rect.width / 2) / 2, (_farthestStates[2].transform.position.y + _farthestStates[2].rect.height / 2 + _farthestStates[3].transform.position.y - _farthestStates[3].rect.height / 2) / 2), targetZoom);
        }
        else
        {
            WorldMap.instance.WatchPosition(new Vector2((_farthestStates[0].transform.position.x + _farthestStates[0].rect.width / 2 + _farthestStates[1].transform.position.x - _farthestStates[1].rect.width / 2) / 2, (_farthestStates[2].transform.position.y + _farthestStates[2].rect.height / 2 + _farthestStates[3].transform.position.y - _farthestStates[3].rect.height / 2) / 2), targetZoom);
        }
    }
    public void       PremissionToSelectLifeTime(bool b)
    {
        _premissionToSelectLifeTime = b;
    }

    /// <summary>
    /// The state's saved ID, its index in _stateButtonsList, or -1 when it is not listed.
    /// </summary>
    public short       GetStateId(StateButton state)
    {
        return (short)(_stateButtonsList.IndexOf(state));
    }
    public short[]     GetFarthestStatesID()
    {
        short[] IDs = new short[4];
        for (short i = 0; i < 4; i++)
        {
            IDs[i] = (short)(_stateButtonsList.IndexOf(_farthestStates[i].GetComponent<StateButton>()));
        }
        return IDs;
    }
    /// <summary>
    /// Save form of every soldier, ours and enemy: soldier count mapped to the IDs of the states
    /// holding that many, read back by SaveFound.
    /// </summary>
    public Dictionary<byte, List<short>> GetSoldierNumTOStateIDListDictionary()
    {
        Dictionary<byte, List<short>> soldierNumTOStateIDListDictionary = new();
        foreach (EnemyWarCommander commander in _warCommandersList)
        {
            foreach (var item in commander.GetStateSoldierDictionary())
            {
                if (soldierNumTOStateIDListDictionary.ContainsKey(item.Value.countt))
                {
                    soldierNumTOStateIDListDictionary[item.Value.countt].Add((short)_stateButtonsList.IndexOf(item.Key));
                }
                else
                {
                    soldierNumTOStateIDListDictionary.Add(item.Value.countt, new List<short>() { (short)_stateButtonsList.IndexOf(item.Key) });
                }
            }
        }
        foreach (var item in _stateSoldierDictionary)
        {
            if (soldierNumTOStateIDListDictionary.ContainsKey(item.Value.countt))
            {
                soldierNumTOStateIDListDictionary[item.Value.countt].Add((short)_stateButtonsList.IndexOf(item.Key));
            }
            else
            {
                soldierNumTOStateIDListDictionary.Add(item.Value.countt, new List<short>() { (short)_stateButtonsList.IndexOf(item.Key) });
            }
        }
        return soldierNumTOStateIDListDictionary;
    }
    public List<int>   GetOurBorderStates()
    {
        List<int> borders = new();
        foreach (var item in _borderStates)
        {
            borders.Add(_stateButtonsList.IndexOf(item));
        }
        return borders;
    }
    /// <summary>
    /// Per commander, each of its border lists as state IDs; a null list becomes an empty one so
    /// positions stay aligned for SaveFound.
    /// </summary>
    public List<List<List<short>>> GetEnemyBorderStates()
    {
        List<List<List<short>>> list = new List<List<List<short>>>();
        for (int j = 0; j < _warCommandersList.Count; j++)
        {
            list.Add(new List<List<short>>());
            int i = 0;
            foreach (var item in _warCommandersList[j].InBorders)
            {
                list[j].Add(new List<short>());
                if (item != null)
                {
                    foreach (StateButton state in item)
                    {
                        list[j][i].Add((short)_stateButtonsList.IndexOf(state));
                    }
                }
                i++;
            }
        }
        return list;
    }
    /// <summary>
    /// Per commander, each planned war as [own state ID, enemy state ID].
    /// </summary>
    public List<List<List<short>>> GetEnemyWarSides()
    {
        List<List<List<short>>> list = new List<List<List<short>>>();
        for (int j = 0; j < _warCommandersList.Count; j++)
        {
            list.Add(new List<List<short>>());
            int i = 0;
            foreach (var item in _warCommandersList[j].PlannedWars)
            {
                list[j].Add(new List<short>());
                list[j][i].Add((short)_stateButtonsList.IndexOf(item.ourState));
                list[j][i].Add((short)_stateButtonsList.IndexOf(item.enemyState));
                i++;
            }
        }
        return list;
    }
    public List<PlayerData.DataWarsManager.BattleHistoryEntry> GetOurBattleHistory()
    {
        return BuildBattleHistorySaveData(_ourActiveLineHelpers);
    }
    public List<PlayerData.DataWarsManager.BattleHistoryEntry> GetEnemyBattleHistory()
    {
        return BuildBattleHistorySaveData(_enemyActiveLineHelpers);
    }
    /// <summary>
    /// Flattens each record into state IDs and color channels; the line itself is not stored and is
    /// rebuilt on load.
    /// </summary>
    List<PlayerData.DataWarsManager.BattleHistoryEntry> BuildBattleHistorySaveData(List<BattleHistoryRecord> records)
    {
        List<PlayerData.DataWarsManager.BattleHistoryEntry> entries = new List<PlayerData.DataWarsManager.BattleHistoryEntry>();
        for (int i = 0; i < records.Count; i++)
        {
            entries.Add(new PlayerData.DataWarsManager.BattleHistoryEntry
            {
                wasSuccessful = records[i].wasSuccessful,
                attackerStateId = (short)_stateButtonsList.IndexOf(records[i].attackerState),
                targetStateId = (short)_stateButtonsList.IndexOf(records[i].targetState),
                previousOwnerColorR = records[i].previousOwnerColor.r,
                previousOwnerColorG = records[i].previousOwnerColor.g,
                previousOwnerColorB = records[i].previousOwnerColor.b,
                previousOwnerColorA = records[i].previousOwnerColor.a,
                previousOwnerLineColorR = records[i].previousOwnerLineColor.r,
                previousOwnerLineColorG = records[i].previousOwnerLineColor.g,
                previousOwnerLineColorB = records[i].previousOwnerLineColor.b,
                previousOwnerLineColorA = records[i].previousOwnerLineColor.a,
                previousOwnerCountryIndex = records[i].previousOwnerCountryIndex
            });
        }
        return entries;
    }
    /// <summary>
    /// Rebuilds saved lines under the side's box: successful lines take the attacker's current
    /// color and failed ones black, and the previous-owner data is kept for ShowLineHelpers.
    /// SaveFound calls it after InitMap, so those colors are the loaded owners'.
    /// </summary>
    void       LoadBattleHistory(List<PlayerData.DataWarsManager.BattleHistoryEntry> savedRecords, bool isOur)
    {
        if (savedRecords == null) return;
        List<BattleHistoryRecord> activeList = isOur ? _ourActiveLineHelpers : _enemyActiveLineHelpers;
        Transform root = isOur ? _ourLineHelperBox : _enemyLineHelperBox;
        for (int i = 0; i < savedRecords.Count; i++)
        {
            PlayerData.DataWarsManager.BattleHistoryEntry entry = savedRecords[i];
            StateButton attacker = _stateButtonsList[entry.attackerStateId];
            StateButton target = _stateButtonsList[entry.targetStateId];
            Image line = GetOrCreateLineHelperImage();
            PositionLineHelper(line, attacker, target);
            line.color = entry.wasSuccessful ? attacker.stateImage.color : Color.black;
            line.transform.parent = root;
            activeList.Add(new BattleHistoryRecord
            {
                line = line,
                wasSuccessful = entry.wasSuccessful,
                attackerState = attacker,
                targetState = target,
                previousOwnerColor = new Color(entry.previousOwnerColorR, entry.previousOwnerColorG, entry.previousOwnerColorB, entry.previousOwnerColorA),
                previousOwnerLineColor = new Color(entry.previousOwnerLineColorR, entry.previousOwnerLineColorG, entry.previousOwnerLineColorB, entry.previousOwnerLineColorA),
                previousOwnerCountryIndex = entry.previousOwnerCountryIndex
            });
        }
    }
    /// <summary>
    /// Turns a pack toward another state by quadrant: sprite 0 when the other state is below,
    /// sprite 1 when above, with a 180-degree y turn that mirrors it for below-right and
    /// above-left. Our states without soldiers are left alone, and enemy states are turned by their
    /// commander.
    /// </summary>
    public void        SetSoldierSpriteAngle(StateButton baseStateButton, StateButton enemyStateButton)
    {
        if (baseStateButton.transform.parent == _countries[0])
        {
            if (!_stateSoldierDictionary.ContainsKey(baseStateButton))
            {
                return;
            }
            Vector2 direction2D = enemyStateButton.transform.position - baseStateButton.transform.position;
            if (direction2D.x < 0)
            {
                if (direction2D.y < 0)
                {
                    _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[0];
                    _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 0, 0);
                }
                else
                {
                    _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[1];
                    _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 180, 0);
                }
            }
            else
            {
                if (direction2D.y < 0)
                {
                    _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[0];
                    _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 180, 0);
                }
                else
                {
                    _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[1];
                    _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 0, 0);
                }
            }
        }
        else
        {
            _warCommandersList[_countryTransformToByteDictionary[baseStateButton.transform.parent] - 1].SetSoldierSpriteAngle(baseStateButton, enemyStateButton);
        }
    }
    /// <summary>
    /// Moves a pack among _soldierBox's children so siblings stay ordered from highest to lowest y:
    /// it moves forward while it sits above its previous sibling and backward while below its next.
    /// Later siblings draw on top, so lower soldiers cover higher ones. The child has to be a
    /// direct child of _soldierBox.
    /// </summary>
    public void        UpdateSoldierSiblingIndex(Transform child)
    {
        int siblingIndex = child.GetSiblingIndex();
        float referenceY = child.position.y;
        while (siblingIndex > 0 && referenceY > _soldierBox.GetChild(siblingIndex - 1).position.y)
        {
            child.SetSiblingIndex(siblingIndex - 1);
            siblingIndex--;
        }
        int maxSiblingIndex = _soldierBox.childCount - 1;
        while (siblingIndex < maxSiblingIndex && referenceY < _soldierBox.GetChild(siblingIndex + 1).position.y)
        {
            child.SetSiblingIndex(siblingIndex + 1);
            siblingIndex++;
        }
        return;
    }
    /// <summary>
    /// Slides the effect from where it is to target over 0.6 s, holds one frame, then parks it at
    /// party 2's position and hides it.
    /// </summary>
    private IEnumerator ArmyPartyMover(Transform target)
    {
        float time = 0;
        _armyPartyMoverEffect.gameObject.SetActive(true);
        Vector3 startPos = _armyPartyMoverEffect.position;
        while (time < 0.6f)
        {
            time += Time.deltaTime;
            float t = time / 0.6f;
            _armyPartyMoverEffect.position = Vector3.Lerp(startPos, target.position, t);
            yield return null;
        }
        _armyPartyMoverEffect.position = target.position;
        yield return null;
        _armyPartyMoverEffect.position = CardManager.instance.GetPartyPosition(2);
        _armyPartyMoverEffect.gameObject.SetActive(false);
    }
    /// <summary>
    /// When filler 2's alpha is above 0.9, fades both effect images by a total alpha of 1 and grows
    /// the first by twice its start scale over 0.35 s (scale 1 ends near 3), then restores alpha
    /// and scale and hides them.
    /// </summary>
    private IEnumerator ArmyPartyScaler()
    {
        if (CardManager.instance.GeFillerAlpha(2) > 0.9f)
        {
            float duration = 0.35f;
            float time = 0;
            _armyPartyScalerEffect[0].transform.parent.gameObject.SetActive(true);
            Color startColor = new Color(0, 0, 0, 1);
            Color tempColor = new Color();
            Vector3 startScale = _armyPartyScalerEffect[0].rectTransform.localScale;
            Vector3 targetScale = startScale * 2;
            while (time < duration)
            {
                tempColor = startColor * (Time.deltaTime / duration);
                time += Time.deltaTime;
                _armyPartyScalerEffect[0].color -= tempColor;
                _armyPartyScalerEffect[0].rectTransform.localScale += targetScale * (Time.deltaTime / duration);
                _armyPartyScalerEffect[1].color -= tempColor;
                yield return null;
            }
            _armyPartyScalerEffect[0].color = new Color(_armyPartyScalerEffect[0].color.r, _armyPartyScalerEffect[0].color.g, _armyPartyScalerEffect[0].color.b, 1);
            _armyPartyScalerEffect[0].rectTransform.localScale = startScale;
            _armyPartyScalerEffect[1].color = new Color(_armyPartyScalerEffect[1].color.r, _armyPartyScalerEffect[1].color.g, _armyPartyScalerEffect[1].color.b, 1);
            _armyPartyScalerEffect[0].transform.parent.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// With the saddle, shows the second-energy counter and sets both icons to white; without,
    /// hides the counter and sets the icons to 20% of their current color at full alpha.
    /// </summary>
    public void        MagicSaddleActivate()
    {
        if (_magicalSaddle)
        {
            _twoEnergyIcon[0].color = Color.white;
            _twoEnergyIcon[1].color = Color.white;
            _twoEnergyDoublePoint.SetActive(true);
            _twoEnergyText.gameObject.SetActive(true);
        }
        else
        {
            Color dimmedColor = _twoEnergyIcon[0].color * 0.2f;
            dimmedColor = new Color(dimmedColor.r, dimmedColor.g, dimmedColor.b, 1f);
            _twoEnergyIcon[0].color = dimmedColor;
            _twoEnergyIcon[1].color = dimmedColor;
            _twoEnergyDoublePoint.SetActive(false);
            _twoEnergyText.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Toggles one side's history box. Each toggle first stops the pulses it started before; on
    /// showing, targets of successful records pulse as described below, while failed records only
    /// show their black line. previousOwnerCountryIndex is checked against _countries before use.
    /// </summary>
    public void ShowLineHelpers(bool isOur)
    {
        Transform targetBox = isOur ? _ourLineHelperBox : _enemyLineHelperBox;
        List<BattleHistoryRecord> activeList = isOur ? _ourActiveLineHelpers : _enemyActiveLineHelpers;
        List<StateInnerOutline> highlightedList = isOur ? _ourHighlightedBattleStates : _enemyHighlightedBattleStates;
        bool nowActive = !targetBox.gameObject.activeSelf;
        targetBox.gameObject.SetActive(nowActive);
        foreach (StateInnerOutline highlightedState in highlightedList)
        {
            if (highlightedState != null) highlightedState.ClearColorPulse();
        }
        highlightedList.Clear();

        if (nowActive)
        {
            // Each conquered state pulses in the color of the owner it was taken from.
            for (int i = 0; i < activeList.Count; i++)
            {
                if (!activeList[i].wasSuccessful || activeList[i].targetState == null)
                {
                    continue;
                }
                StateInnerOutline battleStateInnerOutline = activeList[i].targetState.GetComponent<StateInnerOutline>();
                if (battleStateInnerOutline == null)
                {
                    continue;
                }
                PuzzleShapeOutline previousOwnerOutlineCtrl = activeList[i].previousOwnerCountryIndex < _countries.Count
                    ? _countries[activeList[i].previousOwnerCountryIndex].GetComponent<PuzzleShapeOutline>() : null;
                battleStateInnerOutline.SetColorPulse(activeList[i].previousOwnerColor, activeList[i].previousOwnerLineColor, previousOwnerOutlineCtrl, null, true);
                highlightedList.Add(battleStateInnerOutline);
            }
        }
    }
    public void        TutorialStatus(bool b)
    {
        _tutorial = b;
    }
    public bool        Tutorial
    {
        get
        {
            return _tutorial;
        }
    }
    public bool        MagicalSaddle
    {
        get
        {
            return _magicalSaddle;
        }
    }
    public int         ConqueredStatesInThisKing
    {
        get
        {
            return _conqueredStatesInThisKing;
        }
    }
    public bool        IsRightHand
    {
        get
        {
            return _isRightHand;
        }
    }
    public short       NumberOfOurStates
    {
        get
        {
            return _numberOfOurStates;
        }
    }

    /// <summary>
    /// Our pack type: adds the zzz marker object and the count of soldiers holding a second move to
    /// the shared pack fields.
    /// </summary>
    public class SoldierPackWM : SoldierPackWC
    {
        public GameObject zzz;
        public byte twoMoveAvailable = 0;
    }
    /// <summary>
    /// One history line with what is needed to save it and to redraw its target in the previous
    /// owner's colors.
    /// </summary>
    private class BattleHistoryRecord
    {
        public Image line;
        // wasSuccessful=true: the state changed hands and its previous owner can be shown again (see ShowLineHelpers).
        // Failed attacks (wasSuccessful=false) keep a plain black line.
        public bool wasSuccessful;
        public StateButton attackerState;
        public StateButton targetState;
        public Color previousOwnerColor;
        public Color previousOwnerLineColor;
        /// <summary>
        /// Index in _countries of the state's owner before the attack.
        /// </summary>
        public byte previousOwnerCountryIndex;
    }

    /// <summary>
    /// Snapshot of a RectTransform's placement; Apply restores it or writes its left-right mirror.
    /// </summary>
    [Serializable]
    private struct HandLayout
    {
        [SerializeField] private Vector2 _anchorMin;
        [SerializeField] private Vector2 _anchorMax;
        [SerializeField] private Vector2 _pivot;
        [SerializeField] private Vector2 _anchoredPosition;
        [SerializeField] private float _angle;
        [SerializeField] private Vector3 _scale;

        public HandLayout(RectTransform rt)
        {
            _anchorMin = rt.anchorMin;
            _anchorMax = rt.anchorMax;
            _pivot = rt.pivot;
            _anchoredPosition = rt.anchoredPosition;
            _angle = rt.localEulerAngles.z;
            _scale = rt.localScale;
        }

        public void Apply(RectTransform rt, bool mirrored, bool mirrorContent)
        {
            if (!mirrored)
            {
                rt.anchorMin = _anchorMin;
                rt.anchorMax = _anchorMax;
                rt.pivot = _pivot;
                rt.anchoredPosition = _anchoredPosition;
                rt.localEulerAngles = new Vector3(0f, 0f, _angle);
                rt.localScale = _scale;
                return;
            }
            // Mirroring swaps and reflects the x anchors and reflects the pivot and x position:
            // anchors 0 to 0.3 become 0.7 to 1, a pivot of 0.2 becomes 0.8 and x 50 becomes -50.
            // With mirrorContent the rotation is reversed and the x scale made negative so the
            // contents flip as well.
            rt.anchorMin = new Vector2(1f - _anchorMax.x, _anchorMin.y);
            rt.anchorMax = new Vector2(1f - _anchorMin.x, _anchorMax.y);
            rt.pivot = new Vector2(1f - _pivot.x, _pivot.y);
            rt.anchoredPosition = new Vector2(-_anchoredPosition.x, _anchoredPosition.y);
            if (mirrorContent)
            {
                rt.localEulerAngles = new Vector3(0f, 0f, -_angle);
                rt.localScale = new Vector3(-Mathf.Abs(_scale.x), _scale.y, _scale.z);
            }
        }
    }
}
