/*
 * Runs the screen shown when the ruler dies and the card run that follows in the afterlife. TurnOn
 * turns card input off, moves the country view into the death menu, shows and then clears the
 * conquered-state count, and starts a coroutine that blinks the red states registered through
 * AddRedState. RuleAsNewKing undoes each of those steps and hands control back to the cards.
 * KingComesToAvalon resets the afterlife counters. Each NextCard call then shows one card from the
 * arrays given to SetCardTextAndNum or SetCardText: tutorial cards first, then quiz cards
 * alternating with answer cards. The first instance stays reachable through the static instance
 * field.
 */
using System.Collections;
using System.Collections.Generic;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This Class controls the Death menu
/// Namely : CountryHandling and red states blinking Animation
/// </summary>
public class DeathMenuController : MonoBehaviour
{
    /// <summary>
    /// Cards at indices 1 up to one less than this are shown as they come; the first index at or
    /// above it is the first quiz card.
    /// </summary>
    [SerializeField] private byte _numberOfAvalonTutorialCards = 7;
    [SerializeField] private List<GameObject> _ourWhiteState = default;
    [SerializeField] private Transform _deathMenu, _country, _map;
    [SerializeField] private RTLTextMeshPro _yearsInPower = default;
    [SerializeField] private RTLTextMeshPro _conqueredStates = default;
    [SerializeField] private float _blinkingPace;
    private List<Image> _redState = new List<Image>();
    private List<UnityEngine.UI.Mask> redStateParentMask = new List<UnityEngine.UI.Mask>();
    private Vector3 _defaultPosition, _lastPosition;
    private List<StateButton> _aEnemyStates = new List<StateButton>();
    private bool _redStatesBlinking;
    private Coroutine _redStatesBlinkingCoroutine;
    /// <summary>
    /// NextCard reads the same index from both arrays. Index 0 holds the card DeadInTutorial
    /// inserts, and the last index holds the closing card that a matched guess jumps to.
    /// </summary>
    private CardNumberData[] _cardNums = new CardNumberData[11];
    private CardTextData[] _cardTexts = new CardTextData[11];
    private bool _isPrepareToReturn;
    /// <summary>
    /// Starts at 1 because index 0 is kept for DeadInTutorial.
    /// </summary>
    private byte _avalonCardIndex = 1;
    private byte _quizCardIndex;
    private int _yearsOfInAvalon;
    private bool _isQuizTime;
    /// <summary>
    /// Sum of the current quiz card's right and left event values; the party slider shown for that
    /// quiz is this value minus one.
    /// </summary>
    private byte _effectedParty;
    public static DeathMenuController instance;

    private void Awake()
    {
        if (instance != null)
        {
            // A second copy removes itself at once, so instance keeps pointing to the first one.
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
    }

    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        _cardNums = cardNums;
        _cardTexts = cardTexts;
    }

    public void SetCardText(CardTextData[] cardTexts)
    {
        _cardTexts = cardTexts;
    }

    public void TurnOn()
    {
        // Card input stays off until RuleAsNewKing turns it back on.
        CardController.instance.enabled = false;
        _deathMenu.gameObject.SetActive(true);
        KingIsDead();
    }

    public void AddRedState(Image newState)
    {
        _redState.Add(newState);
    }

    private void KingIsDead()
    {
        WarsManager.instance.LookCenter(true);
        _country.SetParent(_deathMenu);
        _conqueredStates.text = WarsManager.instance.GetConqueredStates().ToString();
        // The count is written to the label before the reset, so the menu shows the conquests of
        // the reign that just ended.
        WarsManager.instance.SetConqueredStatesToZero();
        _redStatesBlinking = true;
        // Stopping an earlier run keeps two coroutines from shifting the same colours at once.
        if (_redStatesBlinkingCoroutine != null)
            StopCoroutine(_redStatesBlinkingCoroutine);
        _redStatesBlinkingCoroutine = StartCoroutine(RedStatesBlinking());
        UIManager.instance.ShowHideLeftBar(false);
    }

