/*
 * Holds one map's card data and runs the card sequences that start when a state is first
 * conquered. SetCardTextAndNum builds lookups from card objects and ids to array indices and
 * checks the bundle; OnStateConquered queues a start card id; TryTakePendingStartCard begins one
 * queued sequence, and TryGetNextCard then follows right or left answer links until none resolves,
 * which ends the sequence and dequeues its id. The Excalibur methods score a quiz within a
 * sequence and set a one-shot next-card override that TryGetNextCard uses instead of the answer
 * link. SaveFound and the two getters move triggered and pending ids into and out of save data.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapEventsHandler : MonoBehaviour
{
    /// <summary>
    /// Event ids matched against a card's rightEventCard and leftEventCard: the two answer events
    /// mark a quiz question, the retry event marks a retry card.
    /// </summary>
    const byte ExcaliburWorthyAnswerEvent = 60;
    const byte ExcaliburUnworthyAnswerEvent = 61;
    const byte ExcaliburRetryEvent = 62;

    [Header("Excalibur")]
    [SerializeField] byte _excaliburInventoryIndex = 3;
    [SerializeField] string _excaliburAnimatorTrigger = "Excalibur";

    public static MapEventsHandler instance;

    CardTextData[] _cardTexts = new CardTextData[0];
    CardNumberData[] _cardNums = new CardNumberData[0];
    /// <summary>
    /// Maps each card object to its array index; next-card links are card objects, so this is how a
    /// link is resolved to its text.
    /// </summary>
    readonly Dictionary<CardNumberData, int> _indexByNum = new Dictionary<CardNumberData, int>();
    /// <summary>
    /// With duplicate ids the later index wins.
    /// </summary>
    readonly Dictionary<int, int> _indexById = new Dictionary<int, int>();
    /// <summary>
    /// Indices of main cards in array order; MainCardAfter takes the entry after the start card's.
    /// </summary>
    readonly List<int> _mainCardIndices = new List<int>();
    /// <summary>
    /// Count of cards with an answer event on either side; ExcaliburAnswer waits for that many
    /// answers before judging.
    /// </summary>
    int _excaliburQuestionCount;

    readonly HashSet<short> _triggeredStateIds = new HashSet<short>();
    readonly List<int> _pendingStartCardIds = new List<int>();
    /// <summary>
    /// Id of the running sequence, 0 when none, which is why a start id of 0 is never queued.
    /// </summary>
    int _runningStartCardId;

    /// <summary>
    /// One-shot override for the next card, consumed and cleared by the next TryGetNextCard call.
    /// </summary>
    bool _hasNextOverride;
    CardNumberData _nextOverride;

    // Excalibur
    int _excaliburAnswers;
    int _excaliburWorthyAnswers;
    int _excaliburFailedAttempts;

    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Rebuilds every lookup from scratch, then validates; texts and cards are paired by array
    /// position.
    /// </summary>
    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        _cardTexts = cardTexts;
        _cardNums = cardNums;

        _indexByNum.Clear();
        _indexById.Clear();
        _mainCardIndices.Clear();
        _excaliburQuestionCount = 0;

        for (int i = 0; i < _cardNums.Length; i++)
        {
            CardNumberData card = _cardNums[i];
            _indexByNum[card] = i;
            _indexById[(int)card.id] = i;

            if (IsMainCardId(card.id))
                _mainCardIndices.Add(i);

            if (IsExcaliburAnswer(card.rightEventCard) || IsExcaliburAnswer(card.leftEventCard))
                _excaliburQuestionCount++;
        }

        Validate();
    }

    // Texts are the only per-language data.
    public void SetCardText(CardTextData[] cardTexts)
    {
        // The lookups stay as SetCardTextAndNum built them, so the new texts must line up index
        // for index with the existing cards.
        _cardTexts = cardTexts;
        if (_cardTexts.Length != _cardNums.Length)
            Debug.LogError($"MapEventsHandler: map bundle has {_cardTexts.Length} texts but {_cardNums.Length} cards for this language.");
    }

    /// <summary>
    /// A card is main when the first two decimal digits of its id are even: 2401 gives 24 and is
    /// main, 1301 gives 13 and is not, and single-digit ids never are.
    /// </summary>
    static bool IsMainCardId(int id)
    {
        string s = id.ToString();
        return s.Length >= 2 && int.Parse(s[..2]) % 2 == 0;
    }

    static bool IsExcaliburAnswer(byte eventId) => eventId == ExcaliburWorthyAnswerEvent || eventId == ExcaliburUnworthyAnswerEvent;

    static bool IsExcaliburRetry(CardNumberData card) => card != null && (card.rightEventCard == ExcaliburRetryEvent || card.leftEventCard == ExcaliburRetryEvent);

    /// <summary>
    /// Only logs problems; loading goes on whatever it finds.
    /// </summary>
    void Validate()
    {
        if (_cardTexts.Length != _cardNums.Length)
            Debug.LogError($"MapEventsHandler: map bundle has {_cardTexts.Length} texts but {_cardNums.Length} cards.");

        if (_mainCardIndices.Count < 2)
            Debug.LogError($"MapEventsHandler: map bundle needs at least 2 main cards (Excalibur start + win), found {_mainCardIndices.Count}.");

        if (_excaliburQuestionCount == 0)
            Debug.LogError($"MapEventsHandler: no Excalibur question in the map bundle (no card with event {ExcaliburWorthyAnswerEvent}/{ExcaliburUnworthyAnswerEvent}).");

        foreach (var card in _cardNums)
        {
            if (card.RightNextCard != null && !_indexByNum.ContainsKey(card.RightNextCard))
                Debug.LogError($"MapEventsHandler: map card {card.id}'s right answer links outside the map bundle.");
            if (card.LeftNextCard != null && !_indexByNum.ContainsKey(card.LeftNextCard))
                Debug.LogError($"MapEventsHandler: map card {card.id}'s left answer links outside the map bundle.");
            if (IsExcaliburRetry(card) && card.RightNextCard == null)
                Debug.LogError($"MapEventsHandler: Excalibur retry card {card.id} has no right-answer link (it should point to the first question).");
        }

        // Includes inactive objects, so every FirstConquestCards in the scene is checked against
        // the bundle.
        foreach (var conquestCards in FindObjectsByType<FirstConquestCards>(FindObjectsInactive.Include))
        {
            if (conquestCards.StartCardId == 0) continue; // OC / Movie states

            if (!_indexById.TryGetValue(conquestCards.StartCardId, out int index))
                Debug.LogError($"MapEventsHandler: {conquestCards.name} starts map card {conquestCards.StartCardId}, which isn't in the map bundle.", conquestCards);
            else if (!_mainCardIndices.Contains(index))
                Debug.LogError($"MapEventsHandler: {conquestCards.name} starts map card {conquestCards.StartCardId}, which isn't a main card (first two digits must be even).", conquestCards);
        }
    }

    // null = a legacy save.
    public void SaveFound(PlayerData.DataMapEvents data)
    {
        // A null save leaves the current triggered and pending ids as they are.
        if (data == null) return;

        // Replaces, never unions.
        _triggeredStateIds.Clear();
        if (data.triggeredStateIds != null) _triggeredStateIds.UnionWith(data.triggeredStateIds);

        _pendingStartCardIds.Clear();
        if (data.pendingStartCardIds != null) _pendingStartCardIds.AddRange(data.pendingStartCardIds);
    }

    /// <summary>
    /// Returns copies, so callers writing save data cannot change the live collections.
    /// </summary>
    public List<short> GetTriggeredStateIds() => new List<short>(_triggeredStateIds);

    public List<int> GetPendingStartCardIds() => new List<int>(_pendingStartCardIds);

    public void OnStateConquered(StateButton state)
    {
        FirstConquestCards conquestCards = state.GetComponent<FirstConquestCards>();
        if (conquestCards == null || conquestCards.StartCardId == 0) return; // OC / Movie states

        short stateId = WarsManager.instance.GetStateId(state);
        // HashSet.Add returns false for an id already present, so a reconquered state queues
        // nothing.
        if (!_triggeredStateIds.Add(stateId)) return; // each one only fires on its first conquest

        if (!_indexById.ContainsKey(conquestCards.StartCardId))
        {
            Debug.LogError($"MapEventsHandler: {state.name} starts map card {conquestCards.StartCardId}, which isn't in the map bundle.", state);
            return;
        }

        _pendingStartCardIds.Add(conquestCards.StartCardId);
    }

    public bool OwnsCard(CardNumberData card) => card != null && _indexByNum.ContainsKey(card);

    /// <summary>
    /// Starts the first pending id still in the bundle, in queue order, but leaves it queued until
    /// EndRunningSequence removes it, so a running sequence still appears in
    /// GetPendingStartCardIds; stale ids are skipped, not removed.
    /// </summary>
    public bool TryTakePendingStartCard(out CardTextData text, out CardNumberData num)
    {
        text = null;
        num = null;

        if (_runningStartCardId != 0) // one sequence at a time
            return false;

        for (int i = 0; i < _pendingStartCardIds.Count; i++)
        {
            if (!_indexById.TryGetValue(_pendingStartCardIds[i], out int index))
                continue; // stale entry: the card is gone from the bundle

            _runningStartCardId = _pendingStartCardIds[i];
            ResetExcalibur();

            text = _cardTexts[index];
            num = _cardNums[index];
            return true;
        }

        return false;
    }

    // False ends the running sequence.
    public bool TryGetNextCard(CardNumberData answered, bool isRight, out CardTextData text, out CardNumberData num)
    {
        // The override, when set, wins over the answer links and is cleared on every call.
        CardNumberData next = _hasNextOverride ? _nextOverride : (isRight ? answered.RightNextCard : answered.LeftNextCard);
        _hasNextOverride = false;
        _nextOverride = null;

        if (next != null && _indexByNum.TryGetValue(next, out int index))
        {
            text = _cardTexts[index];
            num = _cardNums[index];
            return true;
        }

        // A null link or a card outside the bundle ends the sequence.
        EndRunningSequence();
        text = null;
        num = null;
        return false;
    }

    void EndRunningSequence()
    {
        if (_runningStartCardId == 0) return;

        // Removes the first matching pending id, then resets the quiz counters.
        _pendingStartCardIds.Remove(_runningStartCardId);
        _runningStartCardId = 0;
        ResetExcalibur();
    }

    void SetNextCard(CardNumberData next)
    {
        _hasNextOverride = true;
        _nextOverride = next;
    }

    /// <summary>
    /// Returns the main card after the start card in array order, or null when the start card is
    /// not main or is the last main card: with main indices 0, 5 and 9 and the start card at 5, it
    /// returns the card at 9.
    /// </summary>
    CardNumberData MainCardAfter(int startCardId)
    {
        if (!_indexById.TryGetValue(startCardId, out int startIndex)) return null;

        int mainIndex = _mainCardIndices.IndexOf(startIndex);
        if (mainIndex < 0 || mainIndex + 1 >= _mainCardIndices.Count) return null;

        return _cardNums[_mainCardIndices[mainIndex + 1]];
    }

    // Excalibur

    public void ExcaliburIntro()
    {
        CardManager.instance.ShowCardAccessoriesOnNextCard();
    }

    public void ExcaliburAnswer(bool worthy)
    {
        _excaliburAnswers++;
        if (worthy) _excaliburWorthyAnswers++;

        // Judges only once answers reach the question count; with three questions and two worthy
        // answers the pass fails.
        if (_excaliburAnswers < _excaliburQuestionCount) return;

        bool allWorthy = _excaliburWorthyAnswers == _excaliburQuestionCount;
        _excaliburAnswers = 0;
        _excaliburWorthyAnswers = 0;

        if (allWorthy)
        {
            // When no main card follows, the override is null and the next TryGetNextCard ends the
            // sequence.
            SetNextCard(MainCardAfter(_runningStartCardId));
            CardManager.instance.PlayMagicItemAnimation(_excaliburAnimatorTrigger, _excaliburInventoryIndex);
        }
        else
        {
            CardManager.instance.SetCardAccessoriesVisible(false);

            // Each failed attempt walks one retry link further.
            CardNumberData retry = CardManager.instance.CurrentCardNumbers.LeftNextCard;
            for (int i = 0; i < _excaliburFailedAttempts && retry != null && IsExcaliburRetry(retry.LeftNextCard); i++)
            {
                retry = retry.LeftNextCard;
            }
            // Kept across passes within one sequence and cleared by ResetExcalibur at its start
            // and end.
            _excaliburFailedAttempts++;

            SetNextCard(retry);
        }
    }

    public void ExcaliburRetry()
    {
        // Follows the retry card's right link, which Validate expects every retry card to have.
        SetNextCard(CardManager.instance.CurrentCardNumbers.RightNextCard);
        CardManager.instance.ShowCardAccessoriesOnNextCard();
    }

    void ResetExcalibur()
    {
        _excaliburAnswers = 0;
        _excaliburWorthyAnswers = 0;
        _excaliburFailedAttempts = 0;
    }
}
