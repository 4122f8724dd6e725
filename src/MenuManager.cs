/*
 * Keeps the main menu's statistics panel and its language, font, drop-down and hand-choice
 * controls in step with game events. A single static instance is registered in Awake, and other
 * code then calls the counter methods. Most of these add to a private total and rewrite one fixed
 * slot of _textMeshProsNumbers. A minigame's win and loss methods share one slot that shows their
 * ratio. SetupStatistics replays saved totals through those same methods, so it expects the
 * counters to still be at zero. Font changes walk four groups of text components, and only
 * CorrectTheFontAndAlignment also switches alignment.
 */
using System.Collections;
using System.Collections.Generic;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    [Header("Custom Language DropDown")]
    [SerializeField] private Image[] _dropDownBackground = new Image[2];
    [SerializeField] private Transform[] _arrow = new Transform[2];
    [SerializeField] private GameObject[] _MedivalFontButton = new GameObject[2];

    [Header("Texts")]
    [SerializeField] private RTLTextMeshPro[] _textMeshPros = new RTLTextMeshPro[7];
    /// <summary>
    /// SetMenuTexts fills these in groups of three per card: question, right answer, left answer.
    /// </summary>
    [SerializeField] private RTLTextMeshPro[] _textMeshProsHaveText = new RTLTextMeshPro[7];
    [SerializeField] private RTLTextMeshPro[] _textMeshProsDontChangeAlignment = new RTLTextMeshPro[7];
    /// <summary>
    /// Slots used here are 1 cards, 2 characters, 4 year, 5 longest year and 6 soldiers, then 9 to
    /// 14 for the played counts and ratios of the three minigames, so the serialized size must
    /// reach at least 15.
    /// </summary>
    [SerializeField] private RTLTextMeshPro[] _textMeshProsNumbers = new RTLTextMeshPro[7];
    /// <summary>
    /// Only sliders 1 and 2 are written, each as a fraction of 500.
    /// </summary>
    [SerializeField] private Slider[] _menuSliders = new Slider[4];

    [Header("Const Numbers")]
    [SerializeField] private int _totalStates;
    [SerializeField] private int _totalCards;
    [SerializeField] private int _totalCharacters;
    [SerializeField] private int _totalDeaths;
    /// <summary>
    /// Indexed by languageIndex in CorrectTheFontAndAlignment; MedievalFontActive always applies
    /// the last entry.
    /// </summary>
    [SerializeField] private TMP_FontAsset[] _fontAssets = new TMP_FontAsset[3];
    /// <summary>
    /// Entry 0 is shown for the right hand, entry 1 otherwise.
    /// </summary>
    [SerializeField] private GameObject[] handButtonBorders;

    /// <summary>
    /// Only ever raised, by UpdateLongestYearInPower.
    /// </summary>
    private int _longestYearInPower = 0;
    /// <summary>
    /// One flag is shared by all drop-downs, so a click on a second index while another is open is
    /// treated as a close for that second index.
    /// </summary>
    private bool _isDropDownOpen = false;
    /// <summary>
    /// Starts false, so a first CorrectTheFontAndAlignment call with false returns without changing
    /// anything.
    /// </summary>
    private bool _isRightAlignemnt = false;
    private byte _charactersSeen = 0;
    private ushort _cardsSeen = 0;

    private int _blackJackPlayedCount = 0;
    private int _blackJackWins = 0;
    private int _blackJackLosts = 0;

    private int _joustingPlayedCount = 0;
    private int _joustingWins = 0;
    private int _jousitngLosts = 0;

    private int _chaosCloudPlayedCount = 0;
    private int _chaosCloudWins = 0;
    private int _chaosCloudLosts = 0;

    private int _numberOfTrainedSoldiers = 0;
    public static MenuManager instance;
    /// <summary>
    /// The first instance is kept as instance; later ones stay alive but are not referenced.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// Replays saved totals through the increment methods, which add to the current counters, so
    /// running it twice doubles every total. Each Win runs before its Lost so the ratio text ends
    /// up computed from both loaded values. A saved loss count of zero makes Lost return early and
    /// leaves the wins-over-one text written by Win.
    /// </summary>
    public void SetupStatistics(PlayerData.DataMenuManager dmm)
    {
        BlackJackStarted(dmm.blackJackPlayedCount);
        BlackJackWin(dmm.blackJackWins);
        BlackJackLost(dmm.blackJackLosts);
        JoustingStarted(dmm.joustingPlayedCount);
        JoustingWin(dmm.joustingWins);
        JoustingLost(dmm.jousitngLosts);
        ChaosCloudStarted(dmm.choasCloudPlayedCount);
        ChaosCloudWin(dmm.chaosClousWin);
        ChaosCloudLost(dmm.chaosCloudLost);
        NewSoldiersTrained(dmm.numberOfTrainedSoldier);
        UpdateLongestYearInPower(dmm.longestYearInPower);
    }
    public void DropDownClicked(int index)
    {
        // Rotates the arrow half a turn on every click, so it flips between two orientations
        // whether the list is opening or closing.
        _arrow[index].eulerAngles += new Vector3(0, 0, 180);
        if (_isDropDownOpen)
        {
            _dropDownBackground[index].gameObject.SetActive(false);
            _isDropDownOpen = false;
        }
        else
        {
            _dropDownBackground[index].gameObject.SetActive(true);
            StartCoroutine(DropDownShowAnimation(index));
            _isDropDownOpen = true;
        }
    }

    /// <summary>
    /// Fades the background's alpha from 0 to 1 over 0.2 seconds while keeping its RGB. At 60 fps
    /// this takes about 12 frames, with alpha near 0.08 after the first, and Clamp01 makes the last
    /// frame exactly 1.
    /// </summary>
    private IEnumerator DropDownShowAnimation(int index)
    {
        Color tempColor = _dropDownBackground[index].color;
        tempColor.a = 0;
        _dropDownBackground[index].color = tempColor;
        float duration = 0.2f, t = 0;
        while (t < duration)
        {
            t += Time.deltaTime;
            tempColor.a = Mathf.Clamp01(t / duration);
            _dropDownBackground[index].color = tempColor;
            yield return null;
        }
    }

    public void CorrectTheFontAndAlignment(bool isRightAlignemnt, byte languageIndex)
    {
        // When the direction flag matches the stored one, no font is touched, so a language switch
        // that keeps the same direction leaves the current fonts in place.
        if (_isRightAlignemnt == isRightAlignemnt)
            return;
        _isRightAlignemnt = isRightAlignemnt;
        // These two groups get the language font in either direction; only _textMeshPros changes
        // alignment, and only _textMeshProsNumbers has ForceFix switched on for right and off for
        // left.
        foreach (RTLTextMeshPro UI in _textMeshProsDontChangeAlignment)
        {
            UI.font = _fontAssets[languageIndex];
        }
        foreach (RTLTextMeshPro UI in _textMeshProsHaveText)
        {
            UI.font = _fontAssets[languageIndex];
        }
        if (isRightAlignemnt)
        {
            foreach (RTLTextMeshPro UI in _textMeshPros)
            {
                UI.font = _fontAssets[languageIndex];
                UI.alignment = TextAlignmentOptions.Right;
            }
            foreach (RTLTextMeshPro UI in _textMeshProsNumbers)
            {
                UI.font = _fontAssets[languageIndex];
                UI.ForceFix = true;
            }
        }
        else
        {
            foreach (RTLTextMeshPro UI in _textMeshPros)
            {
                UI.font = _fontAssets[languageIndex];
                UI.alignment = TextAlignmentOptions.Left;
            }
            foreach (RTLTextMeshPro UI in _textMeshProsNumbers)
            {
                UI.font = _fontAssets[languageIndex];
                UI.ForceFix = false;
            }
        }
    }

    /// <summary>
    /// Applies the last font asset to all four groups without touching alignment, ForceFix or
    /// _isRightAlignemnt. A later CorrectTheFontAndAlignment call with an unchanged direction
    /// therefore returns early and keeps this font.
    /// </summary>
    public void MedievalFontActive()
    {
        foreach (RTLTextMeshPro UI in _textMeshProsDontChangeAlignment)
            UI.font = _fontAssets[_fontAssets.Length - 1];
        foreach (RTLTextMeshPro UI in _textMeshProsHaveText)
            UI.font = _fontAssets[_fontAssets.Length - 1];
        foreach (RTLTextMeshPro UI in _textMeshPros)
            UI.font = _fontAssets[_fontAssets.Length - 1];
        foreach (RTLTextMeshPro UI in _textMeshProsNumbers)
        {
            UI.font = _fontAssets[_fontAssets.Length - 1];
        }

    }
    /// <summary>
    /// Every card except the last fills its three slots, and the slot count modulo 3 decides how
    /// many fields of the last card are written. With 7 slots and 3 cards, lastIndex is 2, the loop
    /// fills slots 0 to 5, and 7 % 3 == 1 writes only card 2's question to slot 6. cTD needs at
    /// least one entry, and its length must match the slot count rounded up to groups of three, or
    /// an index falls outside one of the arrays.
    /// </summary>
    public void SetMenuTexts(CardTextData[] cTD)
    {
        int lastIndex = cTD.Length - 1;
        Debug.Log("lastIndex lastIndex lastIndex: " + lastIndex);
        for (int i = 0; i < lastIndex; i++)
        {
            _textMeshProsHaveText[i * 3].text       = cTD[i].question;
            _textMeshProsHaveText[i * 3 + 1].text   = cTD[i].rightAnswer;
            _textMeshProsHaveText[i * 3 + 2].text   = cTD[i].leftAnswer;
        }
        if (_textMeshProsHaveText.Length % 3 == 0)
        {
            _textMeshProsHaveText[lastIndex * 3].text       = cTD[lastIndex].question;
            _textMeshProsHaveText[lastIndex * 3 + 1].text   = cTD[lastIndex].rightAnswer;
            _textMeshProsHaveText[lastIndex * 3 + 2].text   = cTD[lastIndex].leftAnswer;
        }
        else if (_textMeshProsHaveText.Length % 3 == 1)
        {
            _textMeshProsHaveText[lastIndex * 3].text       = cTD[lastIndex].question;
        }
        else
        {
            _textMeshProsHaveText[lastIndex * 3].text       = cTD[lastIndex].question;
            _textMeshProsHaveText[lastIndex * 3 + 1].text   = cTD[lastIndex].rightAnswer;
        }
    }

    /// <summary>
    /// Keeps the maximum: a value that is smaller or equal leaves both the field and the text
    /// unchanged, so 12 followed by 9 keeps 12.
    /// </summary>
    public void UpdateLongestYearInPower(int newYearInPower)
    {
        if (newYearInPower > _longestYearInPower)
        {
            _longestYearInPower = newYearInPower;
            _textMeshProsNumbers[5].text = _longestYearInPower.ToString();
        }
    }
    /// <summary>
    /// Shows the year as given; unlike the longest year, it is not stored.
    /// </summary>
    public void UpdateYear(int year)
    {
        _textMeshProsNumbers[4].text = year.ToString();
    }
 
    /// <summary>
    /// Adds rather than sets, so the default of 1 counts one new game, while SetupStatistics passes
    /// a whole saved total.
    /// </summary>
    public void BlackJackStarted(int num = 1)
    {
        _blackJackPlayedCount += num;
        _textMeshProsNumbers[9].text = _blackJackPlayedCount.ToString();
    }
    /// <summary>
    /// Shows wins per loss with one decimal. With no losses it divides by 1, so 3 wins and 0 losses
    /// show "3.0", while 3 wins and 2 losses show "1.5".
    /// </summary>
    public void BlackJackWin(int num = 1)
    {
        _blackJackWins += num;
        if (_blackJackLosts != 0)
        {
            _textMeshProsNumbers[10].text = ((float)_blackJackWins / _blackJackLosts).ToString("F1");
        }
        else
        {
            _textMeshProsNumbers[10].text = ((float)_blackJackWins / (_blackJackLosts + 1)).ToString("F1");
        }
    }
    /// <summary>
    /// A zero count returns before the division, so a save with no losses never shows wins divided
    /// by zero; any other count recomputes the shared ratio slot.
    /// </summary>
    public void BlackJackLost(int num = 1)
    {
        if (num == 0)
            return; 
        _blackJackLosts += num;
        _textMeshProsNumbers[10].text = ((float)_blackJackWins / _blackJackLosts).ToString("F1");
    }


    /// <summary>
    /// Jousting uses the same started, win and lost scheme as blackjack, with slot 11 for the
    /// played count and slot 12 for the ratio.
    /// </summary>
    public void JoustingStarted(int num = 1)
    {
        _joustingPlayedCount += num;
        _textMeshProsNumbers[11].text = _joustingPlayedCount.ToString();
    }
    public void JoustingWin(int num = 1)
    {
        _joustingWins += num;
        if (_jousitngLosts != 0)
        {
            _textMeshProsNumbers[12].text = ((float)_joustingWins / _jousitngLosts).ToString("F1");
        }
        else
        {
            _textMeshProsNumbers[12].text = ((float)_joustingWins / (_jousitngLosts + 1)).ToString("F1");
        }
    }
    public void JoustingLost(int num = 1)
    {
        if (num == 0)
            return;
        _jousitngLosts += num;
        _textMeshProsNumbers[12].text = ((float)_joustingWins / _jousitngLosts).ToString("F1");
    }

    /// <summary>
    /// Chaos cloud uses the same scheme with slot 13 for the played count and slot 14 for the
    /// ratio.
    /// </summary>
    public void ChaosCloudStarted(int num = 1)
    {
        _chaosCloudPlayedCount += num;
        _textMeshProsNumbers[13].text = _chaosCloudPlayedCount.ToString();
    }
    public void ChaosCloudWin(int num = 1)
    {
        _chaosCloudWins += num;
        if (_chaosCloudLosts != 0)
        {
            _textMeshProsNumbers[14].text = ((float)_chaosCloudWins / _chaosCloudLosts).ToString("F1");
        }
        else
        {
            _textMeshProsNumbers[14].text = ((float)_chaosCloudWins / (_chaosCloudLosts + 1)).ToString("F1");
        }
    }
    public void ChaosCloudLost(int num = 1)
    {
        if (num == 0)
            return;
        _chaosCloudLosts += num;
        _textMeshProsNumbers[14].text = ((float)_chaosCloudWins / _chaosCloudLosts).ToString("F1");
    }
    /// <summary>
    /// Slider 1 shows the count as a fraction of 500, so 125 cards gives 0.25; the Slider clamps
    /// anything past its maximum.
    /// </summary>
    public void NewCardSeen(ushort num = 1)
    {
        _cardsSeen += num;
        _textMeshProsNumbers[1].text = _cardsSeen.ToString();
        _menuSliders[1].value = _cardsSeen / 500f;
    }
    /// <summary>
    /// Uses the same 500 scale on slider 2, but a byte counter holds at most 255, so this slider
    /// reaches about 0.51.
    /// </summary>
    public void NewCharacterSeen(byte by = 1)
    {
        _charactersSeen += by;
        _textMeshProsNumbers[2].text = _charactersSeen.ToString();
        _menuSliders[2].value = _charactersSeen / 500f;
    }

    public void NewSoldiersTrained(int num = 1)
    {
        _numberOfTrainedSoldiers += num;
        _textMeshProsNumbers[6].text = _numberOfTrainedSoldiers.ToString();
    }


    /// <summary>
    /// Exactly one of the two borders is active after each call.
    /// </summary>
    public void MenuRightHand(bool isRightHand)
    {
        if (isRightHand)
        {
            
            handButtonBorders[0].SetActive(true);
            handButtonBorders[1].SetActive(false);
        }
        else
        {
            handButtonBorders[0].SetActive(false);
            handButtonBorders[1].SetActive(true);
        }
    }
    /// <summary>
    /// Read-only views of the counters; none has a setter, so the counters change only through the
    /// methods above.
    /// </summary>
    public ushort         CardsSeen                   { get => _cardsSeen;                        }
    public byte           CharactersSeen              { get => _charactersSeen;                   }
    
    public      int       BlackJackPlayedCount        { get => _blackJackPlayedCount;             }
    public      int       BlackJackWins               { get => _blackJackWins;                    }
    
    public      int       BlackJackLosts              { get => _blackJackLosts;                   }
    public      int       JoustingPlayedCount         { get => _joustingPlayedCount;              }
    public      int       JoustingWins                { get => _joustingWins;                     }
    public      int       JousitngLosts               { get => _jousitngLosts;                    }
    public      int       ChaosCloudWins              { get => _chaosCloudWins;                   }
    public      int       ChaosCloudLosts             { get => _chaosCloudLosts;                  }
    public      int       ChaosCloudPlayedCount       { get => _chaosCloudPlayedCount;            }
    public      int       LongestYearInPower          { get => _longestYearInPower;               }
    public      int       NumberOfTrainedSoldiers     { get => _numberOfTrainedSoldiers;          }
}
