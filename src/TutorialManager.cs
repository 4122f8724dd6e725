/*
 * Runs a tutorial as a numbered state machine: _nextTutorialState holds the step the manager is
 * waiting to see completed, and NextState advances only when it is called with that same number.
 * Completions come from the Ok and other buttons, from StateSelected for map clicks, from
 * DispatchedSoilder for troop counts and from SelectedStateCanceled, which rewinds to an earlier
 * step. Each step shows a fixed entry of _cardTexts, moves the PointerHand, toggles buttons and
 * calls other singletons such as CardManager, WarsManager and WorldMap. Steps that wait on
 * Task.Delay first set the state to 200, which no handler here matches, so input during the wait
 * is ignored. SetCardText or SetCardTextAndNum must supply the texts before the tutorial starts,
 * since every step reads _cardTexts by a fixed index.
 */
using System;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;

public class TutorialManager : MonoBehaviour
{
    [SerializeField] RectTransform _textBoard;
    [SerializeField] RTLTextMeshPro _toturialText;
    [SerializeField] Button _mapButton;
    [SerializeField] Button _cardButton;
    [SerializeField] Material _material;
    [SerializeField] GameObject _OkButton;
    [SerializeField] GameObject _tutorialOverlay;
    [SerializeField] GameObject _mapLock;
    [SerializeField] Button _confirmButton;
    [SerializeField] Button _plusButton;
    [SerializeField] Button _crossButton;
    /// <summary>
    /// Pointer and camera targets by fixed index: the steps use slots 0 to 6, and StateSelected
    /// compares a clicked StateButton's transform with slots 1, 2, 3 and 5 so that only the
    /// intended map state is accepted.
    /// </summary>
    [SerializeField] RectTransform[] _targetRectTransforms = new RectTransform[9];

    Animator _animator;

    /// <summary>
    /// Replaced wholesale by the setters below; assigning an array only stores the reference, so
    /// later changes the caller makes to its array are visible here.
    /// </summary>
    CardNumberData[] _cardNums = new CardNumberData[14];
    CardTextData[] _cardTexts = new CardTextData[14];

    /// <summary>
    /// The step number NextState will accept next. The value 200 marks a step that is still
    /// awaiting a delay, because no case in this class handles 200.
    /// </summary>
    int _nextTutorialState = 0;
    byte _numberOfSoldierBought = 0;
    /// <summary>
    /// Set while the currency popup is on screen so that repeated calls in those three seconds are
    /// dropped rather than queued.
    /// </summary>
    bool _notEnoughCurrencyIsAcrive = false;

    public static TutorialManager instance;

    /// <summary>
    /// Makes step 10 run twice: the first pass shows text 9 and leaves the state at 10, and the
    /// second pass shows text 10 and moves on to 11.
    /// </summary>
    bool _isFirstSoldierMade = false;

    void Awake()
    {
        // Keeps a single instance: a second copy destroys its own GameObject at once and leaves
        // instance pointing at the first.
        if (instance != null)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            instance = this;
        }

        

