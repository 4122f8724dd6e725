/*
 * Runs a card-swiping game on a Unity UI. It holds the card on show as a text part and a number
 * part, applies the chosen side's effects to four gauge fill bars, picks the next card and plays
 * the card animations. NextCard handles each swipe: it animates the effects, checks for death
 * through IsDead and IsInDanger, chooses the next card (a follow-up, a card due from the year
 * queue, a map-event card or a new root card) and disables CardController. An animation coroutine
 * then calls SetupCard and turns input back on unless the tutorial/blackjack, map or new-year flag
 * is set. Every third main card goes through ReadyForNextYear, which advances the year, adds tax
 * to gauge 3 and saves. SaveFound or SaveNotFound must run first, because both call SetupGame
 * before the first animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference. Awake sets it for the first component and destroys the GameObject of
    /// any later one.
    /// </summary>
    public static CardManager instance;
    // Public settings
    [SerializeField]
    private bool _stoneOfTruth = false;
    [SerializeField]
    private Sprite[] _deathCardSpriteArray = new Sprite[16];

    /// <summary>
    /// Deck-card RectTransforms that AddNewCards animates (index i % 5, so up to five are used) and
    /// NudgeNewCard sways.
    /// </summary>
    [SerializeField] private List<RectTransform> _newCardsAddingToDeck = new List<RectTransform>();

    [Header("Sprites")]
    [SerializeField] private Sprite _defaultBackground;
    [SerializeField] private Sprite _deathBackground;
    [SerializeField] private Sprite _avalonBackground;

    [SerializeField] private Sprite _defaultBarsSprite;
    [SerializeField] private Sprite _deathBarsSprite;
    [SerializeField] private Sprite _avalonBarsSprite;
    
    [SerializeField] private Sprite _defaultFooterBar;
    [SerializeField] private Sprite _deathFooterBar;
    [SerializeField] private Sprite _avalonFooterBar;
    
    [Header("Colors")]
    [SerializeField] private List<Color> _deathColors;
    [SerializeField] private List<Color> _avalonColors;

    [Header("Cards")]
    [SerializeField] private List<CardNumberData> _inQueueCardsList;     
    /// <summary>
    /// Absolute year from which the queued card at the same index may be drawn, stored as delay
    /// plus the _year at queuing time.
    /// </summary>
    [SerializeField] private List<int> _inQueueCardsYears;        
    /// <summary>
    /// Character portraits. SetupCard indexes them by card id / 2000 - 4, uses entry 1 as a
    /// fallback, and SetBackCardSprite uses entry 0.
    /// </summary>
    [SerializeField] private List<Sprite> _charactersSpritesList;
    /// <summary>
    /// Character names, read at the same index as _charactersSpritesList. SetCardTextName
    /// overwrites them three at a time.
    /// </summary>
    [SerializeField] private List<string> _characterNamesList;
    
    [Header("Card UIs' Refrences")]
    [SerializeField] private Image _playcardImage;
    [SerializeField] private RTLTextMeshPro _question;
    [SerializeField] private RTLTextMeshPro _characterNameText;
    [SerializeField] private RTLTextMeshPro _rightAnswerText;
    [SerializeField] private RTLTextMeshPro _leftAnswerText;
    [SerializeField] private RTLTextMeshPro _backcardText;
    [SerializeField] private Animator _questionAnimator;
    [SerializeField] private GameObject _backCard;
    [SerializeField] private Image _hourglass;
    [SerializeField] private Canvas _cardCanvas;

    /// <summary>
    /// The two accessory cards. SetupCard shows them after ShowCardAccessoriesOnNextCard, and
    /// MagicItemsAnimation flies entry 0 into an inventory slot.
    /// </summary>
    [SerializeField] private Transform[] _cardsAccessoryTransforms = new Transform[2];
    /// <summary>
    /// Effect circles, indexed by SetPartiesCircle as i (right side, small), i+4 (right, large),
    /// i+8 (left, small) and i+12 (left, large) for gauge i.
    /// </summary>
    [SerializeField] private GameObject[] _partiesCircle;
    /// <summary>
    /// Effect numbers, written at index i for the right side and i+8 for the left side of gauge i.
    /// </summary>
    [SerializeField] private List<RTLTextMeshPro> _partiesNum;
    
    [Header("Parties")]
    [SerializeField] private Image[] _partyBackgrounds = new Image[4];
    [SerializeField] private Image[] _partyBorder = new Image[4];
    [SerializeField] private Image[] _auxiliaryParty = new Image[4];
    /// <summary>
    /// Gauge bars. Each fillAmount, from 0 to 1, is the gauge's value, and reaching 1 or 0 after a
    /// swipe's effect counts as death.
    /// </summary>
    [SerializeField] private Image[] _paritesFiller = new Image[4];
    [SerializeField] private Image[] _paritesIcon = new Image[4];
    /// <summary>
    /// Skull shown over the gauge that caused a death outside the tutorial; all of them are hidden
    /// on entering Avalon.
    /// </summary>
    [SerializeField] private GameObject[] _paritesSkeletonHead = new GameObject[4];
    
    [SerializeField] private Image _backgroundImage;
    /// <summary>
    /// Entry 0 takes the footer sprite and entries 1 and 2 take the bar sprite when the look
    /// switches between default, death and Avalon.
    /// </summary>
    [SerializeField] private Image[] _barsImages;

    [Header("UI")]
    [SerializeField] private Image[] _inventoryHolder = new Image[4];
    [SerializeField] private Image[] _footerBarDesorations = new Image[3];

    // Public UI References
    [SerializeField] private RTLTextMeshPro _yearInPowerText;
    [SerializeField] private RTLTextMeshPro _yearText;
    [SerializeField] private GameObject _map;
    [SerializeField] private Sprite _arrow;
    [SerializeField] private Image _menuArrowCircle;
    [SerializeField] private Animator _eye;

    [SerializeField] private Animator _mapButton;
    [SerializeField] private Animator _warFlagAnimator;

    [SerializeField] private GameObject[] _inventories = new GameObject[4];
    
    [SerializeField] private Image _avalonLight;
    [SerializeField] private Animator _taxesTextGameObject;

    [Header("Aduio")]
    [SerializeField] private List<AudioClip> _audioClips;

    // Private variables
    // Cards' data
    private List<CardTextData> _cardsList;
    
    // Card UIs' refrences
    private Animator _cardAnimator;

    /// <summary>
    /// The card being shown. Text and numbers are always replaced as a pair so that SetupCard reads
    /// matching data.
    /// </summary>
    private CardTextData _showCardTexts;
    private CardNumberData _showCardNumbers;
    
    // Other UIs
    private Color _backgroundMainColor;
    
    // Level variables
    private bool _isInAvalon = false;
    private int _yearInPower = 0;
    /// <summary>
    /// Year shown on screen. GetYear and GetYearInPower report one more than the stored values.
    /// </summary>
    private int _year = 106;
    private short _numberAchievementGained = 0;
    private short _numberShowedCards = 0;
    /// <summary>
    /// Counts main cards drawn this year. It is incremented only in SelectFromMainCards, and at 3
    /// ReadyForNextYear rolls the year and resets it to 0.
    /// </summary>
    private short _numberMainCardsThisYear = 0;
    private int _numberOfDeaths = 0;
    /// <summary>
    /// Set on a death outside the tutorial. Together with _isInAvalon it steers NextCard and
    /// RevealAnimation through the Avalon transition.
    /// </summary>
    private bool _isKingDead = false;
    /// <summary>
    /// Set just before AvalonLight's final NextCard so that the next Back/RevealAnimation clears it
    /// and skips enabling CardController once.
    /// </summary>
    private bool _isKingDeadDebug = false;

    /// <summary>
    /// Death texts supplied by SetDeathList, read through _deathIndex.
    /// </summary>
    private CardTextData[] _deathCardArray = new CardTextData[16];
    /// <summary>
    /// Permutation of 0–15. Slot gauge*4 holds the "gauge full" death and gauge*4+2 the "gauge
    /// empty" death; each swaps with the slot after it when used, so two cards alternate per
    /// outcome.
    /// </summary>
    private int[] _deathIndex = new int[16];
    
    // Main scripts
    private PlayerData _playerData;
    /// <summary>
    /// Scratch tuple for AssetBundleManager lookups that return text and numbers together.
    /// </summary>
    private (CardTextData, CardNumberData) _nextCardResult;

    // Game logic process related variables
    private bool _isBlackJackOrTutorialRunning = false;
    private bool _isTutorialRunning = true;
    private bool _isMapOpen = false;
    private bool _isSetupped = false;
    /// <summary>
    /// Per gauge, whether AuxiliarySlider previewed a gain, which tells TurnOffAuxiliarySliders to
    /// restore the fill from the auxiliary bar.
    /// </summary>
    private bool[] _auxiliaryGreen = new bool[4];

    // Detecting choice
    private bool _isRight;

    private bool _CancelReveal = false;
    /// <summary>
    /// Set by AvalonLight(true) so that the swipe animation of its own NextCard call is skipped
    /// once; Left/RightAnimation clear it.
    /// </summary>
    private bool _cancelRightLeft = false;
    /// <summary>
    /// One-shot request consumed by the next SetupCard.
    /// </summary>
    private bool _shouldTurnOnAccesories = false;

    // Save game related data
    private List<bool> _charactersSeen = new List<bool>();
    /// <summary>
    /// Ids of every card displayed at least once; its size is reported to MenuManager as the
    /// seen-card total.
    /// </summary>
    private HashSet<ushort> _cardsSeenHashSet = new HashSet<ushort>();
    private bool _isLightOn = false;

    /// <summary>
    /// Death-card portrait chosen by IsDead and shown by SetupCard while _isKingDead is set.
    /// </summary>
    private Sprite _deathSprite;
    private bool _permissionToCheckDeath = true;
    /// <summary>
    /// True from the year roll until the tax sequence ends. While set, the card animations do not
    /// re-enable CardController.
    /// </summary>
    private bool _isNewYear = false;
    /// <summary>
    /// Effect flags: 0–3 for the right answer, 4–7 for the left. SetPartiesCircle writes them and
    /// PartiesFillerActivator reads them.
    /// </summary>
    private bool[] _affectedParties = new bool[8];
    private bool[] _activeParties = new bool[4];
    private bool _activeHourGlassByEvent = false;
    /// <summary>
    /// Running shake coroutine per gauge; non-null means the gauge is shaking as a danger warning.
    /// </summary>
    private Coroutine[] _partiesVibrations = new Coroutine[4];

    /// <summary>
    /// Gauge 3 fill captured at the start of each NextCard, before any effect lands;
    /// BlacJackWithdrawingMoney returns it.
    /// </summary>
    private float _lastChangeToMoney;

    // Parties' filler colors
    private Color _partiesDeactiveColor;
    /// <summary>
    /// Derived in Awake from the first filler's colour. Active is full-alpha; inactive is the same
    /// colour at 70% brightness.
    /// </summary>
    private Color _partiesActiveColor;

    private void Awake()
    {
        // Keeps only the first instance as the shared singleton.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }

        _cardAnimator = _playcardImage.GetComponent<Animator>();
        InitializeDeathIndex();

        // One unseen flag per character sprite; SaveFound replaces this list with the saved one.
        for (var i = 0; i < _charactersSpritesList.Count; i++)
        {
            _charactersSeen.Add(false);
        }

        for (var i = 0; i < _activeParties.Length; i++)
        {
            _activeParties[i] = false;
        }

        // Example: a filler colour of (0.5, 0.8, 0.2) gives active (0.5, 0.8, 0.2, 1) and inactive
        // (0.35, 0.56, 0.14, 1).
        var fillerColor = _paritesFiller[0].color;
        _partiesActiveColor = new Color(fillerColor.r, fillerColor.g, fillerColor.b, 1f);
        _partiesDeactiveColor = new Color(_partiesActiveColor.r * 0.7f, _partiesActiveColor.g * 0.7f,
            _partiesActiveColor.b * 0.7f, _partiesActiveColor.a);

        // All gauges start dim; PartiesFillerActivator brightens those that the hovered answer
        // affects.
        for (var i = 0; i < _paritesFiller.Length; i++)
        {
            _paritesFiller[i].color = _partiesDeactiveColor;
        }
    }

    /// <summary>
    /// Identity permutation: each death slot starts by pointing at its own card.
    /// </summary>
    private void InitializeDeathIndex()
    {
        for (var i = 0; i < 16; i++)
        {
            _deathIndex[i] = i;
        }
    }

    // Save Found-Setup
    public void SaveFound(PlayerData.DataCardManager dcm)
    {
        // First of all setup _inqueueCardList
        _stoneOfTruth = dcm.stoneOfTruth;
        // The queue is rebuilt from saved ids, and the saved years list is used as is, so both
        // must have the same length and order.
        _inQueueCardsList = AssetBundleManager.instance.FindNumberTimeCardList(dcm.queueCardsID);
        _inQueueCardsYears = dcm.queueCardsYears;
        // UpdateYearsAnimation sets _year and its text before its first yield. The next line then
        // overwrites _year and SetupGame rewrites the text, so what remains is the bump animation.
        StartCoroutine(UpdateYearsAnimation(dcm.year - _year, dcm.yearInPower));
        _year = dcm.year;
        _yearInPower = dcm.yearInPower;
        _numberShowedCards = dcm.numberShowedCards;
        _numberOfDeaths = dcm.numberOfDeaths;
        _deathIndex = dcm.deathIndex;
        // The seen-card set and the character flags are taken from the save data object itself.
        _cardsSeenHashSet = dcm.cardsSeenHashSet;
        _charactersSeen = dcm.charactersSeen;
        _lastYearMapVisited = dcm.lastYearMapVisited;

        // MenuManager gets the restored totals here; after this, SetupCard reports each new card
        // or character as an increment of 1.
        MenuManager.instance.NewCardSeen((ushort)_cardsSeenHashSet.Count);
        MenuManager.instance.NewCharacterSeen((byte)_charactersSeen.FindAll(seen => seen).Count);

        // Gauge values are restored directly, without the slider animation.
        for (var i = 0; i < _paritesFiller.Length; ++i)
        {
            _paritesFiller[i].fillAmount = dcm.partysValue[i];
        }

        for (var i = 0; i < dcm.activeInventories.Length; ++i)
        {
            _inventories[i].SetActive(dcm.activeInventories[i]);
        }
        
        // SetupGame draws a root card to show first; the restored queue is drawn from later, once
        // its years come due.
        SetupGame();
    
        _isSetupped = true;

        _eye.gameObject.SetActive(false);
    
        // Ids under 1000 are cards whose text goes on the back card (SetupCard applies the same
        // test), so they get the back animation instead of the reveal.
        if (_showCardNumbers.id / 1000 == 0)
        {
            StartCoroutine(BackAnimation());
        }
        else
        {
            StartCoroutine(RevealAnimation());
        }

        // The war flag appears one second after loading.
        StartCoroutine(WarFlagAfterSaveFound());
    }

    // Save Not Found-Setup
    public void SaveNotFound()
    {
        SetupGame();
    
        _isSetupped = true;
        // The start year counts as a map visit, so the forgot-the-map prompt in
        // SelectFromMainCards waits.
        _lastYearMapVisited = _year;
        
        // Deals ten cards into the deck. AddNewCards cycles indexes 0–4, so each of the five deck
        // cards animates twice.
        StartCoroutine(AddNewCards(10));

        if (_showCardNumbers.id / 1000 == 0)
        {
            StartCoroutine(BeginningBackAnimation());
        }
        else
        {
            StartCoroutine(BeginningRevealAnimation());
        }
    }

    // Setup Main Document
    private void SetupGame()
    {
        // The hash is computed here, and ReadyForNextYear reuses it, so SetupGame must run before
        // the first year roll.
        mapButtonAnimatorYearChangedHash = Animator.StringToHash("LSYearChanged");

        _nextCardResult = AssetBundleManager.instance.GetNextRootCard();
        _showCardTexts = _nextCardResult.Item1;
        _showCardNumbers = _nextCardResult.Item2;
    
        if (_stoneOfTruth)
        {
            // Applied once per setup; each call to eventStoneOfTruth shifts the circles another
            // step.
            eventStoneOfTruth();
        }

        _yearText.text = _year.ToString();
        _yearInPowerText.text = _yearInPower.ToString();
    
        MenuManager.instance.UpdateYear(_year);
        
        _eye.gameObject.SetActive(true);
        
        UIManager.instance.ShowMinigamesButton(true);

        _mapButton.SetTrigger(mapButtonAnimatorYearChangedHash);

        // Assist buttons stay suppressed until the tax coroutine below ends.
        CardController.instance.SetAssistButtonsSuppressed(true);

        // First tax: after one second, gauge 3 rises by 0.1 if its background is visible, and the
        // new-year state is then released.
        StartCoroutine(AddToPartyWithDelay(3, .1f, true));
    }

    // Main turning card functions
    public void NextCard(bool isright)
    {
        // Remembered so BackAnimation can pick the flip direction for this swipe.
        _isRight = isright;

        Debug.Log("NextCard");

        _lastChangeToMoney = _paritesFiller[3].fillAmount;
        // In Avalon, a swipe made right after the death starts the transition into Avalon; later
        // swipes ask DeathMenuController whether this one leads back out.
        if (_isInAvalon)
        {
            if (_isKingDead)
            {
                StartCoroutine(AvalonLight(true));
            }
            else
            {
                if (DeathMenuController.instance.NextCard(isright))
                {
                    StartCoroutine(AvalonLight(false));
                }
            }
        }
        else
        {
            // Effects are in hundredths of a gauge. For example, rightEffects[1] = -20 animates
            // gauge 1 down by 0.2. The fill only starts changing after 0.1 s, so IsDead below
            // still reads the pre-swipe values.
            if (_isRight)
            {
                for (byte i = 0; i < 4; ++i)
                {
                    if (_showCardNumbers.rightEffects[i] != 0)
                    {
                        StartCoroutine(PartySlidersAnimation(i, _showCardNumbers.rightEffects[i] / 100f));
                    }
                }
                EventHandler.instance.PlayEvent(_showCardNumbers.rightEventCard);
            }
            else
            {
                for (byte i = 0; i < 4; ++i)
                {
                    if (_showCardNumbers.leftEffects[i] != 0)
                    {
                        StartCoroutine(PartySlidersAnimation(i, _showCardNumbers.leftEffects[i] / 100f));
                    }
                }
                EventHandler.instance.PlayEvent(_showCardNumbers.leftEventCard);
            }
        }
        
        // Death is checked only outside Avalon and while allowed. IsDead may also start a gauge
        // shaking, or replace _showCardTexts and _deathSprite with a death card.
        if (!_isInAvalon && _permissionToCheckDeath && IsDead(isright))
        {
            // A tutorial death does not end the reign; all gauges animate back to 0.5.
            if (_isTutorialRunning)
            {
                ResetParties(false);

                DeathMenuController.instance.DeadInTutorial();
            }
            else
            {
                // A real death: DeathMenuController is notified and the whole HUD switches to the
                // death colours and sprites.
                _isKingDead = true;
                DeathMenuController.instance.KingComesToAvalon();
                
                // Making the background black
                _backgroundImage.sprite = _deathBackground;

                for (int i = 0; i < 4; i++)
                {
                    _inventoryHolder[i].color = _deathColors[0];
                    _partyBackgrounds[i].color = _deathColors[0];
                    _partyBorder[i].color = _deathColors[0];
                    _paritesIcon[i].color = _deathColors[0];
                    _paritesFiller[i].color = Color.black;
                }
                
                for (int i = 0; i < 3; i++)
                {
                    _footerBarDesorations[i].color = _deathColors[0];
                }
                
                _barsImages[0].sprite = _deathFooterBar;
                _barsImages[1].sprite = _deathBarsSprite;
                _barsImages[2].sprite = _deathBarsSprite;

                _menuArrowCircle.enabled = true;
                
                // Nullify cards' effect
                _showCardNumbers = Instantiate(_showCardNumbers);
                for (var i = 0; i < 4; ++i)
                {
                    _showCardNumbers.rightEffects[i] = 0;
                    _showCardNumbers.leftEffects[i] = 0;
                }
            }
        }
        
        else if (!_isInAvalon && !_isKingDead)
        {
            if (!_isBlackJackOrTutorialRunning)
            {
                // The card belongs to a map event: pull the next card from the event's own tree instead of the main queues
                if (MapEventsHandler.instance != null && MapEventsHandler.instance.OwnsCard(_showCardNumbers))
                {
                    if (MapEventsHandler.instance.TryGetNextCard(_showCardNumbers, _isRight, out var mapTextData, out var mapNumberData))
                    {
                        _showCardTexts = mapTextData;
                        _showCardNumbers = mapNumberData;
                    }
                    else
                    {
                        SelectFromMainCards();
                    }
                }
                else if (_isRight)
                {
                    if (_showCardNumbers.RightNextCard != null)
                    {
                        // A delayed follow-up is queued and a main card is shown now. For example,
                        // at _year 110 with delay 2 it becomes drawable once _year reaches 112.
                        if (_showCardNumbers.RightInQueueCardYear > 0)
                        {
                            _inQueueCardsList.Add(_showCardNumbers.RightNextCard);
                            _inQueueCardsYears.Add(_showCardNumbers.RightInQueueCardYear + _year);
                            SelectFromMainCards();
                        }
                        else
                        {
                            // An immediate follow-up is shown next and does not count toward the
                            // three main cards per year.
                            _nextCardResult = AssetBundleManager.instance.GetNextTimeCard(_showCardNumbers.RightNextCard);
                            _showCardTexts = _nextCardResult.Item1;
                            _showCardNumbers = _nextCardResult.Item2;
                        }
                    }
                    else
                    {
                        SelectFromMainCards();
                    }
                }
                else
                {
                    // Same handling as the right side, using the left answer's follow-up and
                    // delay.
                    if (_showCardNumbers.LeftNextCard != null)
                    {
                        if (_showCardNumbers.LeftInQueueCardYear > 0)
                        {
                            _inQueueCardsList.Add(_showCardNumbers.LeftNextCard);
                            _inQueueCardsYears.Add(_showCardNumbers.LeftInQueueCardYear + _year);
                            SelectFromMainCards();
                        }
                        else
                        {
                            _nextCardResult = AssetBundleManager.instance.GetNextTimeCard(_showCardNumbers.LeftNextCard);
                            _showCardTexts = _nextCardResult.Item1;
                            _showCardNumbers = _nextCardResult.Item2;
                        }
                    }
                    else
                    {
                        SelectFromMainCards();
                    }
                }
            }
           
        }
        Debug.Log($"[ASSIST-DEBUG] NextCard: universal per-card disable at frame {Time.frameCount}, next card id={_showCardNumbers.id}");
        // Input stays off until one of the animation coroutines turns it back on.
        CardController.instance.enabled = false;

        // Ids below 100 take the back animation; all others swipe off in the chosen direction and
        // then reveal.
        if (_showCardNumbers.id < 100)
        {
            StartCoroutine(BackAnimation());
        }
        else if (_isRight)
        {
            StartCoroutine(RightAnimation());
        }
        else
        {
            StartCoroutine(LeftAnimation());
        }
    }
    
    // Used in NextCard function to select from _inQueueCardsList and _showStct
    private void SelectFromMainCards()
    {
        // First checking if there is any card ready in inQueueCardList
        for (short i = 0; i < _inQueueCardsList.Count; i++)
        {
            if (_inQueueCardsYears[i] <= _year)
            {
                _nextCardResult = AssetBundleManager.instance.GetNextTimeCard(_inQueueCardsList[i]);
                _showCardTexts = _nextCardResult.Item1;
                _showCardNumbers = _nextCardResult.Item2;

                _inQueueCardsList.RemoveAt(i);
                _inQueueCardsYears.RemoveAt(i);

                // Each of the three return paths counts one main card and calls ReadyForNextYear;
                // follow-up cards drawn in NextCard do neither.
                _numberMainCardsThisYear++;
                ReadyForNextYear();

                // Only this queued-card path checks the map. If the last stored visit year is 110,
                // the prompt fires once _year reaches 113.
                if (_lastYearMapVisited + 2 < _year)
                {
                    TutorialManager.instance.PlayerForgotToCheckMap();
                }
                
                return;
            }
        }

        // A scheduled minor event takes priority over a fresh root card
        if (!_isTutorialRunning && MapEventsHandler.instance != null
            && MapEventsHandler.instance.TryTakePendingStartCard(out CardTextData pendingTextData, out CardNumberData pendingNumberData))
        {
            _showCardTexts = pendingTextData;
            _showCardNumbers = pendingNumberData;

            _numberMainCardsThisYear++;
            ReadyForNextYear();
            return;
        }

        // If the scheduled minor event is not present, get a new card from the root
        _nextCardResult = AssetBundleManager.instance.GetNextRootCard();
        _showCardTexts = _nextCardResult.Item1;
        _showCardNumbers = _nextCardResult.Item2;
        Debug.Log("_showCardNumbers: " +  _showCardNumbers.id.ToString());
        _numberMainCardsThisYear++;
        ReadyForNextYear();
    }

    private bool IsDead(bool isRight)
    {
        // This first pass stops the warning shake on any gauge that this swipe's effect no longer
        // pushes to a bound, and resets that gauge's tilt.
        for (int i = 0; i < 4; i++)
        {
            if (_partiesVibrations[i] is not null)
            {
                var tempPartSliderValue = _paritesFiller[i].fillAmount;
                if (isRight)
                    tempPartSliderValue += _showCardNumbers.rightEffects[i] / 100f;
                else
                    tempPartSliderValue += _showCardNumbers.leftEffects[i] / 100f;
                bool isIt = tempPartSliderValue >= 1f || tempPartSliderValue <= 0f;
                if (!isIt)
                {
                    StopCoroutine(_partiesVibrations[i]);
                    _partiesVibrations[i] = null;
                    // The shake rotates the background's grandparent, so the reset is applied to
                    // that same transform.
                    _partyBackgrounds[i].rectTransform.parent.parent.localRotation = Quaternion.identity;
                }
            }
        }

        // IsInDanger encodes the gauge and the direction. Subtracting 1 gives the death slot:
        // gauge 2 over the top gives 9, so slot 8, and 8 / 4 is gauge 2.
        int isDeadIndex = IsInDanger(isRight);
        
        if (isDeadIndex != 0)
        {
            isDeadIndex -= 1;
            if (isRight)
            {
                // With a follow-up on this side, death is put off: the gauge shakes as a warning
                // and false lets the follow-up play.
                if (_showCardNumbers.RightNextCard != null)
                {
                    if(_partiesVibrations[isDeadIndex/4] is not null)
                        StopCoroutine(_partiesVibrations[isDeadIndex / 4]);
                    _partiesVibrations[isDeadIndex / 4] = 
                        StartCoroutine(ShakeAnimation(_partyBackgrounds[isDeadIndex / 4].rectTransform.parent.parent));

                    DeathMenuController.instance.DangerInNextCards();
                    
                    return false;
                }
                
                // Example: with _deathIndex[8] = 8 and [9] = 9, card 8 is shown and the swap makes
                // the next overflow of gauge 2 show card 9, then 8 again.
                _showCardTexts = _deathCardArray[_deathIndex[isDeadIndex]];
                _deathSprite = _deathCardSpriteArray[_deathIndex[isDeadIndex]];
                // Change card in index for the next time
                var temp = _deathIndex[isDeadIndex];
                _deathIndex[isDeadIndex] = _deathIndex[isDeadIndex + 1];
                _deathIndex[isDeadIndex + 1] = temp;

                // Skulls are not shown for tutorial deaths.
                if(!_isTutorialRunning)
                    _paritesSkeletonHead[isDeadIndex / 4].SetActive(true);
                
                return true;
            }
            else
            {
                // Mirror of the right-side branch, using the left follow-up.
                if (_showCardNumbers.LeftNextCard != null)
                {
                    if(_partiesVibrations[isDeadIndex/4] is not null)
                        StopCoroutine(_partiesVibrations[isDeadIndex / 4]);
                    _partiesVibrations[isDeadIndex / 4] = 
                        StartCoroutine(ShakeAnimation(_partyBackgrounds[isDeadIndex / 4].rectTransform.parent.parent));
                    DeathMenuController.instance.DangerInNextCards();
                    return false;
                }
                
                _showCardTexts = _deathCardArray[_deathIndex[isDeadIndex]];
                _deathSprite = _deathCardSpriteArray[_deathIndex[isDeadIndex]];
                var temp = _deathIndex[isDeadIndex];
                _deathIndex[isDeadIndex] = _deathIndex[isDeadIndex + 1];
                _deathIndex[isDeadIndex + 1] = temp;

                if(!_isTutorialRunning)
                    _paritesSkeletonHead[isDeadIndex / 4].SetActive(true);
                
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns 0 when every gauge stays strictly between 0 and 1 after this side's effect.
    /// Otherwise it returns the first gauge i that hits a bound: i*4+1 for at or above 1, i*4+3 for
    /// at or below 0. Example: fill 0.9 plus effect 15 gives 1.05, so gauge 1 returns 5.
    /// </summary>
    private int IsInDanger(bool isRight)
    {
        for (int i = 0; i < 4; i++)
        {
            if (isRight)
            {
                if (_paritesFiller[i].fillAmount + _showCardNumbers.rightEffects[i] / 100f >= 1)
                {
                    return i * 4 + 1;
                }
                else if (_paritesFiller[i].fillAmount + _showCardNumbers.rightEffects[i] / 100f <= 0)
                {
                    return i * 4 + 3;
                }
            }
            else
            {
                if (_paritesFiller[i].fillAmount + _showCardNumbers.leftEffects[i] / 100f >= 1)
                {
                    return i * 4 + 1;
                }
                else if (_paritesFiller[i].fillAmount + _showCardNumbers.leftEffects[i] / 100f <= 0)
                {
                    return i * 4 + 3;
                }
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Runs until stopped through _partiesVibrations. It uses unscaled time, so it keeps swinging
    /// when timeScale is 0. Each 0.3 s half-swing goes from -angle to +angle and then reverses.
    /// </summary>
    private IEnumerator ShakeAnimation(Transform target, float angle = 1f, float duration = 0.3f)
    {
        float timer = 0f;
        bool right = true;

        while (true)
        {
            float from = right ? -angle : angle;
            float to = right ? angle : -angle;

            timer += Time.unscaledDeltaTime;
            float t = timer / duration;

            // At the end of a half-swing, t is clamped so the swing lands exactly on the target
            // angle before the direction flips.
            if (t >= 1f)
            {
                t = 1f;
                timer = 0f;
                right = !right;
            }

            // smoothstep curve — natural ease-in-out swing
            t = t * t * (3f - 2f * t);

            target.localRotation = Quaternion.Euler(
                0f, 0f,
                Mathf.LerpUnclamped(from, to, t)
            );

            yield return null;
        }
    }

    // Used in NextCard function in above.
    private void ResetParties(bool isItForce = false)
    {
        if (isItForce)
        {
            for (var i = 0; i < _paritesFiller.Length; i++)
            {
                _paritesFiller[i].fillAmount = .5f;
            }
        }
        else
        {
            for (byte i = 0; i < 4; ++i)
            {
                StartCoroutine(PartySlidersAnimation(i, -(_paritesFiller[i].fillAmount - .5f)));
            }
        }
    }

    // Animator's opening and closing functions
    #region Animators' closing and opening functions
    private IEnumerator LeftAnimation()
    {
        // With the cancel flag set, the swipe trigger is skipped but the same 0.2 s delay is kept,
        // and the flag is consumed. Either way the reveal follows.
        if (!_cancelRightLeft)
        {
            // The animator is enabled only for the 0.2 s the swipe trigger needs, then switched
            // off again.
            _cardAnimator.enabled = true;
            _cardAnimator.SetTrigger("IsLeft");
            yield return new WaitForSeconds(.2f);
            _cardAnimator.enabled = false;
        }
        else
        {
            yield return new WaitForSeconds(.2f);
            _cancelRightLeft = false;
        }

        StartCoroutine(RevealAnimation());
    }

    private IEnumerator RightAnimation()
    {
        if (!_cancelRightLeft)
        {
            _cardAnimator.enabled = true;
            _cardAnimator.SetTrigger("IsRight");
            yield return new WaitForSeconds(.2f);
            _cardAnimator.enabled = false;
        }
        else
        {
            yield return new WaitForSeconds(.2f);
            _cancelRightLeft = false;
        }
        
        StartCoroutine(RevealAnimation());
    }

    /// <summary>
    /// SetupCard runs first, so the new face is in place before the flip starts.
    /// </summary>
    private IEnumerator BackAnimation()
    {
        SetupCard();

        _cardAnimator.enabled = true;
        if(_isRight)
            _cardAnimator.SetTrigger("IsBackRight");
        else
            _cardAnimator.SetTrigger("IsBackLeft");

        yield return new WaitForSeconds(0.5f);
        _cardAnimator.enabled = false;

        // After AvalonLight's exit NextCard, this pass only clears the flag and leaves
        // CardController off.
        if (_isKingDeadDebug)
        {
            _isKingDeadDebug = false;
        }
        else if (!_isBlackJackOrTutorialRunning && !_isMapOpen && !_isNewYear){
            Debug.Log($"[ASSIST-DEBUG] BackAnimation: enabling CardController at frame {Time.frameCount}");
            CardController.instance.enabled = true;} else {
            Debug.Log($"[ASSIST-DEBUG] BackAnimation: SKIPPED enabling CardController at frame {Time.frameCount} (isBlackJackOrTutorial={_isBlackJackOrTutorialRunning}, isMapOpen={_isMapOpen}, isNewYear={_isNewYear})");
        }
    }
    
    /// <summary>
    /// Opening variant of BackAnimation. After the flip it plays IsBeginning, and
    /// BeginningDebugForMysteryProblem restores input half a second later under the usual
    /// conditions.
    /// </summary>
    private IEnumerator BeginningBackAnimation()
    {
        yield return new WaitForSeconds(0.5f);
        _backCard.SetActive(true);
        _playcardImage.gameObject.SetActive(true);
            
        // Setting card's visual data
        SetupCard();

        _cardAnimator.enabled = true;
        _cardAnimator.SetTrigger("IsBackRight");
        
        yield return new WaitForSeconds(0.8f);
        Beginning();
        CardController.instance.IsBeginning();

        StartCoroutine(BeginningDebugForMysteryProblem());
    }
    
    private IEnumerator RevealAnimation()
    {
        // On the swipe that starts AvalonLight(true), this reveal (reached through
        // Right/LeftAnimation) hides the card and clears _isKingDead well before AvalonLight's
        // one-second wait ends. AvalonLight's inner NextCard therefore goes to DeathMenuController
        // instead of starting the transition again.
        if (_isKingDead && _isInAvalon)
        {
            _cardAnimator.GetComponent<Image>().enabled = false;
            _isKingDead = false;
            yield break;
        }
        
        SetupCard();

        _cardAnimator.enabled = true;
        _questionAnimator.enabled = true;
        _questionAnimator.SetTrigger("ShowQuestion");
        _cardAnimator.SetTrigger("IsReveal");

        yield return new WaitForSeconds(0.5f);
        _cardAnimator.enabled = false;
        _questionAnimator.enabled = false;

        if (_isKingDeadDebug)
        {
            _isKingDeadDebug = false;
        }
        else if (!_isBlackJackOrTutorialRunning && !_isMapOpen && !_isNewYear)
        {
            Debug.Log($"[ASSIST-DEBUG] RevealAnimation: enabling CardController at frame {Time.frameCount}");
            CardController.instance.enabled = true;
        }
        else
        {
            Debug.Log($"[ASSIST-DEBUG] RevealAnimation: SKIPPED enabling CardController at frame {Time.frameCount} (isBlackJackOrTutorial={_isBlackJackOrTutorialRunning}, isMapOpen={_isMapOpen}, isNewYear={_isNewYear})");
        }
    }
    
    /// <summary>
    /// Opening variant of RevealAnimation; it finishes in one frame and leaves the card animator
    /// enabled for IsBeginning.
    /// </summary>
    private IEnumerator BeginningRevealAnimation()
    {
        _backCard.SetActive(true);
        _playcardImage.gameObject.SetActive(true);
        SetupCard();

        _cardAnimator.enabled = true;
        _questionAnimator.enabled = true;
        _questionAnimator.SetTrigger("ShowQuestion");
        _questionAnimator.enabled = false;
        
        Beginning();
        CardController.instance.IsBeginning();

        StartCoroutine(BeginningDebugForMysteryProblem());

        yield return null;
    }

    /// <summary>
    /// Leaves the animator enabled; IsNotBeginningCardAnimator switches it off later.
    /// </summary>
    public void Beginning()
    {
        _cardAnimator.enabled = true;
        _cardAnimator.SetTrigger("IsBeginning");
    }

    // This function is being called through CardController
    public void IsNotBeginningCardAnimator()
    {
        // Acts only while the animator is still on, so CardController.NotBeginning is called once
        // per beginning animation.
        if (_cardAnimator.enabled)
        {
            _cardAnimator.enabled = false;
            CardController.instance.NotBeginning();
        }
    }
    #endregion Animators' closing and opening functions
    
    // Prepare card for reveal
    private void SetupCard()
    {
        if (_shouldTurnOnAccesories)
        {
            _shouldTurnOnAccesories = false;
            _cardsAccessoryTransforms[0].gameObject.SetActive(true);
            _cardsAccessoryTransforms[1].gameObject.SetActive(true);
        }
        _rightAnswerText.text = _showCardTexts.rightAnswer;
        _leftAnswerText.text = _showCardTexts.leftAnswer;

        // While dead, the death text and portrait are shown, and displaying them sets _isInAvalon,
        // so the next swipe follows NextCard's Avalon branch.
        if (_isKingDead)
        {
            _question.text = _showCardTexts.question;
            TextMeshProSizeController.instance.UpdateTMProWidth();
            _playcardImage.sprite = _deathSprite;
            _isInAvalon = true;
            _backcardText.gameObject.SetActive(false);
        }
        else
        {
            // Only the first display of a card adds it to the set and to MenuManager's count.
            if (!_cardsSeenHashSet.Contains(_showCardNumbers.id))
            {
                _cardsSeenHashSet.Add(_showCardNumbers.id);
                MenuManager.instance.NewCardSeen(1);
            }

            if (_showCardNumbers.id / 1000 == 0)
            {
                _backcardText.gameObject.SetActive(true);
                _backcardText.text = _showCardTexts.question;
            }
            else
            {
                // Portrait index is id / 2000 - 4 and the seen-flag index is one lower. For
                // example, id 12000 gives sprite and name 2 and seen flag 1. Ids past the end of
                // the list use entry 1.
                if (_charactersSpritesList.Count > _showCardNumbers.id / 2000 - 4)
                {
                    _playcardImage.sprite = _charactersSpritesList[_showCardNumbers.id / 2000 - 4];
                    _characterNameText.text = _characterNamesList[_showCardNumbers.id / 2000 - 4];
                    if (!_charactersSeen[_showCardNumbers.id / 2000 - 5])
                    {
                        _charactersSeen[_showCardNumbers.id / 2000 - 5] = true;
                        MenuManager.instance.NewCharacterSeen(1);
                    }
                }
                else
                {
                    _playcardImage.sprite = _charactersSpritesList[1];
                    _characterNameText.text = _characterNamesList[1];
                }
                
                _question.text = _showCardTexts.question;
                TextMeshProSizeController.instance.UpdateTMProWidth();
                _backcardText.gameObject.SetActive(false);
            }
        }

        // A count of 2 with no follow-ups means the next main card drawn reaches 3 and rolls the
        // year. The event flag is consumed here.
        if (_activeHourGlassByEvent || 
            (_numberMainCardsThisYear == 2 && _showCardNumbers.LeftNextCard == null && _showCardNumbers.RightNextCard == null))
        {
            _hourglass.enabled = true;
            _hourglass.gameObject.SetActive(false);
            _activeHourGlassByEvent = false;
        }
        else
        {
            _hourglass.enabled = false;
        }

        SetPartiesCircle();
    }

    public void SetBackCardSprite()
    {
        _playcardImage.sprite = _charactersSpritesList[0];
    }

    /// <summary>
    /// Sorts each effect into zero, small or large (15 or more in either direction). Example:
    /// rightEffects[2] = 20 turns on circles 2 and 6 and sets _affectedParties[2]; -5 would turn on
    /// circle 2 only.
    /// </summary>
    private void SetPartiesCircle()
    {
        bool[] isPartyHasValue = new bool[8];
        for (int i = 0; i < 4; i++)
        {
            switch (_showCardNumbers.rightEffects[i])
            {
                case < 0 when _showCardNumbers.rightEffects[i] <= -15:
                    isPartyHasValue[i] = true;
                    _partiesCircle[i].SetActive(true);
                    _partiesCircle[i+4].SetActive(true);
                    _affectedParties[i] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i].gameObject.SetActive(true);
                        _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString();
                    }
                    break;
                case < 0:
                    isPartyHasValue[i] = true;
                    _partiesCircle[i].SetActive(true);
                    _partiesCircle[i+4].SetActive(false);
                    _affectedParties[i] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i].gameObject.SetActive(true);
                        _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString();
                    }
                    break;
                case >= 15:
                    isPartyHasValue[i] = true;
                    _partiesCircle[i].SetActive(true);
                    _partiesCircle[i+4].SetActive(true);
                    _affectedParties[i] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i].gameObject.SetActive(true);
                        _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString();
                    }
                    break;
                case > 0:
                    isPartyHasValue[i] = true;
                    _partiesCircle[i].SetActive(true);
                    _partiesCircle[i+4].SetActive(false);
                    _affectedParties[i] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i].gameObject.SetActive(true);
                        _partiesNum[i].text = _showCardNumbers.rightEffects[i].ToString();
                    }
                    break;
                default:
                    isPartyHasValue[i] = false;
                    _partiesCircle[i].SetActive(false);
                    _partiesCircle[i+4].SetActive(false);
                    _partiesNum[i].gameObject.SetActive(false);
                    _affectedParties[i] = false;
                    break;
            }
            switch (_showCardNumbers.leftEffects[i])
            {
                case < 0 when _showCardNumbers.leftEffects[i] <= -15:
                    isPartyHasValue[i+4] = true;
                    _partiesCircle[i+8].SetActive(true);
                    _partiesCircle[i+12].SetActive(true);
                    _affectedParties[i+4] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i+8].gameObject.SetActive(true);
                        _partiesNum[i+8].text = _showCardNumbers.leftEffects[i].ToString();
                    }
                    break;
                case < 0:
                    isPartyHasValue[i+4] = true;
                     _partiesCircle[i+8].SetActive(true);
                    _partiesCircle[i+12].SetActive(false);
                    _affectedParties[i+4] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i+8].gameObject.SetActive(true);
                        _partiesNum[i+8].text = _showCardNumbers.leftEffects[i].ToString();
                    }
                    break;
                case >= 15:
                    isPartyHasValue[i+4] = true;
                    _partiesCircle[i+8].SetActive(true);
                    _partiesCircle[i+12].SetActive(true);
                    _affectedParties[i+4] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i+8].gameObject.SetActive(true);
                        _partiesNum[i+8].text = _showCardNumbers.leftEffects[i].ToString();
                    }
                    break;
                case > 0:
                    isPartyHasValue[i+4] = true;
                    _partiesCircle[i+8].SetActive(true);
                    _partiesCircle[i+12].SetActive(false);
                    _affectedParties[i+4] = true;
                    if (_stoneOfTruth)
                    {
                        _partiesNum[i+8].gameObject.SetActive(true);
                        _partiesNum[i+8].text = _showCardNumbers.leftEffects[i].ToString();
                    }
                    break;
                default:
                    isPartyHasValue[i+4] = false;
                    _partiesCircle[i+8].SetActive(false);
                    _partiesCircle[i+12].SetActive(false);
                    _partiesNum[i+8].gameObject.SetActive(false);
                    _affectedParties[i+4] = false;
                    break;
            }
        }

        // Hands CardController the eight has-effect flags, in the same right 0–3, left 4–7 layout.
        CardController.instance.IsPartiesHaveValue = isPartyHasValue;
    }

    private void ReadyForNextYear()
    {
        // The year rolls on the third main card of the year.
        if (_numberMainCardsThisYear >= 3)
        {
            _isNewYear = true;
            Debug.Log($"[ASSIST-DEBUG] ReadyForNextYear: _isNewYear=true, starting tax sequence at frame {Time.frameCount}");
            CardController.instance.SetAssistButtonsSuppressed(true);
            
            // Update the longest yearInPower
            MenuManager.instance.UpdateLongestYearInPower(_yearInPower + 1);
            MenuManager.instance.UpdateYear(_year + 1);
            // The coroutine sets _year to _year + 1 before its first yield, so HandleYearEvents
            // below already receives the new year.
            StartCoroutine(UpdateYearsAnimation(_year + 1, _yearInPower + 1));
            
            WarsManager.instance.HandleYearEvents(_year);

            // Tax for the new year arrives one second later and ends the _isNewYear state.
            StartCoroutine(AddToPartyWithDelay(3, .1f, true));

            _numberMainCardsThisYear = 0;
            _mapButton.SetTrigger(mapButtonAnimatorYearChangedHash);

            _warFlagAnimator.gameObject.SetActive(true);

            // Save fresh in-progress data after each completed game year
            StartCoroutine(SaveTheYear());
        }
    }

    // The save waits until this swipe's gauge effects (0.6 s) have landed, and is taken before the
    // tax that a restored game pays again.
    private IEnumerator SaveTheYear()
    {
        // The save runs at 0.8 s, before the tax starts at 1 s in AddToPartyWithDelay.
        yield return new WaitForSeconds(0.8f);
        GameManager.instance.SaveTheGame();
    }

    public float GetArmyValue()
    {
        // Gauge 2's current fill, between 0 and 1.
        return _paritesFiller[2].fillAmount;
    }

    private IEnumerator AddToPartyWithDelay(byte partSliderIndex, float amount, bool isTaxes)
    {
        yield return new WaitForSeconds(1f);
        if (isTaxes)
        {
            // A gauge 3 background alpha below 0.9 means that gauge is faded out, so no tax is
            // taken, but the new-year state is still released.
            if (_partyBackgrounds[3].color.a < 0.9f)
            {
                _isNewYear = false;
                CardController.instance.SetAssistButtonsSuppressed(false);
                yield break;
            }
            // The Tax trigger fires twice, around the gauge change, one second apart.
            _taxesTextGameObject.SetTrigger("Tax");
            yield return new WaitForSeconds(0.5f);
            CardController.instance.PartyGoUp(3);
            StartCoroutine(PartySlidersAnimation(partSliderIndex, amount));
            yield return new WaitForSeconds(1f);
            _taxesTextGameObject.SetTrigger("Tax");
            _isNewYear = false;
            CardController.instance.SetAssistButtonsSuppressed(false);
            // During the tutorial, input is left for the tutorial to restore.
            if (!_isTutorialRunning)
                CardController.instance.enabled = true;
        }
        else
        {
            StartCoroutine(PartySlidersAnimation(partSliderIndex, amount));
        }
    }
    
    public void AddToParty(byte partSliderIndex, float amount)
    {
        StartCoroutine(PartySlidersAnimation(partSliderIndex, amount));
    }

    // Involved in AddToPartyWithDelay above
    public IEnumerator PartySlidersAnimation(byte partSliderIndex, float value)
    {
        var backgroundTempColor = _partyBackgrounds[partSliderIndex].color;

        Color tempColor;
        if (value > 0f)
        {
            // Two halves of (active - green) subtracted from an active-coloured filler leave pure
            // green. For example, active (0.4, 0.6, 0.8) ends at (0, 1, 0). The background moves
            // one sixth of the way.
            tempColor = _partiesActiveColor - Color.green;
            backgroundTempColor -= Color.green;

            value = Mathf.Min(1f - _paritesFiller[partSliderIndex].fillAmount, value);
        }
        else
        {
            tempColor = _partiesActiveColor - Color.red;
            backgroundTempColor -= Color.red;

            value = Mathf.Max(-_paritesFiller[partSliderIndex].fillAmount, value);
        }

        tempColor /= 2f;
        backgroundTempColor /= 12f;

        // Alpha is zeroed in both steps so the tint never changes transparency.
        tempColor = new Color(tempColor.r, tempColor.g, tempColor.b, 0f);
        backgroundTempColor = new Color(backgroundTempColor.r, backgroundTempColor.g, backgroundTempColor.b, 0f);

        for (short i = 0; i < 2; ++i)
        {
            _paritesFiller[partSliderIndex].color -= tempColor;
            _partyBackgrounds[partSliderIndex].color -= backgroundTempColor;
            yield return new WaitForSeconds(.05f);
        }

        // The fill moves in ten equal tenths of the clamped delta.
        value /= 10f;

        for (short i = 0; i < 10; ++i)
        {
            _paritesFiller[partSliderIndex].fillAmount += value;
            yield return new WaitForSeconds(.05f);
        }

        CardController.instance.PartiesGoDown();

        // The filler eases back to the inactive colour in two halves and is then set exactly. The
        // background gets back the same step it lost.
        tempColor = _partiesDeactiveColor - _paritesFiller[partSliderIndex].color;
        tempColor /= 2f;
        for (short i = 0; i < 2; ++i)
        {
            _paritesFiller[partSliderIndex].color += tempColor;
            _partyBackgrounds[partSliderIndex].color += backgroundTempColor;
            yield return new WaitForSeconds(.05f);
        }

        _paritesFiller[partSliderIndex].color = _partiesDeactiveColor;
    }

    public void ShowAchievementBanner(string achievmentString)
    {
    }

    // This is being called through OnClick
    public void TriggerCardController()
    {
        Debug.Log($"[ASSIST-DEBUG] TriggerCardController called at frame {Time.frameCount} (no confirmed caller found in code - if this ever logs, that assumption was wrong)");
        // Flips CardController on or off.
        if (CardController.instance.enabled)
        {
            CardController.instance.enabled = false;
        }
        else
        {
            CardController.instance.enabled = true;
        }
    }

    // This function is being called through Menu class
    public float[] GetPartysValue()
    {
        // A new array of the four fills, in gauge order.
        return new[]
            { _paritesFiller[0].fillAmount, _paritesFiller[1].fillAmount, _paritesFiller[2].fillAmount, _paritesFiller[3].fillAmount };
    }

    // This function correct card's text in case of changing language
    public void CorrectLanguage()
    {
        // Reloads the shown card by its numbers, in the current language.
        _nextCardResult = AssetBundleManager.instance.FindTheCard(_showCardNumbers);
        // Such a card keeps its texts; the next card comes in the new language.
        if (_nextCardResult.Item1 == null)
            return;
        _showCardTexts = _nextCardResult.Item1;
        _showCardNumbers = _nextCardResult.Item2;
        // Redraws the card with the new texts; it is already in the seen set, so the count does
        // not change.
        SetupCard();
    }

    public void eventStoneOfTruth()
    {
        // Every circle gets the arrow sprite, and both anchors move left by 0.06 of the parent
        // width on each call.
        foreach (var go in _partiesCircle)
        {
            go.GetComponent<Image>().sprite = _arrow;
            var rectTransform = go.GetComponent<RectTransform>();
            rectTransform.anchorMin -= new Vector2(0.06f,0);
            rectTransform.anchorMax -= new Vector2(0.06f,0);
        }
    }

    public void SetDeathList(CardTextData[] deathCardArray)
    {
        // IsDead indexes this array with _deathIndex values 0–15.
        _deathCardArray = deathCardArray;
    }

    public void ShowPartiesSlider(byte partySliderIndex, bool isShow)
    {
        StartCoroutine(ShowPartiesSliderAnimation(partySliderIndex,isShow));
    }

    /// <summary>
    /// Fades the gauge's filler, background, icon and border together. Show sets alpha to 0 and
    /// rises by 0.1 ten times. Hide sets alpha to 1, falls to 0 over about 0.125 s, then
    /// deactivates the parent.
    /// </summary>
    private IEnumerator ShowPartiesSliderAnimation(byte partySliderIndex, bool isShow)
    {
        Color tempHiderColor;
        if (isShow)
        {
            _partyBackgrounds[partySliderIndex].transform.parent.gameObject.SetActive(true);
            tempHiderColor = new Color(0, 0, 0, 0.1f);
            _paritesFiller[partySliderIndex].color -= new Color(0,0,0,_paritesFiller[partySliderIndex].color.a);
            _partyBackgrounds[partySliderIndex].color -= new Color(0,0,0,_partyBackgrounds[partySliderIndex].color.a);
            _paritesIcon[partySliderIndex].color -= new Color(0,0,0,_paritesIcon[partySliderIndex].color.a);
            _partyBorder[partySliderIndex].color -= new Color(0,0,0,_partyBorder[partySliderIndex].color.a);
        }
        else
        {
            tempHiderColor = new Color(0, 0, 0, -0.1f);
            _paritesFiller[partySliderIndex].color -= new Color(0,0,0,_paritesFiller[partySliderIndex].color.a -1);
            _partyBackgrounds[partySliderIndex].color -= new Color(0,0,0,_partyBackgrounds[partySliderIndex].color.a -1);
            _paritesIcon[partySliderIndex].color -= new Color(0,0,0,_paritesIcon[partySliderIndex].color.a -1);
            _partyBorder[partySliderIndex].color -= new Color(0,0,0,_partyBorder[partySliderIndex].color.a -1);
        }
        for (int i = 0; i < 10; i++)
        {
            _paritesFiller[partySliderIndex].color += tempHiderColor;
            _partyBackgrounds[partySliderIndex].color += tempHiderColor;
            _paritesIcon[partySliderIndex].color += tempHiderColor;
            _partyBorder[partySliderIndex].color += tempHiderColor;
            yield return new WaitForSeconds(0.0125f);
        }

        if (!isShow)
        {
            _partyBackgrounds[partySliderIndex].transform.parent.gameObject.SetActive(false);
        }
    }

    public Sprite GetCharacter(int characterIndex)
    {
        return _charactersSpritesList[characterIndex];
    }

    // This function sets up the next card data to instance.
    public void SetupForBlackjack(string question,string right, string left, CardNumberData cardNumberBlackjack)
    {
        // Sets the next card's data without redrawing; SetupCard reads it when the card is next
        // displayed.
        _showCardTexts = ScriptableObject.CreateInstance<CardTextData>();
        _showCardTexts.question = question;
        _showCardTexts.rightAnswer = right;
        _showCardTexts.leftAnswer = left;
        _showCardNumbers = cardNumberBlackjack;
    }
    
    public void SetupForBlackjack(CardTextData cardTextData, CardNumberData cardNumberBlackjack)
    {
        _showCardTexts = cardTextData;
        _showCardNumbers = cardNumberBlackjack;
    }
    
    public void SetupForBlackjack(string question,string right, string left, CardNumberData cardNumberBlackjack, float moneyWins)
    {
        // This overload first animates gauge 3 by the winnings, clamped like any other gauge
        // change.
        StartCoroutine(PartySlidersAnimation(3, moneyWins));
        
        _showCardTexts = ScriptableObject.CreateInstance<CardTextData>();
        _showCardTexts.question = question;
        _showCardTexts.rightAnswer = right;
        _showCardTexts.leftAnswer = left;
        _showCardNumbers = cardNumberBlackjack;
    }

    public void SetBlackJackOrTutorialStatus(bool b)
    {
        // Also blocks NextCard's card selection and the animations' input re-enable while set.
        _isBlackJackOrTutorialRunning = b;
        CardController.instance.SetAssistButtonsSuppressed(b);
    }

    public void SetBlackJackQueueCard()
    {
        // Queues the current card again at the current year plus its right-side delay.
        _inQueueCardsList.Add(_showCardNumbers);
        _inQueueCardsYears.Add(_showCardNumbers.RightInQueueCardYear + _year);
    }

    public void PlayBlackJack()
    {
        
    }

    public void MapStatus(bool b)
    {
        // Besides the map, MagicItemsAnimation uses this flag to keep the animations from turning
        // input back on.
        _isMapOpen = b;
    }

    public void WriteInQuestion(string s)
    {
        _question.text = s;
        TextMeshProSizeController.instance.UpdateTMProWidth();
    }

    private IEnumerator BeginningDebugForMysteryProblem()
    {
        // Restores input half a second after a beginning animation unless blackjack, tutorial, map
        // or new year is active.
        yield return new WaitForSeconds(0.5f);

        if (!_isBlackJackOrTutorialRunning && !_isMapOpen && !_isNewYear)
        {
            Debug.Log($"[ASSIST-DEBUG] BeginningDebugForMysteryProblem: enabling CardController at frame {Time.frameCount}");
            CardController.instance.enabled = true;
        }
        else
        {
            Debug.Log($"[ASSIST-DEBUG] BeginningDebugForMysteryProblem: SKIPPED enabling CardController at frame {Time.frameCount} (isBlackJackOrTutorial={_isBlackJackOrTutorialRunning}, isMapOpen={_isMapOpen}, isNewYear={_isNewYear})");
        }
    }

    public IEnumerator EffectGlitch()
    {
        // Works on clones, so the real circles keep their state.
        var tempPartiesCircle = new List<GameObject>();
        foreach (var VARIABLE in _partiesCircle)
        {
            tempPartiesCircle.Add(Instantiate(VARIABLE, VARIABLE.transform.parent));
        }

        foreach (var VARIABLE in tempPartiesCircle)
        {
            VARIABLE.SetActive(false);
        }

        // Every 0.2 s the lit clone moves on. At i = 4, clone 0 appears small, 3 is enlarged, 2 is
        // small and 1 is hidden; clones 4–7 repeat this. Starting at 4 keeps every index
        // non-negative.
        for (int i = 4; i < 100000; i++)
        {
            
            tempPartiesCircle[i % 4].SetActive(true);
            tempPartiesCircle[i % 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            tempPartiesCircle[(i - 1) % 4].transform.localScale = new Vector3(0.6f,0.6f,0.6f);
            tempPartiesCircle[(i - 2) % 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            tempPartiesCircle[(i - 3) % 4].SetActive(false);
        
            tempPartiesCircle[i % 4 + 4].SetActive(true);
            tempPartiesCircle[i % 4 + 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            tempPartiesCircle[(i - 1) % 4 + 4].transform.localScale = new Vector3(0.6f,0.6f,0.6f);
            tempPartiesCircle[(i - 2) % 4 + 4].transform.localScale = new Vector3(0.45f,0.45f,0.45f);
            tempPartiesCircle[(i - 3) % 4 + 4].SetActive(false);
            
            yield return new WaitForSeconds(0.2f);
        }
    }

    public void HideParties(byte exceptPartyIndex = 4)
    {
        for (var i = 0; i < 4; ++i)
        {
            _partyBackgrounds[i].enabled = false;
        }

        // Passing 5 leaves all four backgrounds disabled.
        if (exceptPartyIndex != 5)
            _partyBackgrounds[exceptPartyIndex].enabled = true;
    }
    
    public IEnumerator AddNewCards(int numberOfNewCards)
    {
        // One offset for every card, taken from the first card's rect: -2.2 times its x position
        // and a quarter of its height downward, plus an 8° tilt.
        var deltaMove = new Vector3(_newCardsAddingToDeck[0].rect.position.x * -2.2f, _newCardsAddingToDeck[0].rect.height * -0.25f, 0);
        var deltaAngle = new Vector3(0, 0, 8);
        for (var i = 0; i < numberOfNewCards; i++)
        {
            // Cards start 0.15 s apart, so with ten cards indexes 0–4 each animate twice.
            StartCoroutine(AddANewCardAnimation(i % 5, deltaMove, deltaAngle));
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Indexes in the middle of AddANewCardAnimation; NudgeNewCard leaves those cards alone.
    /// </summary>
    private readonly HashSet<int> _newCardAdding = new HashSet<int>();
    /// <summary>
    /// Running nudge per index. A null value means the last nudge finished.
    /// </summary>
    private readonly Dictionary<int, Coroutine> _newCardNudges = new Dictionary<int, Coroutine>();

    // The new cards, if already in the deck: subtle slide-to-the-left and back, with a gentle rotation.
    // Indexes for the 5 cards that can be added.
    [Header("\"Already in the deck\" nudge (see NudgeNewCard)")]
    [Tooltip("How far the card slides out to the left, as a fraction of the card's own width.")]
    [SerializeField] private float _newCardNudgeOutWidthRatio = 0.12f;
    [Tooltip("Peak sway rotation in degrees.")]
    [SerializeField] private float _newCardNudgeRotation = 6f;
    [Tooltip("How many left-right sways during the nudge.")]
    [SerializeField] private float _newCardNudgeSways = 2f;
    [SerializeField] private float _newCardNudgeDuration = 0.7f;

    public void NudgeNewCard(int index = 0)
    {
        // Ignores out-of-range indexes, cards being added and cards already nudging.
        if (index < 0 || index >= _newCardsAddingToDeck.Count)
            return;
        if (_newCardAdding.Contains(index))
            return;
        if (_newCardNudges.TryGetValue(index, out var running) && running != null)
            return;
        _newCardNudges[index] = StartCoroutine(NudgeNewCardRoutine(index));
    }

    private IEnumerator NudgeNewCardRoutine(int index)
    {
        var card = _newCardsAddingToDeck[index];
        var parent = card.parent as RectTransform;
        // Anchors are a fraction of the parent's width, so a parent without width cannot be used;
        // the slot is freed first.
        if (parent == null || parent.rect.width <= 0f)
        {
            _newCardNudges[index] = null;
            yield break;
        }

        // The card swings around a fixed base and is put back onto it at the end.
        var baseMin = card.anchorMin;
        var baseMax = card.anchorMax;
        var baseEuler = card.localEulerAngles;

        // Example: a card 100 wide, a parent 500 wide and ratio 0.12 give an anchor shift of
        // 0.024.
        var outAnchor = card.rect.width * _newCardNudgeOutWidthRatio / parent.rect.width;

        float t = 0f;
        while (t < _newCardNudgeDuration)
        {
            t += Time.deltaTime;
            var f = Mathf.Clamp01(t / _newCardNudgeDuration);
            var envelope = Mathf.Sin(Mathf.PI * f); // 0 -> 1 -> 0, so it settles back

            var shift = new Vector2(-outAnchor * envelope, 0f);
            card.anchorMin = baseMin + shift;
            card.anchorMax = baseMax + shift;

            // The sine envelope scales the sway, so it is zero at both ends; with 2 sways the card
            // rocks through two full cycles.
            var sway = _newCardNudgeRotation * envelope * Mathf.Sin(2f * Mathf.PI * _newCardNudgeSways * f);
            card.localEulerAngles = new Vector3(baseEuler.x, baseEuler.y, baseEuler.z + sway);

            yield return null;
        }

        // Restores the exact base pose, removing any small offset from the last frame.
        card.anchorMin = baseMin;
        card.anchorMax = baseMax;
        card.localEulerAngles = baseEuler;
        _newCardNudges[index] = null;
    }
    
    private IEnumerator AddANewCardAnimation(int index, Vector3 deltaMove, Vector3 deltaAngle)
    {
        var card = _newCardsAddingToDeck[index];
        _newCardAdding.Add(index);
        // Moves the card to sibling slot 5 among its siblings.
        card.transform.SetSiblingIndex(5);
        
        // The card jumps back by the offset and then eases forward to where it stood.
        card.transform.position -= deltaMove;
        card.transform.eulerAngles -= deltaAngle;
        card.gameObject.SetActive(true);

        var startPos = card.position;
        var startRot = card.eulerAngles;

        var targetPos = startPos + deltaMove;
        var targetRot = startRot + deltaAngle;

        float duration = 0.7f;
        float t = 0f;

        // Quartic ease-out: halfway through the 0.7 s, eased is 1 - 0.5^4 = 0.9375.
        while (t < duration)
        {
            float normalized = t / duration;

            // ease-out quartic (feels natural)
            float eased = 1f - Mathf.Pow(1f - normalized, 4f);

            card.position = Vector3.Lerp(startPos, targetPos, eased);
            card.eulerAngles = Vector3.Lerp(startRot, targetRot, eased);

            t += Time.deltaTime;
            yield return null;
        }

// ensure exact final values
        card.position = targetPos;
        card.eulerAngles = targetRot;
        
        // Frees the index for NudgeNewCard.
        _newCardAdding.Remove(index);
    }

    // Show the two accessory cards on the NEXT call to SetupCard; they're then left enabled.
    public void ShowCardAccessoriesOnNextCard()
    {
        _shouldTurnOnAccesories = true;
    }

    // Hides or reveals the two accessory cards.
    public void SetCardAccessoriesVisible(bool visible)
    {
        _cardsAccessoryTransforms[0].gameObject.SetActive(visible);
        _cardsAccessoryTransforms[1].gameObject.SetActive(visible);
    }

    public void PlayMagicItemAnimation(string animatorTrigger, int inventoryIndex)
    {
        StartCoroutine(MagicItemsAnimation(animatorTrigger, inventoryIndex));
    }

    /// <summary>
    /// The card numbers being shown, including the zeroed clone made on death.
    /// </summary>
    public CardNumberData CurrentCardNumbers => _showCardNumbers;

    private IEnumerator MagicItemsAnimation(string s, int inventoryIndex)
    {
        // Input is locked and the map flag is set, so no reveal re-enables input during the item
        // sequence. The canvas is raised to sorting order 6 until the end.
        CardController.instance.SetInputLocked(true);
        MapStatus(true);

        _cardCanvas.sortingOrder = 6;
        yield return new WaitForSeconds(1);

        _cardAnimator.enabled = true;

        AudioManager.instance.PlaySFX(_audioClips[0]);

        _cardAnimator.SetTrigger(s);

        // Waits 6.1 s for the triggered item animation before moving the accessory.
        yield return new WaitForSeconds(6.1f);

        _cardAnimator.enabled = false;

        var elapsed = 0f;
        var startPosition = (Vector2)_cardsAccessoryTransforms[0].position;
        var startScale = (Vector2)_cardsAccessoryTransforms[0].localScale;
        // Scale that makes the accessory as wide as the inventory slot; for example, a slot 80
        // wide and an accessory 200 wide give 0.4.
        var endScale = Vector2.one * (_inventories[inventoryIndex].GetComponent<RectTransform>().rect.width /
                                      (_cardsAccessoryTransforms[0]).GetComponent<RectTransform>().rect.width);
        while (elapsed < 0.5f)
        {
            elapsed += Time.deltaTime;

            // Lerp clamps t, so the accessory arrives at 0.2 s and stays there until the 0.5 s
            // loop ends.
            _cardsAccessoryTransforms[0].position =
                Vector2.Lerp(startPosition, _inventories[inventoryIndex].transform.position, elapsed / 0.2f);
            _cardsAccessoryTransforms[0].localScale =
                Vector2.Lerp(startScale, endScale, elapsed / 0.2f);

            yield return null;
        }
        
        _cardsAccessoryTransforms[0].position = _inventories[inventoryIndex].transform.position;
        _cardsAccessoryTransforms[0].localScale = endScale;
        
        // Clears the map flag, shows the inventory slot, hides both accessories and restores the
        // canvas order before unlocking input.
        MapStatus(false);
        
        _inventories[inventoryIndex].SetActive(true);
        
        _cardsAccessoryTransforms[0].gameObject.SetActive(false);
        _cardsAccessoryTransforms[1].gameObject.SetActive(false);

        _isLightOn = true;

        _cardCanvas.sortingOrder = 1;

        CardController.instance.SetInputLocked(false);
        Debug.Log($"[ASSIST-DEBUG] Excalibur flow: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }
    
    public void CallSetupCardAndRevealAnimation()
    {
        // LeftAnimation leads into RevealAnimation, which runs SetupCard again.
        SetupCard();
        StartCoroutine(LeftAnimation());
    }
    
    public List<int> GetInQueueCardsID()
    {
        // Ids in queue order, matching InQueueCardsYears index for index in the save.
        var tempList = new List<int>();
        for (var i = 0; i < _inQueueCardsList.Count; i++)
        {
            tempList.Add(_inQueueCardsList[i].id);
        }

        return tempList;
    }
    
    /// <summary>
    /// Previews an effect. For a gain, the auxiliary bar keeps the old fill and the filler grows
    /// green: 0.5 with +0.2 gives aux 0.5 and fill 0.7. For a loss, the aux bar shows the lower
    /// level (0.3) and the filler turns red.
    /// </summary>
    public void AuxiliarySlider(byte index, float value)
    {
        _auxiliaryParty[index].gameObject.SetActive(true);
        if (value > 0)
        {
            _auxiliaryParty[index].fillAmount = _paritesFiller[index].fillAmount;
            _paritesFiller[index].fillAmount += value;
            _paritesFiller[index].color = Color.green;
            _auxiliaryGreen[index] = true;
        }
        else
        {
            _auxiliaryParty[index].fillAmount = _paritesFiller[index].fillAmount + value;
            _paritesFiller[index].color = Color.red;
        }
    }

    public void TurnOffAuxiliarySliders()
    {
        // Undoes only the active previews. A gain preview's fill is set back from the auxiliary
        // bar; every filler returns to the inactive colour.
        for (int i = 0; i < 4; i++)
        {
            if (!_auxiliaryParty[i].gameObject.activeSelf)
                continue;
            if (_auxiliaryGreen[i])
            {
                _paritesFiller[i].fillAmount = _auxiliaryParty[i].fillAmount;
                _auxiliaryGreen[i] = false;
            }
            _auxiliaryParty[i].gameObject.SetActive(false);
            _paritesFiller[i].color = _partiesDeactiveColor;
        }
    }

    /// <summary>
    /// Into Avalon, the light scale grows by 1.2 thirty times, 0.05 s apart, so from 0.1 to about
    /// 23.7. It then fades in ten steps, and its alpha is restored for the next use.
    /// </summary>
    private IEnumerator AvalonLight(bool isIntoAvalon)
    {
        if (isIntoAvalon)
        {
            _eye.gameObject.SetActive(true);
            _eye.SetTrigger("Close");
            
            yield return new WaitForSeconds(1);
            
            _avalonLight.gameObject.SetActive(true);
            _avalonLight.transform.localScale = Vector3.one * 0.1f;

            // Skips the swipe animation of the NextCard below and resets the gauges to 0.5 at once
            // before it runs.
            _cancelRightLeft = true;
            ResetParties(true);
            NextCard(true);
            for (int i = 0; i < 30; i++)
            {
                _avalonLight.transform.localScale *= 1.2f;
                yield return new WaitForSeconds(0.05f);
            }
            
            
            _eye.gameObject.SetActive(false);
            ShowPartiesSlider(0, false);
            ShowPartiesSlider(1, false);
            ShowPartiesSlider(2, false);
            ShowPartiesSlider(3, false);

            _backgroundImage.sprite = _avalonBackground;
            _barsImages[0].sprite = _avalonFooterBar;
            _barsImages[1].sprite = _avalonBarsSprite;
            _barsImages[2].sprite = _avalonBarsSprite;

            for (int i = 0; i < 4; i++)
            {
                _inventoryHolder[i].color = Color.white;
                _partyBackgrounds[i].color = Color.white;
                _partyBorder[i].color = Color.white;
                _paritesIcon[i].color = Color.white;
                _paritesFiller[i].color = Color.white;
            }
            
            for (int i = 0; i < 3; i++)
            {
                _footerBarDesorations[i].color = Color.white;
            }

            foreach (var VARIABLE in _paritesSkeletonHead)
            {
                VARIABLE.SetActive(false);
            }

            _question.color = _avalonColors[2];

            WeatherManager.instance.StopTheWeather();

            _cardAnimator.GetComponent<Image>().enabled = true;

            // Advances the year by one and resets the years in power to 0.
            StartCoroutine(UpdateYearsAnimation(_year + 1, 0));

            Color tempColor = _avalonLight.color;
            for (int i = 0; i < 10; i++)
            {
                _avalonLight.color = tempColor;
                tempColor.a -= 0.1f;
                yield return new WaitForSeconds(0.05f);
            }

            _avalonLight.gameObject.SetActive(false);
            tempColor.a = 1f;
            _avalonLight.color = tempColor;
        }
        else
        {
            // Out of Avalon: the gauges fade back in, the default look returns and the fillers
            // take the inactive colour with their current alpha.
            _avalonLight.gameObject.SetActive(true);
            _avalonLight.transform.localScale = Vector3.one*0.1f;
            for (int i = 0; i < 30; i++)
            {
                _avalonLight.transform.localScale *= 1.2f;
                yield return new WaitForSeconds(0.05f);
            }
            ShowPartiesSlider(0, true);
            ShowPartiesSlider(1, true);
            ShowPartiesSlider(2, true);
            ShowPartiesSlider(3, true);
            
            WeatherManager.instance.ContinueTheWeather();
            _backgroundImage.sprite = _defaultBackground;
            _barsImages[0].sprite = _defaultFooterBar;
            _barsImages[1].sprite = _defaultBarsSprite;
            _barsImages[2].sprite = _defaultBarsSprite;
            _question.color = Color.white;
            
            _cardAnimator.GetComponent<Image>().enabled = true;

            foreach (var VARIABLE in _paritesFiller)
            {
                VARIABLE.color = new Color(_partiesDeactiveColor.r, _partiesDeactiveColor.g, _partiesDeactiveColor.b,
                    VARIABLE.color.a);
            }
            
            Color tempColor = _avalonLight.color;
            WarsManager.instance.KingIsDead();
            for (int i = 0; i < 10; i++)
            {
                _avalonLight.color = tempColor;
                tempColor.a -= 0.1f;
                yield return new WaitForSeconds(0.05f);
            }
            
            _avalonLight.gameObject.SetActive(false);
            _eye.gameObject.SetActive(true);
            _eye.SetTrigger("Open");

            tempColor.a = 1f;
            _avalonLight.color = tempColor;

            // The gauges restart at 0.5. NextCard then draws a normal card, and _isKingDeadDebug
            // keeps the following animation from enabling input.
            ResetParties(true);
            
            _isInAvalon = false;
            _isKingDeadDebug = true;
            NextCard(true);
        }

        yield return null;
    }

    /// <summary>
    /// Opens the eye, then hides it after one second.
    /// </summary>
    public IEnumerator OpenEyes()
    {
        _eye.gameObject.SetActive(true);
        _eye.SetTrigger("Open");
        yield return new WaitForSeconds(1f);
        _eye.gameObject.SetActive(false);
    }

    private IEnumerator UpdateYearsAnimation(int newYear, int newYearInPower)
    {
        // First New Year needs to go up
        var totalMoveUp = 15f; // in 1 second.
        var totalScaleUp = 0.3f; // in 1 second. 
        var totalTime = 1f;
        totalTime /= 2f;
        totalMoveUp /= totalTime;
        totalScaleUp /= totalTime;

        var totalDeltaTime = 0f;
        _yearText.transform.parent.position += Vector3.up * totalMoveUp * (totalTime - totalDeltaTime);
        _yearText.transform.parent.localScale += Vector3.one * totalScaleUp * (totalTime - totalDeltaTime);
        
        // The values and texts change before the first yield, so callers see the new _year as soon
        // as StartCoroutine returns.
        _year = newYear;
        _yearText.text = _year.ToString();

        _yearInPower = newYearInPower;
        _yearInPowerText.text = _yearInPower.ToString();

        totalDeltaTime = 0f;
        while (totalDeltaTime + Time.deltaTime < totalTime)
        {
            _yearText.transform.parent.position -= Vector3.up * totalMoveUp * Time.deltaTime;
            _yearText.transform.parent.localScale -= Vector3.one * totalScaleUp * Time.deltaTime;
            totalDeltaTime += Time.deltaTime;
            yield return null;
        }

        // Removes the rest of the offset that the frame loop did not cover, so the block ends
        // where it began.
        _yearText.transform.parent.position -= Vector3.up * totalMoveUp * (totalTime - totalDeltaTime);
        _yearText.transform.parent.localScale -= Vector3.one * totalScaleUp * (totalTime - totalDeltaTime);

        // Then New Year needs to back into its normal size
    }

    public void SetCardTextName(CardTextData[] cTD)
    {
        // Every entry except the last fills three names (question, right, left); the last fills as
        // many as fit. Example: 7 names and 3 entries put six names from entries 0–1, and 7 % 3 =
        // 1 takes only entry 2's question.
        var bound = cTD.Length - 1;
        for (var i = 0; i < bound; i++)
        {
            _characterNamesList[i * 3] = cTD[i].question;
            _characterNamesList[i * 3 + 1] = cTD[i].rightAnswer;
            _characterNamesList[i * 3 + 2] = cTD[i].leftAnswer;
        }

        if (_characterNamesList.Count % 3 == 0)
        {
            _characterNamesList[bound * 3] = cTD[bound].question;
            _characterNamesList[bound * 3 + 1] = cTD[bound].rightAnswer;
            _characterNamesList[bound * 3 + 2] = cTD[bound].leftAnswer;
        }
        else if (_characterNamesList.Count % 3 == 1)
        {
            _characterNamesList[bound * 3] = cTD[bound].question;
        }
        else
        {
            _characterNamesList[bound * 3] = cTD[bound].question;
            _characterNamesList[bound * 3 + 1] = cTD[bound].rightAnswer;
        }
    }

    // This function is being called by CardController
    public void PartiesFillerActivator(bool isActive, bool isRight)
    {
        // The right answer reads flags 0–3 and the left reads 4–7. Affected gauges get the active
        // colour; inactive means all gauges dim.
        if (isActive)
        {
            byte start;
            if (isRight)
            {
                start = 0;
            }
            else
            {
                start = 4;
            }

            for (byte i = 0; i < 4; i++)
            {
                if (_affectedParties[i+start])
                {
                    _paritesFiller[i].color = _partiesActiveColor;
                }
                else
                {
                    _paritesFiller[i].color = _partiesDeactiveColor;
                }
            }
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                _paritesFiller[i].color = _partiesDeactiveColor;
            }
        }
    }

    private IEnumerator WarFlagAfterSaveFound()
    {
        // Waits one second before showing the war flag.
        yield return new WaitForSeconds(1f);
        _warFlagAnimator.gameObject.SetActive(true);
    }

    public void SetPermissionToCheckDeath(bool b)
    {
        _permissionToCheckDeath = b;
    }

    public void EyeCloseOpenAnimation()
    {
        _eye.SetTrigger("WakeUp");
    }
    
    /// <summary>
    /// Year of the last map visit, compared with _year in SelectFromMainCards.
    /// </summary>
    private int _lastYearMapVisited;
    public void MapVisited()
    {
        // Stores GetYear(), which is _year + 1.
        _lastYearMapVisited = instance.GetYear();
    }

    public void ActiveHourGlassByEvent()
    {
        _activeHourGlassByEvent = true;
    }

    public float BlacJackWithdrawingMoney()
    {
        return _lastChangeToMoney;
    }

    public void TutorialEnds()
    {
        _isTutorialRunning = false;
    }

    /// <summary>
    /// Set in SetupGame, before any year-changed trigger.
    /// </summary>
    private int mapButtonAnimatorYearChangedHash;

    public void AddToYear(int addedNumber)
    {
        // Moves the year by the given amount and keeps the years in power.
        StartCoroutine(UpdateYearsAnimation(_year + addedNumber, _yearInPower));
    }

    public int GetYearInPower()
    {
        // Both getters return the stored value plus one.
        return _yearInPower + 1;
    }

    public int GetYear()
    {
        return _year + 1;
    }

    public Vector2 GetPartyPosition(int partyIndex)
    {
        return _partyBackgrounds[partyIndex].transform.position;
    }

    public float GeFillerAlpha(int index)
    {
        // Alpha of a gauge's filler, which ShowPartiesSlider fades between 0 and 1.
        return _paritesFiller[index].color.a;
    }

    // Get save info
    public bool StoneOfTruth => _stoneOfTruth;

    public int NumberOfDeaths => _numberOfDeaths;

    public List<int> InQueueCardsYears => _inQueueCardsYears;

    public int[] DeathIndex => _deathIndex;

    public bool IsSetupped => _isSetupped;

    public HashSet<ushort> CardsSeenHashSet => _cardsSeenHashSet;

    public List<bool> CharactersSeen => _charactersSeen;

    public bool[] ActiveInventories
    {
        get
        {
            // One flag per inventory slot, true when that slot's GameObject is active.
            bool[] temp = new bool[4];
            for (int i = 0; i < _inventories.Length; i++)
            {
                if (_inventories[i].activeSelf)
                {
                    temp[i] = true;
                }
                else
                {
                    temp[i] = false;
                }
            }

            return temp;
        }
    }

    public int LastYearMapVisited => _lastYearMapVisited;
}
