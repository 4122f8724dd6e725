/*
 * Runs a blackjack minigame by showing cards through CardManager, with both hands and the stake
 * written into each card's question. GetReadyBlackjack queues the offer card. PreGame checks the
 * money gauge and steps through the rules or bet cards with NextTutorial. GameStart deals from a
 * fresh 52-card deck, and Hit and Stand then play the player's hand until ShowResult shows the
 * outcome card with the stake as its payout. _deck, both hands, _stake and _isDealerHidden carry
 * over between these calls, and _tutorialIndex outlives a round so that the rules are shown once.
 * Each step that shows a card re-enables CardController half a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blackjack played through the card deck. Cards of the blackjack bundle, by index: 0 the offer
/// the button inserts, 1 and 2 the rules, 3 the bet, 4 the hand (hit right, stand left), 5 win,
/// 6 draw, 7 loss, 8 bust, 9 dealer bust, 10 blackjack, 11 the refusal when money is too low. In
/// questions "+" is the player's hand, "#" the dealer's and "$" the stake in gauge points.
/// </summary>
public class BlackjackManager : MonoBehaviour
{
    /// <summary>
    /// Indices into _cardTexts and _cardNums, so both arrays need at least twelve entries, up to
    /// RefusalCard at 11.
    /// </summary>
    const int OfferCard = 0;
    const int FirstGuideCard = 1;
    const int BetCard = 3;
    const int HandCard = 4;
    const int WinCard = 5;
    const int DrawCard = 6;
    const int LossCard = 7;
    const int BustCard = 8;
    const int DealerBustCard = 9;
    const int BlackjackCard = 10;
    const int RefusalCard = 11;

    [SerializeField] private Button _blackjackButton;
    [SerializeField] private GameObject _blackjackLock;
    /// <summary>
    /// Fraction of the money gauge that is staked: money of 0.55 gives 0.55 × 0.2 = 0.11, shown on
    /// the cards as 11 points.
    /// </summary>
    [SerializeField] private float _stakeShare = 0.2f;
    [SerializeField] private float _minimumMoney = 0.1f;

    /// <summary>
    /// Empty arrays of twelve until SetCardTextAndNum or SetCardText replaces them by reference
    /// with arrays supplied from outside.
    /// </summary>
    private CardNumberData[] _cardNums = new CardNumberData[12];
    private CardTextData[] _cardTexts = new CardTextData[12];

    private readonly List<int> _deck = new List<int>();
    private readonly List<int> _playerCards = new List<int>();
    private readonly List<int> _dealerCards = new List<int>();
    /// <summary>
    /// While true, FillQuestion shows only the dealer's first card and its value.
    /// </summary>
    private bool _isDealerHidden;
    private float _stake;
    /// <summary>
    /// Index of the next card NextTutorial shows: 1 and 2 are the rules and 3 is the bet;
    /// CloseTheGame sets it back to 0 or 3.
    /// </summary>
    private int _tutorialIndex;

    public static BlackjackManager instance;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }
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

    // The blackjack button's OnClick.
    public void GetReadyBlackjack()
    {
        // When the offer is already waiting in the deck or is on screen, the deck is nudged
        // instead of a second copy being inserted.
        if (AssetBundleManager.instance.IsCardWaitingInDeck(_cardNums[OfferCard]) ||
            CardManager.instance.CurrentCardNumbers == _cardNums[OfferCard])
            CardManager.instance.NudgeNewCard(0);
        else
            AssetBundleManager.instance.InsertToCardsList(_cardTexts[OfferCard], _cardNums[OfferCard]);
    }

    public RectTransform GetBlackJackButtonRectTransform()
    {
        return _blackjackButton.GetComponent<RectTransform>();
    }

    public void ActiveBlackjackButton()
    {
        _blackjackButton.interactable = true;
        _blackjackLock.SetActive(false);
        CardManager.instance.SetBlackJackOrTutorialStatus(false);
    }

    public void PreGame()
    {
        CardManager.instance.SetBlackJackOrTutorialStatus(true);
        if (CardManager.instance.BlacJackWithdrawingMoney() < _minimumMoney)
        {
            Refuse();
            return;
        }
        UIManager.instance.ShowMinigamesButton(false);
        // The rules are shown the first time only; later games go straight to the bet.
        if (_tutorialIndex < FirstGuideCard)
        {
            _tutorialIndex = FirstGuideCard;
        }
        NextTutorial();
    }

    public void NextTutorial()
    {
        // Recomputed on every step so the "$" on the rules and bet cards matches the current
        // gauge.
        _stake = StakeOf(CardManager.instance.BlacJackWithdrawingMoney());
        ShowCard(_tutorialIndex);
        // Counting on after the card is shown makes each call show the next card: 1, 2, then 3.
        // Once the bet card has been shown the index reaches 4, which CloseTheGame turns into 3.
        _tutorialIndex++;
        StartCoroutine(ActiveCardControllerWithDelay());
    }

    public void GameStart()
    {
        CardManager.instance.SetBlackJackOrTutorialStatus(true);
        // The stake is a share of the money gauge from before this swipe.
        float money = CardManager.instance.BlacJackWithdrawingMoney();
        if (money < _minimumMoney)
        {
            Refuse();
            return;
        }
        UIManager.instance.ShowMinigamesButton(false);
        _stake = StakeOf(money);
        MenuManager.instance.BlackJackStarted(1);

        _deck.Clear();
        // Four of each rank from 1 to 13: i % 13 + 1 gives 1 for i = 0, 13 for i = 12 and 1 again
        // for i = 13; ranks 11 to 13 are J, Q and K.
        for (int i = 0; i < 52; i++)
        {
            _deck.Add(i % 13 + 1);
        }
        _playerCards.Clear();
        _dealerCards.Clear();
        // Cards are dealt alternately; _dealerCards[0] is the card left face up while the dealer's
        // hand is hidden.
        _playerCards.Add(DrawFromDeck());
        _dealerCards.Add(DrawFromDeck());
        _playerCards.Add(DrawFromDeck());
        _dealerCards.Add(DrawFromDeck());

        // A two-card 21 settles the round at once with the dealer shown. If the dealer also has 21
        // it is a push; otherwise it is a win that pays the plain stake, like any other win.
        if (HandValue(_playerCards) == 21)
        {
            _isDealerHidden = false;
            if (HandValue(_dealerCards) == 21)
                ShowResult(DrawCard, 0);
            else
                ShowResult(BlackjackCard, 1);
            return;
        }
        _isDealerHidden = true;
        ShowCard(HandCard);
        StartCoroutine(ActiveCardControllerWithDelay());
    }

    public void Hit()
    {
        _playerCards.Add(DrawFromDeck());
        int total = HandValue(_playerCards);
        // A bust is settled here, so when Stand is reached through Hit the player is at 21 or
        // under.
        if (total > 21)
        {
            _isDealerHidden = false;
            ShowResult(BustCard, -1);
        }
        else if (total == 21)
        {
            Stand();
        }
        else
        {
            ShowCard(HandCard);
            StartCoroutine(ActiveCardControllerWithDelay());
        }
    }

    public void Stand()
    {
        _isDealerHidden = false;
        // The dealer stands on any 17, soft ones included, because HandValue counts an ace as 11
        // when it fits: A and 6 make 17 and stop.
        while (HandValue(_dealerCards) < 17)
        {
            _dealerCards.Add(DrawFromDeck());
        }
        int player = HandValue(_playerCards);
        int dealer = HandValue(_dealerCards);
        if (dealer > 21)
            ShowResult(DealerBustCard, 1);
        else if (player > dealer)
            ShowResult(WinCard, 1);
        else if (player < dealer)
            ShowResult(LossCard, -1);
        else
            ShowResult(DrawCard, 0);
    }

    public void CloseTheGame()
    {
        _playerCards.Clear();
        _dealerCards.Clear();
        // Once the bet card has been seen later games start at it; a leave during the rules
        // shows them again.
        _tutorialIndex = _tutorialIndex > BetCard ? BetCard : 0;
        UIManager.instance.ShowMinigamesButton(true);
        CardManager.instance.SetBlackJackOrTutorialStatus(false);
    }

    // sign: 1 a win, -1 a loss, 0 a draw; the stake is paid into the money gauge.
    void ShowResult(int cardIndex, int sign)
    {
        if (sign > 0)
            MenuManager.instance.BlackJackWin(1);
        else if (sign < 0)
            MenuManager.instance.BlackJackLost(1);

        // A draw only shows its card with no payout; wins and losses pass the signed stake to
        // SetupForBlackjack.
        if (sign == 0)
        {
            ShowCard(cardIndex);
        }
        else
        {
            // Worked example with a stake of 0.11: if the fourth party value is 0.95, a win pays
            // 0.99 − 0.95 = 0.04; at 0.5 it pays the full 0.11; at 0.99 or more it pays 0. A loss
            // takes the full −0.11 with no clamp.
            float payout = sign * _stake;
            // A win stops short of a full treasury, whose death would come in the middle of the
            // game.
            if (sign > 0)
                payout = Mathf.Clamp(0.99f - CardManager.instance.GetPartysValue()[3], 0, payout);
            CardManager.instance.SetupForBlackjack(FillQuestion(_cardTexts[cardIndex].question), _cardTexts[cardIndex].rightAnswer,
                _cardTexts[cardIndex].leftAnswer, _cardNums[cardIndex], payout);
        }
        StartCoroutine(ActiveCardControllerWithDelay());
    }

    void Refuse()
    {
        // Empty hands make "+" and "#" fill in as empty text on the refusal card.
        _playerCards.Clear();
        _dealerCards.Clear();
        ShowCard(RefusalCard);
        UIManager.instance.ShowMinigamesButton(true);
        StartCoroutine(ActiveCardControllerWithDelay());
        StartCoroutine(SetBlackJackOrTutorialStatusWithDelay(false));
    }

    void ShowCard(int cardIndex)
    {
        CardManager.instance.SetupForBlackjack(FillQuestion(_cardTexts[cardIndex].question), _cardTexts[cardIndex].rightAnswer,
            _cardTexts[cardIndex].leftAnswer, _cardNums[cardIndex]);
    }

    string FillQuestion(string question)
    {
        string dealer;
        if (_isDealerHidden && _dealerCards.Count > 0)
        {
            // With K and 5 this reads "K ? = 10": only the first card's value counts, so an ace
            // alone reads "A ? = 11".
            dealer = CardName(_dealerCards[0]) + " ? = " + HandValue(_dealerCards.GetRange(0, 1));
        }
        else
        {
            dealer = HandText(_dealerCards);
        }
        // The replacement texts hold only card names, digits, "?" and "=", so a later Replace
        // never rewrites an earlier one. The stake shows in points, so 0.11 appears as 11.
        return question.Replace("+", HandText(_playerCards)).Replace("#", dealer)
            .Replace("$", Mathf.RoundToInt(_stake * 100).ToString());
    }

    float StakeOf(float money)
    {
        // Rounded to hundredths: 0.57 × 0.2 = 0.114, × 100 = 11.4, rounded to 11, ÷ 100 = 0.11.
        return Mathf.Round(money * _stakeShare * 100) / 100;
    }

    int DrawFromDeck()
    {
        // The int overload of Random.Range excludes its upper bound, so any remaining card can be
        // drawn, and a drawn card leaves the deck.
        int index = Random.Range(0, _deck.Count);
        int card = _deck[index];
        _deck.RemoveAt(index);
        return card;
    }

    // Faces count 10; an ace counts 11 while that keeps the hand at 21 or under, else 1.
    static int HandValue(List<int> cards)
    {
        int total = 0;
        bool hasAce = false;
        foreach (int card in cards)
        {
            // Mathf.Min makes J, Q and K (11 to 13) count 10; aces count 1 at first.
            total += Mathf.Min(card, 10);
            if (card == 1)
                hasAce = true;
        }
        // At most one ace can be raised, since two at 11 would make 22: A, A, 9 totals 11 and is
        // raised to 21.
        if (hasAce && total + 10 <= 21)
            total += 10;
        return total;
    }

    static string HandText(List<int> cards)
    {
        if (cards.Count == 0)
            return "";
        List<string> names = new List<string>();
        foreach (int card in cards)
        {
            names.Add(CardName(card));
        }
        // For example, A and Q give "A Q = 21".
        return string.Join(" ", names) + " = " + HandValue(cards);
    }

    static string CardName(int card)
    {
        switch (card)
        {
            case 1: return "A";
            case 11: return "J";
            case 12: return "Q";
            case 13: return "K";
            default: return card.ToString();
        }
    }

    IEnumerator ActiveCardControllerWithDelay()
    {
        yield return new WaitForSeconds(0.5f);
        CardController.instance.enabled = true;
    }

    IEnumerator SetBlackJackOrTutorialStatusWithDelay(bool status)
    {
        yield return new WaitForSeconds(0.5f);
        CardManager.instance.SetBlackJackOrTutorialStatus(status);
    }
}