        // Every step fires the "ShowQuestion" trigger on this animator after changing the text, so
        // the text object must carry an Animator.
        _animator = _toturialText.GetComponent<Animator>();
    }

    void Start()
    {
        // The board and pointer stay hidden until ActiveToturial or SetNextTutorialState starts a
        // step; PointerHand.instance must already be set by the time Start runs.
        _textBoard.gameObject.SetActive(false);
        PointerHand.instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// _cardNums is read only by PlayerForgotToCheckMap, so the text-only setter is enough when
    /// that path is not used.
    /// </summary>
    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        _cardNums = cardNums;
        _cardTexts = cardTexts;
    }

    public void SetCardText(CardTextData[] cardTexts)
    {
        _cardTexts = cardTexts;
    }

    /// <summary>
    /// Resets to 0 before calling NextState(0) so the guard passes whatever step was reached
    /// before, restarting the tutorial from step 0.
    /// </summary>
    public void ActiveToturial()
    {

        Debug.Log("ActiveToturial");

        _nextTutorialState = 0;
        NextState(0);
    }

    /// <summary>
    /// async void: callers do not wait for it. Code before the first await runs at once, so a state
    /// set at the top of a case is seen by the next caller immediately.
    /// </summary>
    public async void NextState(int completedState)
    {
        // Stale or out-of-order completions are ignored; for example, with the state at 5, a late
        // NextState(4) from the Ok button does nothing.
        if (completedState != _nextTutorialState) return;

        
        Debug.Log(" completedState: " + completedState);
        Debug.Log(" _nextTutorialState: " + _nextTutorialState);
        

        // Exceptions are caught here because nothing awaits this method, so a failure would
        // otherwise leave the state unchanged with no way to retry.
        try
        {
            switch (_nextTutorialState)
            {

                #region == 0 start

                case 0:
                    // Start
                    Debug.Log("State");

                    // Step 0 opens the map with CardController disabled and points the hand at
                    // slot 0; step 1 then runs when the map is opened.
                    _nextTutorialState = 1;
                    _mapButton.interactable = true;
                    _mapLock.SetActive(false);
                    CardController.instance.enabled = false;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.BackToDefaultPosition();
                    PointerHand.instance.SetTarget(_targetRectTransforms[0], false);
                    _crossButton.interactable = false;
                    CardManager.instance.MapStatus(true);
                    break;

                case 1:
                    _nextTutorialState = 2;
                    PointerHand.instance.gameObject.SetActive(false);
                    _textBoard.gameObject.SetActive(true);
                    _toturialText.text = _cardTexts[0].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    CardManager.instance.NextCard(true);
                    break;

                case 2:
                    // Set to 200 before the delays and to 3 only after them, so an Ok press during
                    // the blink cannot skip this step.
                    _nextTutorialState = 200;
                    
                    // Hiding the board for 500 ms and showing it again makes the new question
                    // appear as a fresh popup instead of replacing the text in place.
                    await Task.Delay(500);
                    _textBoard.gameObject.SetActive(false);
                    await Task.Delay(500);
                    _textBoard.gameObject.SetActive(true);
                    _toturialText.text = _cardTexts[1].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    _nextTutorialState = 3;
                    break;

                case 3:
                    _nextTutorialState = 200;
                    await Task.Delay(500);
                    _textBoard.gameObject.SetActive(false);
                    await Task.Delay(500);
                    _nextTutorialState = 4;
                    _textBoard.gameObject.SetActive(true);
                    _toturialText.text = _cardTexts[2].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    // The Ok button becomes visible only after the new text is in place.
                    _OkButton.SetActive(true);
                    break;

                case 4:
                    _nextTutorialState = 200;

                    _textBoard.gameObject.SetActive(false);
                    await Task.Delay(500);
                    _nextTutorialState = 5;
                    _textBoard.gameObject.SetActive(true);
                    WarsManager.instance.LookCenter(false);
                    _toturialText.text = _cardTexts[3].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    _OkButton.SetActive(true);
                    break;

                case 5:
                    _nextTutorialState = 200;

                    _toturialText.text = _cardTexts[4].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    // The text appears at once, but the pointer moves to slot 1 only after one
                    // second. Step 6 then waits in StateSelected for that exact map state to be
                    // clicked.
                    _OkButton.SetActive(false);
                    await Task.Delay(1000);
                    _nextTutorialState = 6;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.SetTarget(_targetRectTransforms[1], false);
                    break;

                #endregion

                case 6:
                    _nextTutorialState = 7;
                    // Reached only through StateSelected when slot 1 is clicked; map interaction
                    // is frozen here and unfrozen in step 7.
                    WarsManager.instance.PremissionToSelectLifeTime(false);
                    WorldMap.instance.enabled = false;
                    PointerHand.instance.gameObject.SetActive(false);
                    _toturialText.text = _cardTexts[5].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    break;

                case 7:
                    _nextTutorialState = 8;
                    WorldMap.instance.enabled = true;
                    _tutorialOverlay.SetActive(false);
                    _OkButton.SetActive(true);
                    _toturialText.text = _cardTexts[6].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    break;

                case 8:
                    _nextTutorialState = 9;

                    PointerHand.instance.gameObject.SetActive(false);
                    _toturialText.text = _cardTexts[7].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    break;

                case 9:
                    _nextTutorialState = 10;
                    _toturialText.text = _cardTexts[8].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    break;

                // Step 10 keeps the same number on its first pass, so the next NextState(10) takes
                // the other branch.
                case 10:

                    if (_isFirstSoldierMade)
                    {
                        _nextTutorialState = 11;
                        _toturialText.text = _cardTexts[10].question;
                        UpdateTextBoxSize();
                        _animator.SetTrigger("ShowQuestion");
                    }
                    else
                    {
                        _nextTutorialState = 10;
                        _isFirstSoldierMade = true;
                        _OkButton.SetActive(false);
                        _toturialText.text = _cardTexts[9].question;
                        // The confirm button is unlocked only on the first pass;
                        // SetNextTutorialState also unlocks it for jumps past step 18.
                        _confirmButton.interactable = true;
                        UpdateTextBoxSize();
                        _animator.SetTrigger("ShowQuestion");
                    }

                    break;

                case 11:
                                     
                    _nextTutorialState = 12;
                    _plusButton.interactable = false;
                    _toturialText.text = _cardTexts[11].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    _OkButton.SetActive(true);
                    break;

                case 12:
                    
                    _nextTutorialState = 13;
                    _OkButton.SetActive(false);
                    _toturialText.text = _cardTexts[12].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    // The cross button is enabled only during step 13, and step 13 disables it
                    // again.
                    _crossButton.interactable = true;
                    break;

                case 13:
                    _nextTutorialState = 14;
                    WarsManager.instance.PremissionToSelectLifeTime(true);
                    _crossButton.interactable = false;
                    PointerHand.instance.gameObject.SetActive(true);
                    // Step 14 waits for slot 2 to be selected through StateSelected; a cancel from
                    // steps 15 or 16 comes back to step 13.
                    PointerHand.instance.SetTarget(_targetRectTransforms[2], true);
                    _toturialText.text = _cardTexts[13].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");

                    break;

                case 14:
                    _nextTutorialState = 15;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.SetTarget(_targetRectTransforms[1], true);
                    // The camera centres on the midpoint of the two targets; for example,
                    // positions (0,0,0) and (4,2,0) give (2,1,0).
                    WorldMap.instance.WatchWithoutScale((_targetRectTransforms[1].transform.position + _targetRectTransforms[2].transform.position) / 2, 1.6f);
                    break;

                case 15:                    
                    
                    _nextTutorialState = 16;
                    // Step 16 runs only when DispatchedSoilder reports exactly 3 soldiers while
                    // the state is 16.
                    PointerHand.instance.gameObject.SetActive(false);
                    _toturialText.text = _cardTexts[14].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");                    
                    break;

                // Entered from DispatchedSoilder(3), or again from SelectedStateCanceled at 18 or
                // 19. After two seconds it repeats the select-and-send sequence with slot 3 in
                // place of slot 2, reusing text 13.
                case 16:
                    
                    _nextTutorialState = 200;
                    await Task.Delay(2000);
                    _nextTutorialState = 17;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.SetTarget(_targetRectTransforms[3], true);
                    _toturialText.text = _cardTexts[13].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");

                    break;

                case 17:
                    _nextTutorialState = 18;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.SetTarget(_targetRectTransforms[1], true);
                    // Same midpoint framing as step 14, here between slots 1 and 3.
                    WorldMap.instance.WatchWithoutScale(
                    (_targetRectTransforms[1].transform.position + _targetRectTransforms[3].transform.position) / 2, 1.6f);
                    break;                

                case 18:

                    PointerHand.instance.gameObject.SetActive(false);
                    _nextTutorialState = 19;
                    // Text 14 is reused from step 15; step 19 needs DispatchedSoilder to report
                    // exactly 1 soldier.
                    _toturialText.text = _cardTexts[14].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");                    

                    break;

                case 19:

                    // Two-second pause before text 15, with input blocked by the 200 marker.
                    _nextTutorialState = 200;
                    await Task.Delay(2000);
                    _nextTutorialState = 20;
                    _toturialText.text = _cardTexts[15].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    _OkButton.SetActive(true);
                    break;

                case 20:
                    
                    _nextTutorialState = 21;
                    _OkButton.SetActive(false);
                    _toturialText.text = _cardTexts[16].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    // The card button is unlocked here, and the pointer at slot 4 shows which
                    // button to press.
                    _cardButton.interactable = true;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.SetTarget(_targetRectTransforms[4], false);
                    break;

                case 21:
                    
                    _nextTutorialState = 22;
                    
                    _mapButton.interactable = false;
                    // Step 21 hides the tutorial UI and changes the music. Step 22 runs only when
                    // DispatchedSoilder reports more than 2 soldiers at state 22.
                    _textBoard.gameObject.SetActive(false);
                    PointerHand.instance.gameObject.SetActive(false);

                    AudioManager.instance.PlayMusic(2);

                    break;

                case 22:
                    _nextTutorialState = 23;
                    PointerHand.instance.gameObject.SetActive(true);

                    // Repeats the map unlock from step 0 for a second round of cards.
                    PointerHand.instance.BackToDefaultPosition();
                    PointerHand.instance.SetTarget(_targetRectTransforms[0], false);
                    _mapButton.interactable = true;
                    CardManager.instance.MapStatus(true);
                    _mapLock.SetActive(false);
                    CardController.instance.enabled = false;
                    break;

                case 23:
                    _nextTutorialState = 200;
                    _textBoard.gameObject.SetActive(true);
                    _toturialText.text = _cardTexts[17].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    PointerHand.instance.gameObject.SetActive(false);
                    // The pointer stays hidden for two seconds while text 17 is shown, then moves
                    // to slot 1 for step 24.
                    await Task.Delay(2000);
                    _nextTutorialState = 24;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.SetTarget(_targetRectTransforms[1], true);
                    break;

                case 24:
                    _nextTutorialState = 25;
                    PointerHand.instance.gameObject.SetActive(true);
                    PointerHand.instance.SetTarget(_targetRectTransforms[5], true);
                    _toturialText.text = _cardTexts[18].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    break;

                case 25:
                    _nextTutorialState = 26;
                    PointerHand.instance.gameObject.SetActive(false);
                    _toturialText.text = _cardTexts[19].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");

                    break;

                case 26:
                    _nextTutorialState = 200;
                    // Step 26 is entered only when DispatchedSoilder reports more than 7 soldiers.
                    // It draws the next card and waits four seconds before text 20.
                    CardManager.instance.NextCard(true);
                    await Task.Delay(4000);
                    _nextTutorialState = 27;
                    _toturialText.text = _cardTexts[20].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    _OkButton.SetActive(true);
                    break;


                case 27:
                    _nextTutorialState = 28;
                    _toturialText.text = _cardTexts[21].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    _OkButton.SetActive(true);
                    _plusButton.interactable = true;
                    _crossButton.interactable = true;
                    break;

                case 28:
                    _nextTutorialState = 29;
                    _OkButton.SetActive(false);
                    _textBoard.gameObject.SetActive(false);
                    _cardButton.interactable = true;
                    // Cards are handed back to CardManager here, and step 31 calls TutorialEnds
                    // again.
                    CardManager.instance.TutorialEnds();
                    break;

                // Step 29 only moves the number on; it exists so that DispatchedSoilder and
                // StateSelected keep accepting input between 28 and 31.
                case 29:
                    _nextTutorialState = 30;

                    break;

                case 30:
                    _nextTutorialState = 31;
                    _OkButton.SetActive(true);
                    _textBoard.gameObject.SetActive(true);
                    _toturialText.text = _cardTexts[22].question;
                    UpdateTextBoxSize();
                    _animator.SetTrigger("ShowQuestion");
                    Vector3 targetPoint = (_targetRectTransforms[1].transform.position + _targetRectTransforms[6].transform.position) / 2;
                    WorldMap.instance.WatchPosition(targetPoint, 1.6f);
                    break;


                case 31:
                    _nextTutorialState = 32;
                    _OkButton.SetActive(false);
                    _textBoard.gameObject.SetActive(false);
                    // Final step: the tutorial flags of the other systems are cleared and every
                    // locked button is re-enabled. The state becomes 32, which NextState has no
                    // case for, so later calls do nothing.
                    WarsManager.instance.TutorialStatus(false);
                    WarsManager.instance.ActiveCommanders();
                    CloudSpawner.instance.TutorialEnds();
                    Jousting.instance.ActiveJoustingButton();
                    BlackjackManager.instance.ActiveBlackjackButton();
                    CardManager.instance.TutorialEnds();
                    _cardButton.interactable = true;
                    _mapButton.interactable = true;
                    _mapLock.SetActive(false);
                    _plusButton.interactable = true;
                    _confirmButton.interactable = true;
                    _crossButton.interactable = true;
                    break;

                default:
                    break;


            }
        }
        catch (System.Exception ex)
        {
            // The interpolated state may already hold the new step number or 200, depending on
            // where the exception happened.
            Debug.LogError($"TutorialManager.NextState threw while handling state {_nextTutorialState}: {ex}");
            // Recover by restoring the state so the user isn't stuck on a
            // tutorial panel that never advances.
            _nextTutorialState = completedState;
        }
    }

    /// <summary>
    /// Forwards a map click to WarsManager only when the current step expects that exact target; at
    /// steps 28 to 32 any click is forwarded. In all other steps, including 16, 26 and 27, the
    /// click is dropped.
    /// </summary>
    public void StateSelected(StateButton sb)
    {
        if (WarsManager.instance.PermissionToSelectOneTime)
        {
            switch (_nextTutorialState)
            {
                case 6:
                    // Matching is by transform identity; for example, at step 6 a click on slot 2
                    // is dropped and the state stays at 6.
                    if (sb.transform == _targetRectTransforms[1].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(6);
                    }
                    break;

                case 8:
                    if (sb.transform == _targetRectTransforms[2].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(8);
                    }
                    break;

                case 14:
                    if(sb.transform == _targetRectTransforms[2].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(14);
                    }
                    break;

                case 15:
                    if (sb.transform == _targetRectTransforms[1].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(15);
                    }
                    break;

                case 16:

                    break;

                case 17:
                    if (sb.transform == _targetRectTransforms[3].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(17);
                    }
                    break;

                case 18:
                    if (sb.transform == _targetRectTransforms[1].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(18);
                    }
                    break;

                case 24:
                    if (sb.transform == _targetRectTransforms[1].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(24);
                    }
                    break;

                case 25:
                    if (sb.transform == _targetRectTransforms[5].transform)
                    {
                        WarsManager.instance.StateSelected(sb);
                        NextState(25);
                    }
                    break;

                case 26:

                    break;

                case 27:

                    break;

                case 28:
                    WarsManager.instance.StateSelected(sb);
                    break;

                case 29:
                    WarsManager.instance.StateSelected(sb);
                    break;

                case 30:
                    WarsManager.instance.StateSelected(sb);
                    break;

                case 31:
                    WarsManager.instance.StateSelected(sb);
                    break;

                case 32:
                    WarsManager.instance.StateSelected(sb);
                    break;

                default:
                    break;
            }
        }
        else
        {            
            // While the one-time permission flag is off, the click is not forwarded and
            // WarsManager.PremissinTrue is called instead.
            WarsManager.instance.PremissinTrue();
        }     
    }

    /// <summary>
    /// Rewinds to the step that starts the current select-and-send sequence. The state is set
    /// before the call so NextState's guard passes; for example, a cancel at 15 runs step 13 again,
    /// moving the pointer back to slot 2 and disabling the cross button.
    /// </summary>
    public void SelectedStateCanceled()
    {
        Debug.Log("SelectedStateCanceled");

        switch (_nextTutorialState)
        {
            case 15:
                _nextTutorialState = 13;
                NextState(_nextTutorialState);
                break;

            case 16:
                _nextTutorialState = 13;
                NextState(_nextTutorialState);
                break;

            case 18:
                // From 18 and 19 the cancel goes back to 16 and not to 13, so only the second move
                // is redone. Because _nextTutorialState is set before the call, NextState(16) passes
                // its guard and runs case 16 again.
                _nextTutorialState = 16;
                NextState(_nextTutorialState);
                break;

            case 19:
                _nextTutorialState = 16;
                NextState(_nextTutorialState);
                break;

            // The third sequence rewinds to step 23, which shows text 17 again and moves the
            // pointer back to slot 1 after its delay.
            case 25:
                _nextTutorialState = 23;
                NextState(_nextTutorialState);
                break;

            case 26:
                _nextTutorialState = 23;
                NextState(_nextTutorialState);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Returns true when the current step accepts this dispatch size, and advances the tutorial
    /// when that step was waiting for it. For example, at 16, n = 3 gives true and runs step 16,
    /// while n = 2 gives false. Steps 22 and 26 require more than 2 and more than 7. Steps 28 to 31
    /// accept any size without advancing, and every other state returns false.
    /// </summary>
    public bool DispatchedSoilder(int n)
    {
        Debug.Log("DispatchedSoilder: " + n);
        Debug.Log("_nextTutorialState: " + _nextTutorialState);
        switch (_nextTutorialState)
        {
            case 16:
                if(n == 3)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                break;

            case 19:
                if(n == 1)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                break;

            case 22:
                if(n > 2)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                break;

            case 26:
                if(n > 7)
                {
                    NextState(_nextTutorialState);
                    return true;
                }
                break;

            case 28:
                return true;

            case 29:
                return true;

            case 30:
                return true;

            case 31:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Jumps into the middle of the tutorial. It stores nTS, applies the unlocks that earlier steps
    /// would have made, then runs step nTS - 1, which itself sets the state to nTS. For example,
    /// with nTS = 20, step 19 runs, waits two seconds and leaves the state at 20.
    /// </summary>
    public void SetNextTutorialState(int nTS)
    {
        Debug.Log("SetNextTutorialState: " + nTS);

        _nextTutorialState = nTS;

        // Step 0 has already unlocked the map, and past state 18 the confirm button has been
        // unlocked by earlier steps, so jumping straight in must unlock them here as well.
        _mapButton.interactable = true;
        _mapLock.SetActive(false);
        if (nTS > 18)
        {
            _confirmButton.interactable = true;
        }

        // The decrement is needed because NextState runs the case for the step just completed, not
        // the one that comes next.
        _nextTutorialState--;
        NextState(_nextTutorialState);        
    }

    void ChangeBoardPostion()
    {
    }

    /// <summary>
    /// Read-only view of the step that NextState will accept next; it may read 200 while a step is
    /// awaiting a delay.
    /// </summary>
    public int NextTutorialState
    {
        get { return _nextTutorialState; }
    }

    /// <summary>
    /// Moves the circular hole of the overlay material onto a UI element. Example: a 200x100 rect
    /// at scale 1, multiplier 0.5 and Screen.height 1000 gives a radius of 200 * 0.5 + 10 = 110 and
    /// an edge softness of 20, with both padding and softness scaled to screen height.
    /// </summary>
    public void FocusOn(RectTransform target, float radiusMultiplier = 0.5f)
    {
        float sizingFactor = 0.02f;
        float hardnessFactor = 0.01f;

        // Convert the rect's local center to a world position
        Vector3 worldCenter = target.TransformPoint(target.rect.center);

        // Convert world center to screen point
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, worldCenter);

        // The longer scaled side is used, so with the default multiplier the circle's diameter
        // equals that side plus padding.
        float uiSize = Mathf.Max(target.rect.width * target.lossyScale.x, target.rect.height * target.lossyScale.y);

        float extraPadding = Screen.height * hardnessFactor;

        float scaledRadius = uiSize * radiusMultiplier + extraPadding;
        float edgeSoftness = Screen.height * sizingFactor;

        _material.SetVector("_HoleCenter", screenPos);
        _material.SetFloat("_Radius", scaledRadius);
        _material.SetFloat("_EdgeSoftness", edgeSoftness);
    }

    void UpdateTextBoxSize()
    {
    }
    
    /// <summary>
    /// Shows a warning text for three seconds, then hides the board. The flag makes overlapping
    /// calls do nothing until the board is hidden again.
    /// </summary>
    public async void NotEnoughCurrenciesToTrainSoldier(int whichCurrency)
    {
        if (_notEnoughCurrencyIsAcrive) return;

        _notEnoughCurrencyIsAcrive = true;
        _textBoard.gameObject.SetActive(true);
        // The text is counted back from the end of _cardTexts; whichCurrency 1 picks the last
        // entry and 2 the one before it. A value of 0 or one larger than the length falls outside
        // the array.
        _toturialText.text = _cardTexts[_cardTexts.Length - whichCurrency].question;
        UpdateTextBoxSize();
        _animator.SetTrigger("ShowQuestion");
        _OkButton.SetActive(false);
        await Task.Delay(3000);
        _textBoard.gameObject.SetActive(false);       
        _notEnoughCurrencyIsAcrive = false;   

    }

    public void PlayerForgotToCheckMap()
    {
        // Passes the text and number pair third from the end of each array; for example, with 25
        // entries in each, index 22 of both is used. The two arrays must be at least three entries
        // long.
        AssetBundleManager.instance.InsertToCardsList(_cardTexts[_cardTexts.Length - 3], _cardNums[_cardNums.Length - 3]);
    }

    

    
}