    public void RuleAsNewKing()
    {
        _redStatesBlinking = false;
        if (_redStatesBlinkingCoroutine != null)
        {
            StopCoroutine(_redStatesBlinkingCoroutine);
            _redStatesBlinkingCoroutine = null;
        }
        // Stopping the coroutine can leave colours partway through a cycle, so the scale and
        // colour it changed are set back here.
        foreach (Image _ in _redState)
        {
            _.transform.localScale = new Vector3(1f, 1f, 1f);
            _.color = Color.white;
        }

        // Putting the country back under the map at sibling index 2 reverses the reparenting done
        // in KingIsDead.
        _country.SetParent(_map);
        _country.SetSiblingIndex(2);
        _deathMenu.gameObject.SetActive(false);
        // A fresh list means the next death blinks only the states added after this point.
        _redState = new List<Image>();
        Debug.Log($"[ASSIST-DEBUG] DeathMenuController.RuleAsNewKing: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
        WarsManager.instance.RedStatesBelongToOthers();

        StartCoroutine(CardManager.instance.OpenEyes());
        UIManager.instance.ShowHideLeftBar(true);
    }

    private IEnumerator RedStatesBlinking()
    {
        // Twenty steps of 0.05 take green and blue from 0 to 1 and back, so the states blink from
        // red to white and each cycle ends where it started.
        Color tempColor = new Color(0, 0.05f, 0.05f, 0);
        foreach (var redState in _redState)
        {
            // The 0.9 scale marks the states while they blink; RuleAsNewKing returns them to 1.
            redState.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
            redState.color = Color.red;
        }
        while (_redStatesBlinking)
        {
            yield return new WaitForSeconds(0.3f);
            for (int i = 0; i < 20; i++)
            {
                foreach (var VARIABLE in _redState) VARIABLE.color += tempColor;
                yield return new WaitForSeconds(0.05f);
            }
            yield return new WaitForSeconds(0.3f);
            for (int i = 0; i < 20; i++)
            {
                foreach (var VARIABLE in _redState) VARIABLE.color -= tempColor;
                yield return new WaitForSeconds(0.05f);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void KingComesToAvalon()
    {
        // The reign's years are taken now, because entering the afterlife restarts them at 0.
        _yearsInPower.text = CardManager.instance.GetYearInPower().ToString();
        _avalonCardIndex = 1;
        _isPrepareToReturn = false;
        _yearsOfInAvalon = 0;
        _isQuizTime = true;
        _effectedParty = 0;
    }

    public bool NextCard(bool isRight)
    {
        Debug.Log("NEXTCARDAVALON");
        // Returns true only on the call after the index has passed the closing card. With 11
        // cards, a matched guess sets the index to 10, the step at the end moves it to 11, and the
        // next call returns true. Every other path returns false.
        if (_avalonCardIndex == (_cardNums.Length)) return true;
        if (_avalonCardIndex > (_cardNums.Length)) return false;
        if (_avalonCardIndex < _numberOfAvalonTutorialCards)
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
        }
        else if (_isQuizTime)
        {
            // Hides the slider of the previous quiz before the new one is shown.
            if (_effectedParty != 0)
            {
                CardManager.instance.ShowPartiesSlider((byte)(_effectedParty - 1), false);
            }
            CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
            // Kept so that the next call judges the guess against this card after the index has
            // already moved on.
            _quizCardIndex = _avalonCardIndex;
            _isQuizTime = false;
            CardManager.instance.AddToYear(1);
            _yearsOfInAvalon++;
            // On the next call this sum is compared with the quiz card's right or left value
            // alone, depending on the side chosen.
            _effectedParty = (byte)((_cardNums[_avalonCardIndex].rightEventCard) + (_cardNums[_avalonCardIndex].leftEventCard));
            CardManager.instance.ShowPartiesSlider((byte)(_effectedParty - 1), true);
        }
        else if (isRight)
        {
            // The guess is checked against the quiz card shown on the previous call. A match shows
            // the last card and marks the end.
            if (_cardNums[_quizCardIndex].rightEventCard == _effectedParty)
            {
                // The closing card comes from the last slot of both arrays, found through the text
                // array's length.
                CardManager.instance.SetupForBlackjack(_cardTexts[_cardTexts.Length - 1], _cardNums[_cardTexts.Length - 1]);
                _avalonCardIndex = (byte)(_cardNums.Length - 1);
            }
            else
            {
                CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
                _isQuizTime = true;
            }
        }
        else
        {
            if (_cardNums[_quizCardIndex].leftEventCard == _effectedParty)
            {
                CardManager.instance.SetupForBlackjack(_cardTexts[_cardTexts.Length - 1], _cardNums[_cardTexts.Length - 1]);
                _avalonCardIndex = (byte)(_cardNums.Length - 1);
            }
            else
            {
                CardManager.instance.SetupForBlackjack(_cardTexts[_avalonCardIndex], _cardNums[_avalonCardIndex]);
                _isQuizTime = true;
            }
        }

        // After the last quiz card the index wraps back to the card that follows the first quiz,
        // so a wrong guess shows that card and the last quiz is asked again until a match jumps
        // to the last slot.
        if (_avalonCardIndex + 2 == _cardNums.Length)
        {
            // With 11 cards and 7 tutorial cards, index 9 is followed by index 8 instead of 10.
            _avalonCardIndex = (byte)(_numberOfAvalonTutorialCards + 1);
        }
        else
        {
            _avalonCardIndex++;
        }

        return false;
    }

    public void DeadInTutorial()
    {
        // Card 0 is added to the shared card list rather than shown by this controller.
        AssetBundleManager.instance.InsertToCardsList(_cardTexts[0], _cardNums[0]);
    }

    public void DangerInNextCards()
    {
    }
}

/// <summary>
/// This class is just a way to handle return of state buttons
/// </summary>
public class SoldierPackWC
{
    public Image image;
    public byte countt;
    public byte oneMoveAvailaible;
    public TextMeshProUGUI numText;
}
