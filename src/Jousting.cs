/*
 * Runs a three-pass jousting mini-game on UI RectTransforms and hands the result to the card
 * system. StartTheGame, sometimes preceded by TutorialTappingCheck, enables touch input and starts
 * the coroutines: two endless lance-lowering loops; RUN, which moves the riders, scores hits and
 * counts passes in _round; and EnemyBot, which polls _round to pace its taps. Each tap raises a
 * lance by _roundIncreasing, which RUN lowers after every pass. When _round reaches 3, RUN calls
 * CloseTheGame, which stops the listed coroutines, restores poses, compares the totals and shows a
 * win, draw or loss card taken by fixed index from _cardTexts and _cardNums.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Jousting : MonoBehaviour
{
    /// <summary>
    /// Score pips are indexed as who + round*3 + hit. Indices 0–8 are ours for rounds 0–2 and 9–17
    /// are the enemy's, with up to three lit per pass.
    /// </summary>
    [SerializeField] Toggle[] _scoresToggle = new Toggle[18];
    [SerializeField] RectTransform _parentRectTransform;
    [SerializeField] RectTransform _us;
    [SerializeField] RectTransform _enemy;
    [SerializeField] RectTransform _ourLance;
    [SerializeField] RectTransform _enemyLance;
    [SerializeField] RectTransform _ourShield;
    [SerializeField] RectTransform _enemyShield;
    [SerializeField] RectTransform _ourLancePoint;
    [SerializeField] RectTransform _enemyLancePoint;
    /// <summary>
    /// The two ends of the track. RUN rides to index 1 first and alternates between 0 and 1 after
    /// each pass.
    /// </summary>
    [SerializeField] RectTransform[] _turnPoints = new RectTransform[2];

    [SerializeField] Button _joustingButton;

    [SerializeField] GameObject _partiesGameObject;

    /// <summary>
    /// Degrees added per 0.15 s while a lance droops continuously. The default of -2 gives about
    /// -13.3 degrees per second.
    /// </summary>
    [SerializeField] float _decreasingValue = -2;
    /// <summary>
    /// Degrees one tap lifts a lance in the first pass. RUN takes 0.5 off after each pass, so 5
    /// becomes 4.5 and then 4.
    /// </summary>
    [SerializeField] float _increasingValue = 5;

    [Header("Sound")]
    [SerializeField] AudioClip[] _horseGalloping = new AudioClip[2];
    [SerializeField] AudioClip[] _swordHitting = new AudioClip[2];

    [SerializeField] GameObject _joustingLock;

    /// <summary>
    /// True between TutorialTappingCheck and StartTheGame. It tells StartTheGame that input and our
    /// lance loop are already running.
    /// </summary>
    bool _warTutorialTappingCheck = false;

    /// <summary>
    /// The coroutines CloseTheGame stops. Tap lifts and sound delays are not added to this list.
    /// </summary>
    List<Coroutine> _coroutines = new List<Coroutine>();

    PlayerInputActions _playerInputActions;
    InputAction _fingerMovement;
    InputAction _fingerPressed;

    int _ourScore;
    int _enemyScore;

    /// <summary>
    /// Completed passes. RUN writes it and EnemyBot polls it to detect a new pass.
    /// </summary>
    byte _round;
    /// <summary>
    /// One scoring band on our shield, a fifth of its height. It is set in StartTheGame and read by
    /// RUN and EnemyBot.
    /// </summary>
    float _ourShieldEachColorSize;

    Vector2 _ourDefaultPosition;
    Vector2 _enemyDefaultPosition;

    float _roundDecreasing;
    /// <summary>
    /// Current per-tap lift in degrees, shared by player taps and bot taps.
    /// </summary>
    float _roundIncreasing;

    /// <summary>
    /// Next tutorial card index. PreGame sets it to 1 and CloseTheGame sets it to 9.
    /// </summary>
    int _toturialIndex;

    /// <summary>
    /// Card slots used by index: 0 entry, 1 upward tutorial, 5 in-game, 6 win, 7 draw, 8 loss, and
    /// 10 shown instead of the match when party slot 2 is low.
    /// </summary>
    CardNumberData[]  _cardNums = new CardNumberData[11];
    CardTextData[] _cardTexts = new CardTextData[11];

    Animator _usAnimator;
    Animator _soldierAnimator;

    public static Jousting instance;
    /// <summary>
    /// Keeps the first instance as the singleton. It also builds the input actions, which stay
    /// disabled until a game starts, and records the riders' start positions and animators.
    /// </summary>
    private void Awake()
    {
        if (Jousting.instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            Jousting.instance = this;
        }
        _playerInputActions = new PlayerInputActions();

        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;

        _ourDefaultPosition = _us.transform.position;
        _enemyDefaultPosition = _enemy.transform.position;

        _usAnimator = _us.GetComponent<Animator>();
        _soldierAnimator = _enemy.GetComponent<Animator>();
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

    public void GetReadyJousting()
    {
        // Card 0 is only nudged when it is already queued or showing, so it is never inserted
        // twice.
        if (AssetBundleManager.instance.IsCardWaitingInDeck(_cardNums[0]) ||
            CardManager.instance.CurrentCardNumbers == _cardNums[0])
            CardManager.instance.NudgeNewCard(0);
        else
            AssetBundleManager.instance.InsertToCardsList(_cardTexts[0], _cardNums[0]);
    }

    public RectTransform GetJoustingButtonRectTransform()
    {
        return _joustingButton.GetComponent<RectTransform>();
    }

    void Update()
    {

    }

    private void OnEnable()
    {
        
    }

    public void StartTheGame()
    {
        CardManager.instance.SetBlackJackOrTutorialStatus(true);
        UIManager.instance.ShowMinigamesButton(false);
        // Below 0.05 in party slot 2 the match does not start. Card 10 is shown instead, and the
        // blackjack/tutorial flag set above is cleared again after 0.5 s.
        if (CardManager.instance.GetPartysValue()[2] < 0.05f)
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[10], _cardNums[10]);
            StartCoroutine(ActiveCardControllerWithDelay());
            StartCoroutine(SetBlackJackOrTutorialStatusWithDelay(false));
        }

        else
        {

            MenuManager.instance.JoustingStarted(1);
            // Coming from the tutorial, input and our lance loop are already running, so only that
            // old loop is dropped and the score panel is shown again. Subscribing TouchPressed a
            // second time would make each tap fire twice.
            if (_warTutorialTappingCheck)
            {
                // The tutorial drop is _coroutines[0]: CloseTheGame empties the list.
                StopCoroutine(_coroutines[0]);
                _coroutines.RemoveAt(0);

                _warTutorialTappingCheck = false;
                _scoresToggle[0].transform.parent.parent.gameObject.SetActive(true);
            }
            else
            {
                _parentRectTransform.gameObject.SetActive(true);

                _playerInputActions.Enable();
                _fingerPressed.started += TouchPressed;
                _partiesGameObject.SetActive(false);
            }

            // Five bands fit in the shield height, so a shield 100 high has bands of 20.
            _ourShieldEachColorSize = _ourShield.rect.height / 5;

            _ourDefaultPosition = _us.transform.position;
            _us.transform.position = _ourDefaultPosition;
            _enemyDefaultPosition = _enemy.transform.position;

            // Both lances start drooping at once, and player taps and bot taps work against this
            // drift.
            _coroutines.Add(StartCoroutine(LancerChangingAngleAnimation(_ourLance, true, _decreasingValue)));
            _coroutines.Add(StartCoroutine(LancerChangingAngleAnimation(_enemyLance, true, _decreasingValue)));

            _coroutines.Add(StartCoroutine(RUN()));
            _coroutines.Add(StartCoroutine(EnemyBot()));


            CardManager.instance.SetupForBlackjack(_cardTexts[5].question, _cardTexts[5].rightAnswer, _cardTexts[5].leftAnswer,
                _cardNums[5]);

            Debug.Log("The Startttttt");
            // The totals are reset here and filled in by RUN at the end of each pass.
            _ourScore = 0;
            _enemyScore = 0;
        }

    }

    private void OnDisable()
    {
        
    }

    void TouchPressed(InputAction.CallbackContext context)
    {
        Debug.Log("TouchPressed: " + _roundIncreasing);
        // A new tap cancels whatever steps of the previous lift remain, then starts a fresh lift
        // of _roundIncreasing, so lifts never run in parallel.
        if (_ourLanceTapCoroutine != null) StopCoroutine(_ourLanceTapCoroutine);
        _ourLanceTapCoroutine = StartCoroutine(LancerChangingAngleAnimation(_ourLance, false, _roundIncreasing));
    }

    public void PreGame()
    {
        // The tutorial starts at card 1, and each NextTutorial call shows the following index.
        _toturialIndex = 1;
        Debug.Log("PreGame");
        CardManager.instance.SetBlackJackOrTutorialStatus(true);
        StartCoroutine(NextTutorialWithTimer());
    }

    IEnumerator RUN()
    {
        byte ourThisRunScore = 0;
        byte enemyThisRunScore = 0;
        int nextTurnPoint = 1;

        AudioManager.instance.LoopSFX(_horseGalloping[0]);
        _roundIncreasing = _increasingValue;
        // 220 reference pixels per second, multiplied by the canvas scale factor because the
        // riders are moved in world position.
        Vector3 moveSpeed = new Vector3(220 * UIManager.instance.GetCanvas().scaleFactor, 0, 0);
        // Band size for the enemy shield, the counterpart of _ourShieldEachColorSize for ours.
        float shieldEachColorSize = _enemyShield.rect.height / 5;
        int direction = 1;
        bool weHit = false;
        bool enemyHit = false;

        _round = 0;
        // A 3 s lead-in before the riders move. The lances are already drooping during it.
        yield return new WaitForSeconds(3f);
        Debug.Log("Entering the while");
        _usAnimator.SetBool("isRunning", true);
        _soldierAnimator.SetBool("isRunning", true);

        while (_round < 3)
        {
            //Check Ours In Soldier
            if (-_enemyShield.rect.width / 2 < _ourLancePoint.position.x - _enemyShield.position.x &&
                _enemyShield.rect.width / 2 > _ourLancePoint.position.x - _enemyShield.position.x)
            {
                Debug.Log("In US");

                // Bands are measured from the shield centre. With a band of 20, |dy| < 10 scores
                // 3, < 30 scores 2 and < 50 scores 1. The "< n" checks only let the score rise, so
                // the best contact of the pass is kept.
                if (Mathf.Abs(_ourLancePoint.position.y - _enemyShield.position.y) < shieldEachColorSize / 2 && ourThisRunScore < 3)
                {
                    ourThisRunScore = 3;
                    Debug.Log("We Score " + ourThisRunScore);
                    StartCoroutine(PlaySwordSFX(0, 0));
                }
                else if (Mathf.Abs(_ourLancePoint.position.y - _enemyShield.position.y) < shieldEachColorSize * 1.5f && ourThisRunScore < 2)
                {
                    ourThisRunScore = 2;
                    Debug.Log("We Score " + ourThisRunScore);
                    StartCoroutine(PlaySwordSFX(0, 0));
                }
                else if (Mathf.Abs(_ourLancePoint.position.y - _enemyShield.position.y) < shieldEachColorSize * 2.5f && ourThisRunScore < 1)
                {
                    ourThisRunScore = 1;
                    Debug.Log("We Score " + ourThisRunScore);
                    StartCoroutine(PlaySwordSFX(0, 0));
                }
            }

            // The same test the other way round, for the enemy lance point against our shield.
            if (-_ourShield.rect.width / 2 < _enemyLancePoint.position.x - _ourShield.position.x &&
                _ourShield.rect.width / 2 > _enemyLancePoint.position.x - _ourShield.position.x)
            {
                Debug.Log("In Enemy");
                if (Mathf.Abs(_enemyLancePoint.position.y - _ourShield.position.y) < _ourShieldEachColorSize/2 && enemyThisRunScore < 3)
                {
                    enemyThisRunScore = 3;
                    Debug.Log("Enemy Score " + enemyThisRunScore);
                    // The enemy's clash uses the second clip, delayed by 0.05 s.
                    StartCoroutine(PlaySwordSFX(1, 0.05f));
                }
                else if (Mathf.Abs(_enemyLancePoint.position.y - _ourShield.position.y) < _ourShieldEachColorSize * 1.5f && enemyThisRunScore < 2)
                {
                    enemyThisRunScore = 2;
                    Debug.Log("Enemy Score " + enemyThisRunScore);
                    StartCoroutine(PlaySwordSFX(1, 0.05f));
                }
                else if (Mathf.Abs(_enemyLancePoint.position.y - _ourShield.position.y) < _ourShieldEachColorSize * 2.5f && enemyThisRunScore < 1)
                {
                    enemyThisRunScore = 1;
                    Debug.Log("Enemy Score " + enemyThisRunScore);
                    StartCoroutine(PlaySwordSFX(1, 0.05f));
                }
            }

            //Move The Game
            Vector3 thisFrameMovement = moveSpeed * Time.deltaTime;
            // Riders and lances move opposite ways by the same amount, so each lance stays with
            // its rider.
            _us.position += thisFrameMovement;
            _enemy.position -= thisFrameMovement;
            _ourLance.position += thisFrameMovement;
            _enemyLance.position -= thisFrameMovement;

            //Wait For Frame
            yield return null;

            // The riders have crossed once our x passes the enemy's along the current direction.
            // With direction -1, ours at 300 and the enemy at 320 gives -300 > -320.
            if (direction * _us.position.x > direction * _enemy.position.x )
            {
                Debug.Log("Round Finish");
                // Pips are drawn before _round is incremented, so they land in this pass's slots.
                GiveTheirScrore(ourThisRunScore, _round, 0);
                GiveTheirScrore(enemyThisRunScore, _round, 9);
                _round++;
                // Keeps riding past each other until our rider reaches the turn point ahead in the
                // current direction.
                while (_turnPoints[nextTurnPoint].position.x * direction > _us.position.x * direction)
                {
                    thisFrameMovement = moveSpeed * Time.deltaTime;
                    _us.position += thisFrameMovement;
                    _enemy.position -= thisFrameMovement;
                    _ourLance.position += thisFrameMovement;
                    _enemyLance.position -= thisFrameMovement;
                    yield return null;
                }

                // Snaps exactly onto the turn point so each pass starts from the same x.
                thisFrameMovement = (_turnPoints[nextTurnPoint].position.x - _us.position.x) * Vector3.right;
                _us.position += thisFrameMovement;
                _enemy.position -= thisFrameMovement;
                _ourLance.position += thisFrameMovement;
                _enemyLance.position -= thisFrameMovement;

                // Reverses the travel direction and turns riders and lances 180 degrees about y so
                // they face back.
                direction *= -1;
                Debug.Log("Changing Direction");
                _us.eulerAngles = new Vector3(0, _us.eulerAngles.y + 180, _us.eulerAngles.z);
                _enemy.eulerAngles = new Vector3(0, _enemy.eulerAngles.y + 180, _enemy.eulerAngles.z);
                _ourLance.eulerAngles = new Vector3(0, _ourLance.eulerAngles.y + 180, _ourLance.eulerAngles.z);
                _enemyLance.eulerAngles = new Vector3(0, _enemyLance.eulerAngles.y + 180, _enemyLance.eulerAngles.z);

                // Each pass, a tap lifts the lance 0.5 degrees less.
                _roundIncreasing -= 0.5f;

                _ourScore += ourThisRunScore;
                _enemyScore += enemyThisRunScore;
                ourThisRunScore = 0;
                enemyThisRunScore = 0;
                moveSpeed *= -1;

                nextTurnPoint = 1 - nextTurnPoint;
            }
        }
        Debug.Log("The End");
        // Reached only after three passes.
        CloseTheGame();
    }

    IEnumerator PlaySwordSFX(int index, float time)
    {
        yield return new WaitForSeconds(time);
        AudioManager.instance.PlaySFX(_swordHitting[index]);
    }

    Coroutine _enemyLanceTapCoroutine;
    /// <summary>
    /// The bot's counterpart of TouchPressed. It cancels any unfinished enemy lift and starts a new
    /// one.
    /// </summary>
    void RestartEnemyLanceTap()
    {
        if (_enemyLanceTapCoroutine != null) StopCoroutine(_enemyLanceTapCoroutine);
        _enemyLanceTapCoroutine = StartCoroutine(LancerChangingAngleAnimation(_enemyLance, false, _roundIncreasing));
    }

    /// <summary>
    /// Adds v to the lance's z angle in six steps 0.025 s apart, clamped to 2–62 degrees. With b
    /// false this is a single lift of v over 0.15 s. With b true it repeats until stopped; for
    /// example, v = -2 lowers the lance about 13.3 degrees per second.
    /// </summary>
    IEnumerator LancerChangingAngleAnimation(RectTransform lance, bool b, float v)
    {
        v /= 6;
        do
        {
            for (int i = 0; i < 6; i++)
            {
                var currentAngle = lance.eulerAngles.z;
                currentAngle = Mathf.Clamp(currentAngle + v, 2, 62);
                lance.eulerAngles = new Vector3(0, lance.eulerAngles.y, currentAngle);
                yield return new WaitForSeconds(0.025f);
            }
        } while (b);
    }

    void GiveTheirScrore(byte score, byte round, byte who)
    {
        Debug.Log("Score: " + score + "Round: " + round + "Who: " + who);
        if (score == 0)
        {
            
        }
        else
        {
            // Lights one pip per point: who 9, round 1 and score 2 light indices 12 and 13.
            for (byte i = 0; i < score; i++)
            {
                _scoresToggle[who + (round * 3) + i].isOn = true;
            }
        }
            
    }

    /// <summary>
    /// Our running tap lift, kept so that TouchPressed can cancel it.
    /// </summary>
    Coroutine _ourLanceTapCoroutine;
    /// <summary>
    /// Steers the enemy lance, paced by _round. Each pass it first taps every 0.2 s until the lance
    /// point is at or above our shield centre. After that, every 0.2 s it skips a tap when more
    /// than three bands above, taps when more than three bands below, and otherwise taps with a 1
    /// in 2 chance.
    /// </summary>
    IEnumerator EnemyBot()
    {
        float totalTime = 0;
        float deltaTime = Time.deltaTime;

        bool premissionToAct = false;
        byte currentRound = 0;
        float deltaToTargetAngle = Mathf.Acos((_ourShield.position.y - _enemyLancePoint.position.y) / Vector2.Distance(_enemyLance.position, _enemyLancePoint.position)) *57.29578f;
        Debug.Log("deltaToTargetAngle: " + deltaToTargetAngle);
        for (int j = 0; j < 3; j++)
        {
            while (_enemyLancePoint.position.y < _ourShield.position.y)
            {
                RestartEnemyLanceTap();
                yield return new WaitForSeconds(0.2f);
            }

            Debug.Log("Entering Next While");
            while (currentRound == _round)
            {

                if (_enemyLancePoint.position.y > _ourShield.position.y + _ourShieldEachColorSize * 3)
                {

                }
                else if (_enemyLancePoint.position.y < _ourShield.position.y - _ourShieldEachColorSize * 3)
                {
                    RestartEnemyLanceTap();
                }
                else
                {
                    // With ints, Random.Range excludes the upper bound, so randNum is 0 or 1.
                    var randNum = Random.Range(0, 2);
                    if (randNum > 0)
                        RestartEnemyLanceTap();
                }
                yield return new WaitForSeconds(0.2f);
            }
            
            Debug.Log("End Round");
            // RUN has advanced _round. The bot waits 2 s before steering the next pass.
            currentRound++;

            yield return new WaitForSeconds(2);
        }
    }

    public void NextTutorial()
    {
        Debug.Log("NextTutorial");
        StartCoroutine(NextTutorialWithTimer());
    }

    /// <summary>
    /// Shows the card at _toturialIndex, advances the index, and re-enables CardController after
    /// 0.5 s.
    /// </summary>
    IEnumerator NextTutorialWithTimer()
    {
        Debug.Log("_toturialIndex: " + _toturialIndex);
        CardManager.instance.SetupForBlackjack(_cardTexts[_toturialIndex].question, _cardTexts[_toturialIndex].rightAnswer, _cardTexts[_toturialIndex].leftAnswer,
            _cardNums[_toturialIndex]);
        _toturialIndex++;
        yield return new WaitForSeconds(0.5f);
        Debug.Log($"[ASSIST-DEBUG] Jousting.NextTutorialWithTimer: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }

    public void CloseTheGame()
    {
        // A later NextTutorial call will show card 9.
        _toturialIndex = 9;
        // Unsubscribing here lets the next StartTheGame or TutorialTappingCheck subscribe exactly
        // once.
        _fingerPressed.started -= TouchPressed;
        _playerInputActions.Disable();


        // Each lance is shifted back by its rider's offset from the default position, so it
        // returns together with the rider.
        _ourLance.position -= _us.transform.position - (Vector3)_ourDefaultPosition;
        _enemyLance.position -= _enemy.transform.position - (Vector3)_enemyDefaultPosition;
        _us.position = _ourDefaultPosition;
        _enemy.position = _enemyDefaultPosition;

        // RUN turned everything 180 degrees three times, and one more turn makes 720 in total, so
        // the pieces face as they did at the start. The z angle is reset to 0 for riders and 10
        // for lances.
        _us.eulerAngles = new Vector3(0, _us.eulerAngles.y + 180, 0);
        _enemy.eulerAngles = new Vector3(0, _enemy.eulerAngles.y + 180, 0);
        _ourLance.eulerAngles = new Vector3(0, _ourLance.eulerAngles.y + 180, 10);
        _enemyLance.eulerAngles = new Vector3(0, _enemyLance.eulerAngles.y + 180, 10);
        // Clears all 18 pips for the next match.
        foreach (var t in _scoresToggle)
        {
            t.isOn = false;
        }
        
        foreach (var t in _coroutines)
        {
            StopCoroutine(t);
        }
        _coroutines.Clear();
        _joustingButton.interactable = true;

        _parentRectTransform.gameObject.SetActive(false);
        _partiesGameObject.SetActive(true);
        

        Debug.Log("_ourScore: " +  _ourScore);
        Debug.Log("_enemyScore: " + _enemyScore);
        // Result cards replace "+" with our total and "#" with the enemy's, so totals 5 and 3 turn
        // "+ : #" into "5 : 3". A win adds 0.1 to party slot 2, a loss takes 0.1 away, and a draw
        // leaves it unchanged.
        if (_ourScore > _enemyScore)
        {
            MenuManager.instance.JoustingWin(1);
            CardManager.instance.SetupForBlackjack(_cardTexts[6].question.Replace("+", _ourScore.ToString()).Replace("#", _enemyScore.ToString()),
                _cardTexts[6].rightAnswer, _cardTexts[6].leftAnswer, _cardNums[6]);
            CardManager.instance.AddToParty(2, 0.1f);
        }
        else if (_enemyScore > _ourScore)
        {
            MenuManager.instance.JoustingLost(1);
            CardManager.instance.SetupForBlackjack(_cardTexts[8].question.Replace("+", _ourScore.ToString()).Replace("#", _enemyScore.ToString()),
                _cardTexts[8].rightAnswer, _cardTexts[8].leftAnswer, _cardNums[8]);
            CardManager.instance.AddToParty(2, -0.1f);
        }
        else
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[7].question.Replace("+", _ourScore.ToString()).Replace("#", _enemyScore.ToString()),
                _cardTexts[7].rightAnswer, _cardTexts[7].leftAnswer, _cardNums[7]);
        }

        CardManager.instance.CallSetupCardAndRevealAnimation();
        StartCoroutine(ActiveCardControllerWithDelay());
        UIManager.instance.ShowMinigamesButton(true);
    }


    /// <summary>
    /// Re-enables CardController 0.5 s after a result or low-party card is set up.
    /// </summary>
    IEnumerator ActiveCardControllerWithDelay()
    {
        yield return new WaitForSeconds(0.5f);
        Debug.Log($"[ASSIST-DEBUG] Jousting.ActiveCardControllerWithDelay: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }

    /// <summary>
    /// Used after the low-party card to clear the flag that StartTheGame set.
    /// </summary>
    IEnumerator SetBlackJackOrTutorialStatusWithDelay(bool status)
    {
        yield return new WaitForSeconds(0.5f);
        CardManager.instance.SetBlackJackOrTutorialStatus(status);
    }
    
    /// <summary>
    /// Unlocks the jousting button and clears the blackjack/tutorial flag.
    /// </summary>
    public void ActiveJoustingButton()
    {
        _joustingButton.interactable = true;
        _joustingLock.SetActive(false);
        CardManager.instance.SetBlackJackOrTutorialStatus(false);
    }

    /// <summary>
    /// Tap practice for the tutorial. It enables taps and the drooping of our lance only, with the
    /// score panel hidden and no riding, and StartTheGame later reuses this input setup.
    /// </summary>
    public void TutorialTappingCheck()
    {
        _warTutorialTappingCheck = true;

        StartCoroutine(NextTutorialWithTimer());

        _parentRectTransform.gameObject.SetActive(true);

        _playerInputActions.Enable();
        _fingerPressed.started += TouchPressed;

        _coroutines.Add(StartCoroutine(LancerChangingAngleAnimation(_ourLance, true, _decreasingValue)));

        _partiesGameObject.SetActive(false);
        _scoresToggle[0].transform.parent.parent.gameObject.SetActive(false);
        
        // Set here because RUN, which normally sets it, has not started yet, and taps would
        // otherwise lift by 0.
        _roundIncreasing = _increasingValue;
    }
}
