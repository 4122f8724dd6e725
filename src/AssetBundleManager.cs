/*
 * Streams localized card content from asset bundles in StreamingAssets and keeps a rolling window
 * of two story bundles in memory. A shuffled list of bundle IDs sets the play order. TripleLoad
 * runs on a new game, a restored save or a language change: it loads the fixed side-deck bundles
 * (death, minigames, cloud, map, names, tooltips, tutorial), the menu texts and two story bundles,
 * and hands them to other managers. Each story bundle comes as a language-specific text bundle and
 * a shared number bundle. Their assets are split by numeric asset name into root cards and time
 * cards, held in parallel text and number lists. GetNextRootCard walks the root lists and, when
 * seven cards remain, drops the oldest bundle and loads the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AssetBundleManager : MonoBehaviour
{
    [SerializeField] private GameObject _loadingScreen;
    [SerializeField] private TMP_FontAsset[] _fontAssets = new TMP_FontAsset[2];
    [SerializeField] private Slider progressBar;
    /// <summary>
    /// Number of story bundles. Awake seeds the order list with IDs 0 to _bundleCount-1, and
    /// ShuffleBundles appends permutations of 1 to _bundleCount. Bundle ID n is read from a text
    /// file named by the language code plus n+1 and a number file named n+1.
    /// </summary>
    [SerializeField] private int _bundleCount = 13;
    [SerializeField] private TMP_Dropdown _languageDropdown;
    [SerializeField] private GameObject _languageSelectionBeginning;

    /// <summary>
    /// Root cards in play order. _textCardList and _numberCardList are parallel, so one index gives
    /// the text and numbers of one card, and every insert or removal must touch both.
    /// </summary>
    private List<CardTextData> _textCardList = new List<CardTextData>(); 
    private List<CardNumberData> _numberCardList = new List<CardNumberData>();
    /// <summary>
    /// Time cards of the loaded story bundles, kept outside the play order and looked up by
    /// reference or id; the text and number lists stay parallel like the root lists.
    /// </summary>
    private List<CardTextData> _textTimeCardList = new List<CardTextData>(); 
    private List<CardNumberData> _numberTimeCardList = new List<CardNumberData>();
    /// <summary>
    /// One entry per loaded number bundle, oldest first, holding how many time cards it added, so
    /// the oldest bundle's time cards can be cut from the front when it is dropped.
    /// </summary>
    private Queue<int> _timeCardsCount = new Queue<int>();
    private string _joustingFirstQuestion;
    private string _joustingFirstRightAnswer;
    private string _joustingFirstLeftAnswer;

    private bool _isTutorialWantsCards = true;
    private int _currentLanguageIndex = 0;
    /// <summary>
    /// Index of the next root card to hand out, counted from the first card of the older of the two
    /// loaded bundles; it is shifted back whenever that bundle is dropped.
    /// </summary>
    private int _currentCardInABundleIndex = 0;
    /// <summary>
    /// Root-card counts of the older and the newer loaded story bundle; their sum is the window
    /// length GetNextRootCard checks against.
    /// </summary>
    private int _cardCountInPastBundle;
    private int _CardCountInCurrentBundle;

    /// <summary>
    /// Play order of story bundles. _currentBundleIndex points at the newest loaded entry, so the
    /// two loaded bundles sit at _currentBundleIndex-1 and _currentBundleIndex.
    /// </summary>
    private List<int> _shuffledBundleIndices = new List<int>();
    private int _currentBundleIndex = 0;
    private int _inThisIndexNextBundleWillLoad = 2;
    private string _languageName = "en";
    private bool _isLoading;
    private bool _isBeginning = true;

    private AssetBundle _textDeathBundle;
    private AssetBundle _textAvalonBundle;
    private AssetBundle _numAvalonBundle;
    private AssetBundle _textBlackjackBundle;
    private AssetBundle _numBlackjackBundle;
    private AssetBundle _textJoustingBundle;
    private AssetBundle _numJoustingBundle;

    /// <summary>
    /// Older and newer story bundles of the rolling window, one pair for numbers and one for text;
    /// they are unloaded when the window moves or the language changes.
    /// </summary>
    private AssetBundle _numPreBundle;
    private AssetBundle _numCurrentBundle;
    private AssetBundle _textPreBundle;
    private AssetBundle _textCurrentBundle;

    private AssetBundle _textTutorialBundle;
    private AssetBundle _numTutorialBundle;

    private AssetBundle _textMenuBundle;
    private AssetBundle _textNameBundle;
    private AssetBundle _textTooltipBundle;

    private AssetBundle _numChaosCloudBundle;
    private AssetBundle _textCloudBundle;

    private AssetBundle _numMapBundle;
    private AssetBundle _textMapBundle;

    /// <summary>
    /// Set by the first Awake only; a later instance still runs but does not replace it.
    /// </summary>
    public static AssetBundleManager instance;

    #region Life Cycle
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        _isLoading = true;
        // The initial order is unshuffled, so a new game starts with IDs 0 and 1; index -1 lets
        // TripleLoad's first increment land on 0.
        _shuffledBundleIndices = Enumerable.Range(0, _bundleCount).ToList();
        _currentBundleIndex = -1;
    }

    void Start()
    {

    }
    #endregion

    /// <summary>
    /// Restores a saved position and reloads the same two story bundles. TripleLoad(true) advances
    /// the index once, loads, advances again and loads, so subtracting 2 makes it end on the saved
    /// index: saved 5 becomes 3, then positions 4 and 5 are loaded and the index is 5 again.
    /// </summary>
    public void SaveFound(PlayerData.DataAssetBundleManager dabm)
    {
        _languageSelectionBeginning.SetActive(false);
        _currentCardInABundleIndex = dabm.currentCardInABundleIndex;
        _currentBundleIndex = dabm.currentBundleIndex;
        // A save without an order keeps the unshuffled order built in Awake.
        if (dabm.shuffledBundleIndices != null)
            _shuffledBundleIndices = dabm.shuffledBundleIndices;
        Debug.Log("_currentBundleIndex: " + _currentBundleIndex);
        _currentBundleIndex -= 2;
        // The card position resumes one lower than the saved value.
        _currentCardInABundleIndex--;
        // _isBeginning is still true here, so SetNewLanguage also reloads the menu texts before
        // the flag is cleared.
        SetNewLanguage(dabm.currentLanguageIndex);
        _isBeginning = false;

        StartCoroutine(TripleLoad(true));
    }

    /// <summary>
    /// Starts a new game from the state Awake left: index -1 moves to 0, and positions 0 and 1 are
    /// loaded with number data.
    /// </summary>
    public void SetUpGame()
    {
        _isBeginning = false;
        StartCoroutine(TripleLoad(true));
    }
    /// <summary>
    /// Called when the bundle index has reached the end of the order list. Once the list is longer
    /// than _bundleCount+3, it is trimmed to its last _bundleCount-2 entries and the index is set
    /// to that count. The index then points at the first newly appended ID, with the older window
    /// bundle still at index-1. With 13 bundles, the first call grows 13 entries to 26; the next,
    /// at 26, keeps 11, sets index 11 and grows to 24.
    /// </summary>
    private void ShuffleBundles() 
    {
        if (_shuffledBundleIndices.Count > _bundleCount + 3)
        {
            _shuffledBundleIndices.RemoveRange(0, _shuffledBundleIndices.Count - (_bundleCount - 2));
            _currentBundleIndex = _bundleCount - 2;
        }
        // Appends a random permutation of IDs 1 to _bundleCount by sorting on random keys.
        _shuffledBundleIndices.AddRange(Enumerable.Range(1, _bundleCount).ToList().OrderBy(x => UnityEngine.Random.value).ToList());
    }
    /// <summary>
    /// Advances to the next story bundle and starts its load without waiting; cards already in the
    /// lists keep being served while it runs.
    /// </summary>
    private void LoadNextBundle()
    {
        _currentBundleIndex++;
        Debug.Log("LoadNextBundle: " + _currentBundleIndex);
        if (_currentBundleIndex == _shuffledBundleIndices.Count)
        {
            ShuffleBundles();
        }
        int bundleID = _shuffledBundleIndices[_currentBundleIndex];

        StartCoroutine(LoadAssetBundle(bundleID, true));
    }

    /// <summary>
    /// Loads one story bundle: the language text bundle always, and the shared number bundle when
    /// isNumber is set. Text must be processed first, because the text pass of LoadCardsFromBundle
    /// sets _CardCountInCurrentBundle, which the number pass uses to split its assets.
    /// </summary>
    private IEnumerator LoadAssetBundle(int bundleID, bool isNumber, bool isChangingLanguage = false)
    {
        // Drops the older bundle from the window, except on a language change, where the lists are
        // rebuilt instead. The check fails while only the first bundle is loaded, since its root
        // count equals _cardCountInPastBundle. This block runs inside StartCoroutine before the
        // first yield.
        if (_numberCardList.Count > _cardCountInPastBundle && !isChangingLanguage)
        {
            _numberCardList.RemoveRange(0, _cardCountInPastBundle);
            _textCardList.RemoveRange(0, _cardCountInPastBundle);
            _numberTimeCardList.RemoveRange(0, _timeCardsCount.Dequeue());
            // Trims the text time list to the number time list's length so the two stay parallel.
            _textTimeCardList.RemoveRange(0, _textTimeCardList.Count - _numberTimeCardList.Count);
            // Keeps the index on the same card after the front of the lists is removed: 31 with a
            // past count of 20 becomes 11.
            _currentCardInABundleIndex -= _cardCountInPastBundle;
            _cardCountInPastBundle = _CardCountInCurrentBundle;

            // Unload(true) also destroys assets loaded from these bundles, so the cards above are
            // removed from the lists first.
            _numPreBundle.Unload(true);
            _textPreBundle.Unload(true);
        }

        string path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + (bundleID + 1);
        var request = AssetBundle.LoadFromFileAsync(path);
        yield return request;

        AssetBundle bundle = request.assetBundle;
        // On a missing file the coroutine logs and stops, so the number bundle is not attempted.
        if (bundle == null)
        {
            Debug.LogError("ٔFailed to load Asset Bundle " + path);
            yield break;
        }
        _textPreBundle = _textCurrentBundle;
        _textCurrentBundle = bundle;

        LoadCardsFromBundle(bundle, false);

        // Number
        if (isNumber)
        {
            path = Application.streamingAssetsPath + $"/AssetBundles/{bundleID + 1}";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;

            bundle = request.assetBundle;
            if (bundle == null)
            {
                Debug.LogError("Number Failed to load Asset Bundle " + path);
                yield break;
            }
            _numPreBundle = _numCurrentBundle;
            _numCurrentBundle = bundle;

            LoadCardsFromBundle(bundle, true);
        }
    }
    /// <summary>
    /// Splits a freshly loaded bundle into root cards and time cards. Assets are sorted by their
    /// names parsed as integers, so every asset name must be numeric. For text, the whole time list
    /// is scanned, leftovers included, for the first name shorter than three characters. The run of
    /// names up to three characters that follows moves to the root list, and its length becomes
    /// _CardCountInCurrentBundle. For numbers, the first _CardCountInCurrentBundle new assets go to
    /// the root list and the rest stay as time cards.
    /// </summary>
    private void LoadCardsFromBundle(AssetBundle bundle, bool isNumber)
    {
        int indexOfFirstCardInList;
        int indexOfFirstTimeCardInList;
        if (isNumber)
        {
            indexOfFirstCardInList = _numberCardList.Count;
            indexOfFirstTimeCardInList = _numberTimeCardList.Count;
            _numberTimeCardList.AddRange(bundle.LoadAllAssets<CardNumberData>().OrderBy(asset => int.Parse(asset.name)).ToList());
            // Time cards added by this bundle: a time list 2 long, 4 assets appended and 3 root
            // cards give 6-2-3 = 1.
            _timeCardsCount.Enqueue(_numberTimeCardList.Count - indexOfFirstTimeCardInList- _CardCountInCurrentBundle);
            _numberCardList.AddRange(_numberTimeCardList.GetRange(indexOfFirstTimeCardInList, _CardCountInCurrentBundle));
            _numberTimeCardList.RemoveRange(indexOfFirstTimeCardInList, _CardCountInCurrentBundle);
        }
        else
        {
            _textTimeCardList.AddRange(bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToList());

            _CardCountInCurrentBundle = 0;
            int indexOfFirstCardInTimeCardList = 0;
            // Example: after the append the time list is [2001, 2002, 1, 2, 3, 1001]. The first
            // loop skips two entries, and the second counts 1, 2 and 3 and stops at 1001, so three
            // root cards move out and [2001, 2002, 1001] remain.
            for (int i = 0; i < _textTimeCardList.Count; i++)
            {
                if(_textTimeCardList[i].name.Length < 3)
                {
                    break;
                }
                indexOfFirstCardInTimeCardList++;
            }
            for (int i = indexOfFirstCardInTimeCardList; i < _textTimeCardList.Count; i++)
            {
                if (_textTimeCardList[i].name.Length > 3)
                {
                    break;
                }
                _CardCountInCurrentBundle++;
            }
            _textCardList.AddRange(_textTimeCardList.GetRange(indexOfFirstCardInTimeCardList, _CardCountInCurrentBundle));
            _textTimeCardList.RemoveRange(indexOfFirstCardInTimeCardList, _CardCountInCurrentBundle);
        }
        // Only on the very first load: the single bundle serves as both older and newer, which
        // also keeps the trim in LoadAssetBundle from firing on the second load.
        if (_cardCountInPastBundle == 0) {
            _cardCountInPastBundle = _CardCountInCurrentBundle;
            _numPreBundle = _numCurrentBundle;
            _textPreBundle = _textCurrentBundle;
        }
    }

    /// <summary>
    /// Hands out the next root card pair and advances the index. When exactly seven cards remain
    /// (past 20 + current 18 equals index 31 + 7), the next bundle is requested. Its trim runs at
    /// once, so the index read below is already shifted to 11 and names the same card. The new
    /// cards arrive asynchronously behind the remaining ones.
    /// </summary>
    public (CardTextData, CardNumberData) GetNextRootCard()
    {
        UnityEngine.Debug.Log("I Need Card: " + _currentCardInABundleIndex);
        if (_cardCountInPastBundle + _CardCountInCurrentBundle == _currentCardInABundleIndex + 7)
        {
            UnityEngine.Debug.Log("We Need Next Bundle");
            LoadNextBundle();
        }
        var card = (_textCardList[_currentCardInABundleIndex], _numberCardList[_currentCardInABundleIndex++]);
        
        return card;
    } 
    /// <summary>
    /// Looks the card up by reference in the number time list and takes the text at the same
    /// position, relying on the two time lists being parallel.
    /// </summary>
    public (CardTextData, CardNumberData) GetNextTimeCard(CardNumberData desieredCardNumberData)
    {
        int indexOfDesieredCard = _numberTimeCardList.IndexOf(desieredCardNumberData);
        var card = (_textTimeCardList[indexOfDesieredCard], _numberTimeCardList[indexOfDesieredCard]);
        return card;
    }
    public (CardTextData, CardNumberData) FindTheCard(CardNumberData desieredCardNumberData)
    {
        // Time cards are searched before root cards.
        if (_numberTimeCardList.Contains(desieredCardNumberData))
        {
            int indexOfDesieredCard2 = _numberTimeCardList.IndexOf(desieredCardNumberData);
            var card2 = (_textTimeCardList[indexOfDesieredCard2], _numberTimeCardList[indexOfDesieredCard2]);
            return card2;
        }
        int indexOfDesieredCard = _numberCardList.IndexOf(desieredCardNumberData);
        // A card from outside the deck (afterlife, minigame, map event, death) has no text here.
        if (indexOfDesieredCard < 0)
            return (null, desieredCardNumberData);
        var card = (_textCardList[indexOfDesieredCard], _numberCardList[indexOfDesieredCard]);
        return card;
    }

    /// <summary>
    /// Before a game is set up, only SetNewLanguage runs, which reloads the menu texts. Afterwards
    /// the text lists are emptied and TripleLoad(false) reloads every text bundle for the loaded
    /// story bundles. Number lists, time-card counts and the card index are kept, so the rebuilt
    /// text lists line up with them again.
    /// </summary>
    public void ChangeLanguage(int newLanguageIndex)
    {
        UnityEngine.Debug.Log("_currentLanguageIndex: " + _currentLanguageIndex);
        UnityEngine.Debug.Log("new language: " + newLanguageIndex);
        if (newLanguageIndex == _currentLanguageIndex) { 
            return;
        }
        SetNewLanguage(newLanguageIndex);
        if(_isBeginning)
        {
            return;
        }

        _textCardList = new List<CardTextData>();
        _textTimeCardList = new List<CardTextData>();
        _isLoading = true;
        StartCoroutine(TripleLoad(false));
    }


    /// <summary>
    /// Shows the loading screen and loads, in order, the side decks, the menu texts and two story
    /// bundles, then hands control to CardManager. With numberToo the bundle index moves forward
    /// one step, reshuffling at the end of the order. Without it, text bundles are unloaded and the
    /// index steps back one, so the two loads reread positions index-1 and index of the current
    /// window.
    /// </summary>
    private IEnumerator TripleLoad(bool numberToo)
    {
        _loadingScreen.SetActive(true);
        #region Unload Prevous Bundles
        if (numberToo)
        {
            _currentBundleIndex ++;
            UnityEngine.Debug.Log("LoadNextBundle: " + _currentBundleIndex);
            if (_currentBundleIndex == _shuffledBundleIndices.Count)
            {
                ShuffleBundles();
            }
        } else
        {
            UnloadBundles(false);
            _currentBundleIndex --;
        }
        #endregion

        #region Load Death and BlackJack
        yield return StartCoroutine(DeathAndBlackjackCardsList(numberToo));
        #endregion

        #region Load Menue
        yield return StartCoroutine(LoadMenuTexts());
        #endregion

        #region Load Cards
        // A language change passes isChangingLanguage so the window is not trimmed while the text
        // lists are rebuilt.
        yield return StartCoroutine(LoadAssetBundle(_shuffledBundleIndices[_currentBundleIndex], numberToo, !numberToo));
        _currentBundleIndex++;
        yield return StartCoroutine(LoadAssetBundle(_shuffledBundleIndices[_currentBundleIndex], numberToo, !numberToo));
        // A running CardManager is told to refresh its texts; otherwise, on a number load, it is
        // set up now that the first cards exist.
        if (CardManager.instance.IsSetupped)
        {
            CardManager.instance.CorrectLanguage();
        }else if (numberToo)
        {
            GameManager.instance.SetUpCardManager();
        }
        #endregion
        _loadingScreen.SetActive(false);
        _isLoading = false;
    }
    #region InstantiateCards
    /// <summary>
    /// Index 0 selects the en bundles and 1 the fa bundles, each with its own MenuManager font and
    /// alignment call. Any other index is stored but leaves the previous language name. While
    /// _isBeginning is true, the menu texts are reloaded at once.
    /// </summary>
    public void SetNewLanguage(int newLanguageIndex)
    {
        _currentLanguageIndex = newLanguageIndex;
        switch (_currentLanguageIndex)
        {
            case 0:
                _languageName = "en";
                MenuManager.instance.CorrectTheFontAndAlignment(false, 0);
                break;
            case 1:
                _languageName = "fa";
                MenuManager.instance.CorrectTheFontAndAlignment(true, 1);
                break;
        }
        if (_isBeginning)
        {
            StartCoroutine(LoadMenuTexts());
        }
    }

    public void MorganEvent()
    {

    }

    /// <summary>
    /// Loads the side-deck bundles one after another. Text bundles carry the language code prefix
    /// and number bundles do not. Each array created before a load is replaced by the loaded array,
    /// so its length does not limit the card count. Death, name and tooltip texts are handed out at
    /// once; avalon, blackjack, jousting, cloud and map texts wait for their number arrays or,
    /// without numberToo, go alone through SetCardText.
    /// </summary>
    private IEnumerator DeathAndBlackjackCardsList(bool numberToo)
    {
        UnityEngine.Debug.Log("DeathAndBlackjackCardsList");
        CardTextData[] deathCardsArray = new CardTextData[16];

        string path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "death";
        var request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        var bundle = request.assetBundle;
        deathCardsArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        CardManager.instance.SetDeathList(deathCardsArray);
        _textDeathBundle = bundle;

        CardTextData[] avalonCardsArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "avalon";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        bundle = request.assetBundle;
        avalonCardsArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        _textAvalonBundle = bundle;

        CardTextData[] blackjackCardsTexArray = new CardTextData[12];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "blackjack";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        bundle = request.assetBundle;
        blackjackCardsTexArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        _textBlackjackBundle = bundle;

        CardTextData[] joustingCardsTexArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "jousting";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        bundle = request.assetBundle;
        joustingCardsTexArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        _textJoustingBundle = bundle;

        CardTextData[] cloudTextArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "cloud";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        bundle = request.assetBundle;
        cloudTextArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        _textCloudBundle = bundle;

        CardTextData[] mapTextArray = new CardTextData[11];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "map";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        bundle = request.assetBundle;
        mapTextArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        _textMapBundle = bundle;

        //TEXT Name
        CardTextData[] nameCardsTexArray = new CardTextData[9];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "names";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        bundle = request.assetBundle;
        nameCardsTexArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        _textNameBundle = bundle;
        CardManager.instance.SetCardTextName(nameCardsTexArray);
        CardTextData[] tooltipCardsTexArray = new CardTextData[9];
        path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "tooltip";
        request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        bundle = request.assetBundle;
        tooltipCardsTexArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        _textTooltipBundle = bundle;
        UIManager.instance.SetCardTextName(tooltipCardsTexArray);

        #region Number Loading
        // On a language change the number bundles stay loaded, and only texts are passed on in the
        // else branch.
        if (numberToo)
        {
            CardNumberData[] avalonCardsNumberArray = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/avalon";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            bundle = request.assetBundle;
            avalonCardsNumberArray = bundle.LoadAllAssets<CardNumberData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
            _numAvalonBundle = bundle;

            DeathMenuController.instance.SetCardTextAndNum(avalonCardsArray, avalonCardsNumberArray);


            CardNumberData[] blackjackCardsNumberArray = new CardNumberData[12];
            path = Application.streamingAssetsPath + "/AssetBundles/blackjack";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            bundle = request.assetBundle;
            blackjackCardsNumberArray = bundle.LoadAllAssets<CardNumberData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
            _numBlackjackBundle = bundle;

            BlackjackManager.instance.SetCardTextAndNum(blackjackCardsTexArray, blackjackCardsNumberArray);

            CardNumberData[] cloudNumArray = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/cloud";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            bundle = request.assetBundle;
            cloudNumArray = bundle.LoadAllAssets<CardNumberData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
            CloudSpawner.instance.SetCardTextAndNum(cloudTextArray, cloudNumArray);
            _numChaosCloudBundle = bundle;

            CardNumberData[] mapNumArray = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/map";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            bundle = request.assetBundle;
            mapNumArray = bundle.LoadAllAssets<CardNumberData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
            MapEventsHandler.instance.SetCardTextAndNum(mapTextArray, mapNumArray);
            _numMapBundle = bundle;

            CardNumberData[] joustingCardsNumberLsit = new CardNumberData[11];
            path = Application.streamingAssetsPath + "/AssetBundles/jousting";
            request = AssetBundle.LoadFromFileAsync(path);
            yield return request;
            bundle = request.assetBundle;
            joustingCardsNumberLsit = bundle.LoadAllAssets<CardNumberData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
            Jousting.instance.SetCardTextAndNum(joustingCardsTexArray, joustingCardsNumberLsit);
            _numJoustingBundle = bundle;
            // Tutorial bundles are read only while _isTutorialWantsCards is set.
            if(_isTutorialWantsCards)
            {
                CardTextData[] toturialCardsTexArray = new CardTextData[14];
                path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "tutorial";
                request = AssetBundle.LoadFromFileAsync(path);
                yield return request;
                bundle = request.assetBundle;
                toturialCardsTexArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
                _textTutorialBundle = bundle;
                CardNumberData[] toturialCardsNumberLsit = new CardNumberData[14];
                path = Application.streamingAssetsPath + "/AssetBundles/tutorial";
                request = AssetBundle.LoadFromFileAsync(path);
                yield return request;
                bundle = request.assetBundle;
                toturialCardsNumberLsit = bundle.LoadAllAssets<CardNumberData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
                _numTutorialBundle = bundle;
                TutorialManager.instance.SetCardTextAndNum(toturialCardsTexArray, toturialCardsNumberLsit);
            }
        }
        #endregion

        #region text Loading
        else
        {
            DeathMenuController.instance.SetCardText(avalonCardsArray);
            BlackjackManager.instance.SetCardText(blackjackCardsTexArray);
            Jousting.instance.SetCardText(joustingCardsTexArray);
            CloudSpawner.instance.SetCardText(cloudTextArray);
            MapEventsHandler.instance.SetCardText(mapTextArray);
            if (_isTutorialWantsCards)
            {
                CardTextData[] toturialCardsTexArray = new CardTextData[14];
                path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "tutorial";
                request = AssetBundle.LoadFromFileAsync(path);
                yield return request;
                bundle = request.assetBundle;
                toturialCardsTexArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
                _textTutorialBundle = bundle;
                TutorialManager.instance.SetCardText(toturialCardsTexArray);
            }
        }
        #endregion
    }


    /// <summary>
    /// Unloads the previous menu bundle, destroying its assets, then loads the one for the current
    /// language and passes its texts, sorted by numeric name, to MenuManager.
    /// </summary>
    private IEnumerator LoadMenuTexts()
    {

        if (_textMenuBundle != null)
        {
            _textMenuBundle.Unload(true);
        }

        CardTextData[] menuCardsArray = new CardTextData[6];
        string path = Application.streamingAssetsPath + "/AssetBundles/" + _languageName + "menu";
        var request = AssetBundle.LoadFromFileAsync(path);
        yield return request;
        var bundle = request.assetBundle;
        menuCardsArray = bundle.LoadAllAssets<CardTextData>().OrderBy(asset => int.Parse(asset.name)).ToArray();
        MenuManager.instance.SetMenuTexts(menuCardsArray);
        _textMenuBundle = bundle;

        Debug.Log("LoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTexts");
        Debug.Log("LoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTexts");
        Debug.Log("LoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTextsLoadMenuTexts");
    }

    #endregion

    /// <summary>
    /// Together with ShuffledBundleIndices and CurrentCardInABundleIndex, this exposes the same
    /// values SaveFound restores.
    /// </summary>
    public int CurrentBundleIndex
    {
        get
        {
            UnityEngine.Debug.Log("CurrentBundleIndex: " + _currentBundleIndex);
            return _currentBundleIndex;
        }
    }
    /// <summary>
    /// Returns the live list rather than a copy, so a caller's changes alter the play order.
    /// </summary>
    public List<int> ShuffledBundleIndices => _shuffledBundleIndices;
    public int CurrentLanguageIndex
    {
        get
        {
            return _currentLanguageIndex;
        }
    }
    public int CurrentCardInABundleIndex
    {
        get
        {
            return _currentCardInABundleIndex;
        }
    }

    /// <summary>
    /// True only if the card appears in the root number list at or after the current index, that
    /// is, it has not been handed out yet; null or an index already at the end gives false.
    /// </summary>
    public bool IsCardWaitingInDeck(CardNumberData cnd)
    {
        if(cnd == null || _currentCardInABundleIndex >= _numberCardList.Count)
            return false;
        return _numberCardList.IndexOf(cnd, _currentCardInABundleIndex) >= 0;
    }

    /// <summary>
    /// Inserts a card at the current index so the next GetNextRootCard returns it. StartCoroutine
    /// runs AddNewCards up to its first yield before the inserts below happen. The bundle counts
    /// are left unchanged.
    /// </summary>
    public void InsertToCardsList(CardTextData ctd, CardNumberData cnd)
    {
        StartCoroutine(CardManager.instance.AddNewCards(1));
        _textCardList.Insert(_currentCardInABundleIndex, ctd);
        _numberCardList.Insert(_currentCardInABundleIndex, cnd);
    }

    /// <summary>
    /// Returns, in the order of ids, the first time card with each id; ids with no match are
    /// skipped, and repeated ids give repeated results.
    /// </summary>
    public List<CardNumberData> FindNumberTimeCardList(List<int> ids)
    {
        List<CardNumberData> numResultList = new List<CardNumberData>(); 
        foreach (var id in ids)
        {
            foreach (var item in _numberTimeCardList)
            {
                if (item.id == id)
                {
                    numResultList.Add(item);
                    break;
                }
            }
        }
        return numResultList;
    }

    #region Unnload
    /// <summary>
    /// Unloads the text bundles always, and the number bundles when numsToo is set, each with
    /// Unload(true), which also destroys assets already loaded from them. Card lists and manager
    /// arrays holding those assets must be refilled afterwards, as TripleLoad does.
    /// </summary>
    public void UnloadBundles(bool numsToo)
    {
        if (numsToo)
        {
            _numAvalonBundle.Unload(true);
            _numPreBundle.Unload(true);
            _numCurrentBundle.Unload(true);
            _numBlackjackBundle.Unload(true);
            _numJoustingBundle.Unload(true);
            _numChaosCloudBundle.Unload(true);
            _numTutorialBundle.Unload(true);
            _numMapBundle.Unload(true);
        }

        _textDeathBundle.Unload(true);
        _textAvalonBundle.Unload(true);
        _textBlackjackBundle.Unload(true);

        _textPreBundle.Unload(true);
        _textCurrentBundle.Unload(true);

        _textTutorialBundle.Unload(true);
        _textMenuBundle.Unload(true);
        _textJoustingBundle.Unload(true);
        _textNameBundle.Unload(true);
        _textTooltipBundle.Unload(true);

        _textCloudBundle.Unload(true);
        _textMapBundle.Unload(true);
    }
    #endregion
}
