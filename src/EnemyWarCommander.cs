/*
 * Decides, year by year, what one country on the war map does with its soldiers and money. Each
 * YearChanged call pays income, resets per-state move budgets, resolves attacks for planned wars,
 * then adds or drops one target. After that it scores border states by need, moves soldiers one
 * state nearer the neediest ones and buys soldiers at military bases. Soldier counts live in
 * _stateSoldierDictionary with pooled markers, and border states are grouped in _inBorders by
 * neighbouring country index. Planned wars stay index-aligned with their line images.
 * WarsManager.instance supplies enemy soldier counts, ownership changes, the marker pool and base
 * hand-over.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RTLTMPro;

/// <summary>
/// One instance runs per country object. A state counts as ours exactly when its transform parent
/// is this object's transform, and ConquerThisState reparents a conquered state to make it so.
/// </summary>
public class EnemyWarCommander : MonoBehaviour{

    /// <summary>
    /// Seven inspector lists of our states touching each other country. Awake collects them into
    /// _inBorders in this order, so list i pairs with _inWarWith[i] and with the country byte i
    /// that WarsManager.GetByteOfCountry returns.
    /// </summary>
    [SerializeField]
    private List<StateButton> _statesInBorderWith0;
    [SerializeField]
    private List<StateButton> _statesInBorderWith1;
    [SerializeField]
    private List<StateButton> _statesInBorderWith2;
    [SerializeField]
    private List<StateButton> _statesInBorderWith3;
    [SerializeField]
    private List<StateButton> _statesInBorderWith4;
    [SerializeField]
    private List<StateButton> _statesInBorderWith5;
    [SerializeField]
    private List<StateButton> _statesInBorderWith6;

    /// <summary>
    /// Tint applied to conquered states and to every soldier marker this country creates.
    /// </summary>
    [SerializeField]
    private Color _color;
    /// <summary>
    /// Count of owned states. It is added to _money once per year, raised by ConquerThisState and
    /// lowered by LostThisState.
    /// </summary>
    [SerializeField]
    private short _numberOfOurStates;

    /// <summary>
    /// Active bases that may build soldiers. WhoNeedSoldiers sizes _militaryBaseOrderedSoldiers to
    /// match, so BuildSoldiers indexes both lists together.
    /// </summary>
    [SerializeField]
    private List<StateButton> _militaryBase;

    //numbre of soldiers in all states
    [SerializeField]
    private short _totalnumberOfOurSoldiers;
    //number of soldiers in non border states
    [SerializeField]
    private int _numberOfSoldierNotInBorder;

    /// <summary>
    /// Read only by the debug output in YearChanged.
    /// </summary>
    [SerializeField]
    private StateButton _layer152;

    /// <summary>
    /// Prefab and parent for the line drawn between the two states of each planned war.
    /// </summary>
    [SerializeField]
    private Image _prefabLineHelper;
    [SerializeField]
    private Transform _lineHelperBox;

    /// <summary>
    /// Yearly income is added in YearChanged, and each soldier built costs 100. money/20 is the
    /// bonus pool that WhoNeedSoldiers spreads over needy states.
    /// </summary>
    private int _money = 0;
    //each inBorder list is for country thats atacked us from one side
    private List<List<StateButton>> _inBorders;

    /// <summary>
    /// Index i holds the line for _plannedWars[i]. Every add and removal of a planned war in this
    /// class touches both lists at the same index.
    /// </summary>
    private List<Image> _activeLineHelpers = new List<Image>();
    /// <summary>
    /// Lines of dropped targets are tinted orange, green or blue by the reason and destroyed at the
    /// start of the next YearChanged.
    /// </summary>
    private List<Image> _deactiveLineHelpers = new List<Image>();

    //for each inBorder there is one flag so there will be flags for 7 other countries
    [SerializeField]
    private bool[] _inWarWith = new bool[7] ;

    /// <summary>
    /// Index 0 faces a target below the marker and index 1 a target above; see
    /// SetSoldierSpriteAngle.
    /// </summary>
    [SerializeField]
    private Sprite[] _soldierSprites = new Sprite[2];


    /// <summary>
    /// Only states holding at least one soldier have an entry. RemoveSoldierFromState deletes the
    /// entry when the count reaches 0.
    /// </summary>
    private Dictionary<StateButton, SoldierPackWC> _stateSoldierDictionary = new Dictionary<StateButton, SoldierPackWC>();
    /// <summary>
    /// Soldiers to build at each active base this year, filled by WhoNeedSoldiers and spent by
    /// BuildSoldiers.
    /// </summary>
    private List<byte> _militaryBaseOrderedSoldiers = new List<byte>();

    private bool _doWeNeedTransfering;
    /// <summary>
    /// With 0.7, the Attack factors are 1.24 to attack and 1.45 to win. The attacker loses 1.1 per
    /// defender, and 0.3 is the share that retreats or is lost in a failed attack.
    /// </summary>
    private float _armyValue = 0.7f;
    /// <summary>
    /// Scratch values used by Attack. _tempNum also becomes the first text of a newly made marker.
    /// </summary>
    private byte _ourSoldier;
    private byte _enemySoldier;

    private byte _tempNum;
    private float _soldierPrefabHeight;

    private Dictionary<Transform, byte> _countryTransformToByte;

    private List<Queue<StateButton>> _tranferingPathsList = new List<Queue<StateButton>>();
    private List<Queue<StateButton>> _aStar;

    /// <summary>
    /// Pairs of our attacking state and the enemy state it targets, resolved by Attack every year.
    /// </summary>
    private List<WarSides> _plannedWars = new List<WarSides>();
    
    /// <summary>
    /// Border states ordered by need, paired by index with _needSoldierStatesScore. That list first
    /// holds need scores and, once WhoNeedSoldiers ends, the soldier counts to send.
    /// </summary>
    private List<StateButton> _needSoldierStates = new List<StateButton>();
    private List<byte> _needSoldierStatesScore = new List<byte>();

    /// <summary>
    /// Bases still being built, with their countdown text and remaining years, kept as three lists
    /// aligned by index.
    /// </summary>
    private List<StateButton> _newMilitaryBases = new List<StateButton>();
    private List<RTLTextMeshPro> _newMilitaryBasesTimers = new List<RTLTextMeshPro>();
    private List<byte> _newMilitaryBasesTimersNumber = new List<byte>();

    /// <summary>
    /// Plain pair of states. _plannedWars is searched by reference, so two pairs with the same
    /// states are still different entries.
    /// </summary>
    public class WarSides{
        public StateButton ourState = null;
        public StateButton enemyState = null;
    }

    private int debugInt = 0;


    /// <summary>
    /// Builds _inBorders here, before any Start runs or any public method is called. SetInBorders
    /// can replace it later.
    /// </summary>
    private void Awake()
    {
        InitializeBorder();
        Debug.Log(name);
    }

    /// <summary>
    /// WarsManager.instance must be set by now, since the prefab height is read from it here.
    /// </summary>
    private void Start()
    {
        _money = 0;
        _totalnumberOfOurSoldiers = 0;
        _soldierPrefabHeight = WarsManager.instance.GetPrefabHeight();
    }

    /// <summary>
    /// The inspector lists are added by reference, so edits through _inBorders change them too.
    /// </summary>
    private void InitializeBorder()
    {
        _inBorders = new List<List<StateButton>>();
        _inBorders.Add(_statesInBorderWith0);
        _inBorders.Add(_statesInBorderWith1);
        _inBorders.Add(_statesInBorderWith2);
        _inBorders.Add(_statesInBorderWith3);
        _inBorders.Add(_statesInBorderWith4);
        _inBorders.Add(_statesInBorderWith5);
        _inBorders.Add(_statesInBorderWith6);
    }

    private void Update()
    {
    }

    /// <summary>
    /// One year of this country's turn. The steps run in a fixed order because later ones read what
    /// earlier ones set: move budgets before attacks, soldier totals after attacks, and need lists
    /// before transfers and building.
    /// </summary>
    public void YearChanged()
    {
        
        // Attack turns the line of a failed attack red, and this reset keeps that mark for one
        // year only. Dropped lines are also shown for one year and then destroyed; their list is
        // replaced because its items are gone.
        foreach (Image line in _activeLineHelpers)
        {
            line.color = Color.white;
        }
        foreach (Image line in _deactiveLineHelpers)
        {
            Destroy(line.gameObject);
        }
        _deactiveLineHelpers = new List<Image>();

        debugInt = 0;
        Debug.Log(name + " YearChanged");

        //check military centers countdown
        for (int i = _newMilitaryBases.Count-1; i >= 0; i--)
        {
            // The loop runs backwards so that RemoveAt does not shift entries still to be visited.
            // A base added with timer 2 shows 1 after the first year and joins _militaryBase in
            // the second.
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


        // Income is one unit per owned state, so 12 states add 12.
        _money += _numberOfOurStates;

        // Move budgets are reset before Attack and TransferSoldiers spend them.
        AvailableSoldiers();

        if (name == "Tintagel")
        {
            Debug.Log(name);
            if (_stateSoldierDictionary.ContainsKey(_layer152))
            {
                Debug.Log("_layer152: " + _stateSoldierDictionary[_layer152].countt);
            }
            else
            {
                Debug.Log("_layer152: " + "WTF!!");
            }
        }

        Attack();

        // With 2 planned wars the threshold is 6: a total of 6 or more seeks one more target, and
        // fewer drops one. When the first test fails, the total is below the threshold, so the
        // second test also holds.
        if (_totalnumberOfOurSoldiers>=(_plannedWars.Count*3))
        {
            FindNewTarget();
        }
        else if((_totalnumberOfOurSoldiers-4)<(_plannedWars.Count*3))
        {
            RemoveATarget();
        }

        // WhoNeedSoldiers fills both the transfer counts and the base orders, so it runs first.
        // Each follow-up step runs only when it has soldiers or bases to work with.
        if (_numberOfSoldierNotInBorder > 0|| _militaryBase.Count>0)
        {
            WhoNeedSoldiers();
            if (_numberOfSoldierNotInBorder > 0)
            {
                TransferSoldiers();
            }
            if (_militaryBase.Count > 0)
            {
                BuildSoldiers();
            }
        }
    }

    /// <summary>
    /// Every soldier in every state gets one move or attack for the year. Attack and
    /// AddSoldierToState spend this budget.
    /// </summary>
    private void AvailableSoldiers()
    {
        foreach (var item in _stateSoldierDictionary)
        {
            item.Value.oneMoveAvailaible = item.Value.countt;
        }
    }

    /// <summary>
    /// Scores each border state and keeps the states sorted by score, then adds a money bonus and
    /// splits base build orders by distance. Finally it turns the scores into soldier counts drawn
    /// from the soldiers held off the border. needSoldierStatesScore carries the running sum of
    /// scores through these steps.
    /// </summary>
    private void WhoNeedSoldiers()
    {
        int tempScore = 0;
        byte TransfertMin = 0;
        int needSoldierStatesScore = 0;

        _needSoldierStates = new List<StateButton>();
        _needSoldierStatesScore = new List<byte>();


        //initialization of all borders and then continue
        for (int i = 0; i < _inBorders.Count; i++)
            {
                for (int j = 0; j < _inBorders[i].Count; j++)
                {
                    // Score = 2, plus 4 at war, plus enemy soldiers + 1 per foreign neighbour,
                    // minus half our soldiers per own neighbour, plus 4 per planned war from here,
                    // minus twice our soldiers here, clamped to 0..200. Example: at war, foreign
                    // neighbours with 3 and 1, one own neighbour with 4, one planned war, 2 here:
                    // 2+4+4+2-2+4-4 = 10.
                    tempScore = 2;
                    if (_inWarWith[i])
                    {
                        tempScore += 4;
                    }
                    foreach (StateButton item in _inBorders[i][j].neighborStates)
                    {
                        if (item.transform.parent != transform)
                        {
                            tempScore += WarsManager.instance.GetSoldiersNumberInState(item);
                            tempScore++;
                        }
                        else
                        {
                            tempScore -= (GetSoldiersNumberInState(item) / 2);
                        }
                    }

                    foreach (WarSides item in _plannedWars)
                    {
                        if (_inBorders[i][j] == item.ourState)
                        {
                            tempScore += 4;
                        }
                    }

                    tempScore -= GetSoldiersNumberInState(_inBorders[i][j])*2;

                    if (tempScore > 200)
                    {
                        tempScore = 200;
                    }
                    else if (tempScore < 0)
                    {
                        tempScore = 0;
                    }
                // The clamp keeps the score inside a byte.
                TransfertMin = (byte)tempScore;

                    // A state touching several countries appears in several border lists but keeps
                    // one entry here. A later score more than 2 above the stored one replaces it
                    // with that score + 2 and lowers the running sum by the old value minus 2. The
                    // entry keeps its place in the order.
                    if (_needSoldierStates.Contains(_inBorders[i][j]))
                    {
                        int tempInt = _needSoldierStates.IndexOf(_inBorders[i][j]);

                        if (tempScore > (_needSoldierStatesScore[tempInt] + 2))
                        {
                            needSoldierStatesScore -= (_needSoldierStatesScore[tempInt] - 2);
                            _needSoldierStatesScore[tempInt] = (byte)(TransfertMin + 2);
                        }
                    }
                    else
                    {
                        // The state is inserted before the first entry with a lower score, so the
                        // list stays in descending order and equal scores keep arrival order.
                        // tempScore = -1 marks the insertion; otherwise the state is appended.
                        needSoldierStatesScore += tempScore;
                        for (int it = 0; it < _needSoldierStates.Count; it++)
                        {
                            if (_needSoldierStatesScore[it] < tempScore)
                            {
                                _needSoldierStatesScore.Insert(it, TransfertMin);
                                _needSoldierStates.Insert(it, _inBorders[i][j]);
                                tempScore = -1;
                                break;
                            }
                        }
                        if (tempScore > -1)
                        {
                            _needSoldierStatesScore.Add(TransfertMin);
                            _needSoldierStates.Add(_inBorders[i][j]);
                        }
                    }
                }
            }
        Debug.Log(name + " thanks " + (_needSoldierStatesScore[0]));



        //start spreading
        //initialize 
        TransfertMin = 0;

        //militarize if we can
        if (needSoldierStatesScore < (_money / 20))
        {
            // When money/20 exceeds the sum, every state gets an equal bonus, and a sum of 0 is
            // first raised to 1 to avoid dividing by zero. Example: money 400 gives 20, and a sum
            // of 5 gives 20/5+1 = 5 per state. With three states the sum becomes 5-1+15 = 19.
            if (needSoldierStatesScore == 0)
            {
                needSoldierStatesScore++;
            }
            TransfertMin = (byte)(_money / 20 / needSoldierStatesScore);
            TransfertMin++;
            needSoldierStatesScore--;
            for (int i = 0; i < _needSoldierStates.Count; i++)
            {
                _needSoldierStatesScore[i] += TransfertMin;
                needSoldierStatesScore += TransfertMin;
            }
            
        }


        // One zeroed order is made per active base, so BuildSoldiers can index it even when the
        // block below is skipped.
        _militaryBaseOrderedSoldiers = new List<byte>();
        for (int i = 0; i < _militaryBase.Count; i++)
        {
            _militaryBaseOrderedSoldiers.Add(0);
        }

        //militarize
        if (_money > 20 && _militaryBase.Count>0)
        {
            // money > 20 makes money/20 at least 1, so this division is defined. numberOfBases*10
            // caps the score any one base may take. Example: sum 60 and money 200 give 60/10 = 6,
            // so each base takes up to 60.
            byte numberOfBases = (byte)(needSoldierStatesScore / (_money / 20));
            //for division, in case of zero
            if (numberOfBases == 0)
            {
                numberOfBases++;
            }
            TransfertMin = 0;


            List<StateButton> temp = new List<StateButton>();
            temp.AddRange(_militaryBase);
            int nextStateButton = 0;
            int tempStateButton;
            // Need states are visited by descending score, and each goes to the nearest base not
            // yet at the cap. nextStateButton carries over between states and is replaced when it
            // is full or another base is closer. When even the chosen base is full, all bases are
            // full and the loop stops.
            for (int i = 0; i < _needSoldierStates.Count; i++)
            {
                for (tempStateButton = 0; tempStateButton < temp.Count; tempStateButton++)
                {
                    if(_militaryBaseOrderedSoldiers[tempStateButton] == (numberOfBases * 10))
                    {
                        continue;
                    }
                    else if(_militaryBaseOrderedSoldiers[nextStateButton] == (numberOfBases * 10) || Vector2.Distance(temp[tempStateButton].transform.position, _needSoldierStates[i].transform.position) < 
                        Vector2.Distance(temp[nextStateButton].transform.position, _needSoldierStates[i].transform.position))
                    {
                        nextStateButton = tempStateButton;
                    }
                }

                if (_militaryBaseOrderedSoldiers[nextStateButton] == (numberOfBases * 10))
                {
                    break;
                }
                // TransfertMin holds the overflow. When a state's score would push a base past the
                // cap, the base is filled, the rest is kept, and i-- revisits the same state so
                // the rest goes to the next nearest base. Example: cap 20, base at 15, score 9
                // gives base 20 and sends 4 on.
                if (TransfertMin == 0)
                {
                    if ((_militaryBaseOrderedSoldiers[nextStateButton] + _needSoldierStatesScore[i]) > (numberOfBases * 10))
                    {
                        TransfertMin = (byte)(_militaryBaseOrderedSoldiers[nextStateButton] + _needSoldierStatesScore[i] - (numberOfBases * 10));
                        _militaryBaseOrderedSoldiers[nextStateButton] = (byte)(numberOfBases * 10);
                        i--;
                    }
                    else
                    {
                        _militaryBaseOrderedSoldiers[nextStateButton] += _needSoldierStatesScore[i];
                        continue;
                    }
                }
                else
                {
                    if ((_militaryBaseOrderedSoldiers[nextStateButton] + TransfertMin) > (numberOfBases * 10))
                    {
                        TransfertMin = (byte)(_militaryBaseOrderedSoldiers[nextStateButton] + TransfertMin - (numberOfBases * 10));
                        _militaryBaseOrderedSoldiers[nextStateButton] = (byte)(numberOfBases * 10);
                        i--;
                    }
                    else
                    {
                        _militaryBaseOrderedSoldiers[nextStateButton] += TransfertMin;
                        TransfertMin = 0;
                        continue;
                    }
                }
            }
            // money/100 is how many soldiers can be paid for, since BuildSoldiers charges 100
            // each. The orders are scaled down by numberOfBases, cut to what is still affordable
            // and subtracted, so the byte never goes below zero.
            TransfertMin = (byte)(_money / 100);
            // Example: orders 40 and 12, numberOfBases 4, money 750. The budget is 7; the first
            // base gets min(10,7) = 7 and the budget drops to 0; the second gets min(3,0) = 0.
            for (int i = 0; i < _militaryBaseOrderedSoldiers.Count; i++)
            {
                _militaryBaseOrderedSoldiers[i] = (byte)Mathf.Min(_militaryBaseOrderedSoldiers[i] / numberOfBases, TransfertMin);
                TransfertMin -= _militaryBaseOrderedSoldiers[i];
            }
            // Leftover budget is dealt one soldier per base in list order, wrapping to the start.
            // Example, 2 bases and 5 left: bases 0 and 1 get one each, the limit drops to 3, and
            // base 0 and then base 1 get one. The limit drops to 1 and base 0 gets one, ending at
            // 3 and 2.
            for (byte i = 0; i < TransfertMin; i++)
            {
                if(_militaryBaseOrderedSoldiers.Count == i)
                {
                    TransfertMin -= i;
                    _militaryBaseOrderedSoldiers[0]++;
                    i = 0;
                    continue;
                }
                _militaryBaseOrderedSoldiers[i]++;
                
            }
        }
        //tranforming

        if (_numberOfSoldierNotInBorder > 0)
        {
            // Scores become soldier counts here: each score is divided by sum / soldiers off the
            // border, with a divisor of at least 1. needSoldierStatesScore then holds the soldiers
            // still unassigned. Example: sum 30 and 10 soldiers off the border give divisor 3, so
            // scores 18, 9 and 3 become 6, 3 and 1 with none left. Any remainder is dealt
            // round-robin, as for bases.
            TransfertMin = (byte)(needSoldierStatesScore / _numberOfSoldierNotInBorder);
            needSoldierStatesScore = _numberOfSoldierNotInBorder;

            if (TransfertMin == 0)
            {
                TransfertMin = 1;
            }

            for (int i = 0; i < _needSoldierStatesScore.Count; i++)
            {
                _needSoldierStatesScore[i] /= TransfertMin;
                needSoldierStatesScore -= _needSoldierStatesScore[i];
            }
            for (byte i = 0; i < needSoldierStatesScore; i++)
            {
                if (_needSoldierStatesScore.Count == i)
                {
                    needSoldierStatesScore -= i;
                    _needSoldierStatesScore[0]++;
                    i = 0;
                    continue;
                }
                _needSoldierStatesScore[i]++;
            }
        }

    }

    /// <summary>
    /// For each needy state in list order, this gathers the off-border states that still have
    /// moves, nearest first. Each moves one step, to its own neighbour nearest the needy state, so
    /// soldiers close in one state per year.
    /// </summary>
    private void TransferSoldiers()
    {
        List<( StateButton needState, float distance, byte numberOfSoldier)> fromSoldiers = new();
        byte addNumber;
        bool isLarger = true;


        for (int i = 0; i < _needSoldierStates.Count; i++)
        {
            fromSoldiers.Clear();

            // A zero count ends the whole pass, so later states in the list get nothing this year.
            if (_needSoldierStatesScore[i] == 0)
            {
                return;
            }
            //find the 1 to 3 states available to tranfer
            foreach (KeyValuePair< StateButton, SoldierPackWC> item in _stateSoldierDictionary) 
            {
                // Each source offers at most the needed count. fromSoldiers is kept sorted by
                // distance, nearest at index 0.
                if ((!item.Key.isBorderState) && item.Value.oneMoveAvailaible>0)
                {
                    //set number to tranferring soldier
                    addNumber = System.Math.Min(_needSoldierStatesScore[i], 
                        item.Value.oneMoveAvailaible);

                    //fill tfs

                    for (int j = fromSoldiers.Count-1; j >=0; j--)
                    {
                        //is j closer to needstate than jeue
                        if (fromSoldiers[j].distance > Vector2.Distance(item.Key.transform.position, _needSoldierStates[i].transform.position))
                        {
                            //is this jeue able to support us completely 
                            if (item.Value.oneMoveAvailaible > addNumber)
                            {
                                // A nearer source with more soldiers than it offers takes over
                                // from a farther one. Its spare soldiers lower the farther entry's
                                // count, or remove that entry and add its count to this offer.
                                // Example: need 3, and a nearer source with 5 faces a farther
                                // entry of 3. The spare 2 is below 3, so the farther entry drops
                                // to 1 and the nearer source offers 5.
                                if ((item.Value.oneMoveAvailaible - addNumber) < fromSoldiers[j].numberOfSoldier)
                                {
                                    fromSoldiers.Insert(j + 1, 
                                        (fromSoldiers[j].needState, fromSoldiers[j].distance, (byte)(fromSoldiers[j].numberOfSoldier - item.Value.oneMoveAvailaible + addNumber)));
                                    fromSoldiers.RemoveAt(j);
                                    addNumber = item.Value.oneMoveAvailaible;
                                }
                                else
                                {
                                    addNumber += fromSoldiers[j].numberOfSoldier;
                                    fromSoldiers.RemoveAt(j);
                                }
                            }
                        }
                        else
                        {
                            // The scan stops at the first entry no farther away than this source
                            // and inserts after it. isLarger stays true only if no such entry was
                            // found, and then the source goes first.
                            fromSoldiers.Insert(j + 1, 
                                (item.Key, Vector2.Distance(item.Key.transform.position, _needSoldierStates[i].transform.position), addNumber));
                            isLarger = false;
                            break;
                        }
                    }
                    if (isLarger)
                    {
                        fromSoldiers.Insert(0, 
                            (item.Key, Vector2.Distance(item.Key.transform.position, _needSoldierStates[i].transform.position), addNumber));
                    }
                    isLarger = true;


                }

            }
            foreach (var item in fromSoldiers)
            {
                // The step target starts as the source itself. A neighbour is chosen only if it is
                // ours, holds 10 soldiers or fewer after the move and is nearer the needy state;
                // the nearest such neighbour wins. If there is none, the soldiers stay.
                StateButton nextState = item.needState;
                foreach (StateButton itemStateButton in item.needState.neighborStates)
                {
                    //if is in my state borders and its total number less than sof or its closer
                    if ((itemStateButton.transform.parent == transform) && 
                        GetSoldiersNumberInState(itemStateButton) + item.numberOfSoldier <= 10&&
                        Vector2.Distance(nextState.transform.position, _needSoldierStates[i].transform.position)
                        > Vector2.Distance(itemStateButton.transform.position, _needSoldierStates[i].transform.position)) 
                    {
                        nextState = itemStateButton;
                    }
                }
                if(nextState == item.needState)
                {
                    continue;
                }
                AddSoldierToState(item.needState, nextState, item.numberOfSoldier);

            }
        }
    }

    /// <summary>
    /// An order that would take a base above 10 soldiers is skipped whole: with 7 present and 4
    /// ordered, nothing is built. Otherwise each soldier costs 100.
    /// </summary>
    private void BuildSoldiers()
    {
        for (int i = 0; i < _militaryBase.Count; i++)
        {
            if (_militaryBaseOrderedSoldiers[i] > 0)
            {
                if(_militaryBaseOrderedSoldiers[i]+ GetSoldiersNumberInState(_militaryBase[i]) > 10)
                {
                    Debug.LogWarning("111111111111111111111111111111: "+_militaryBase[i]);
                    continue;
                }
                _money -= (_militaryBaseOrderedSoldiers[i]*100);
                AddSoldierToState(_militaryBase[i], _militaryBaseOrderedSoldiers[i]);
            }
        }
    }

    /// <summary>
    /// Among countries we are at war with, this picks the pair of our border state and that
    /// country's neighbouring state with the highest (ours+1)/(theirs+1) in integer division. The
    /// best starts at 0 and must be beaten strictly: 5 against 2 (6/3 = 2) qualifies, while 1
    /// against 4 (2/5 = 0) never does. Ties keep the first pair found.
    /// </summary>
    private void FindNewTarget()
    {
        Debug.Log(name + " FindingNewTarget");
        WarSides temp = new WarSides();
        float tempSoldierSide = 0;

        for (int i = 0; i < _inBorders.Count; i++)
        {
            if (_inWarWith[i])
            {
                foreach (StateButton stateButton in _inBorders[i])
                {
                    foreach (StateButton item in stateButton.neighborStates)
                    {
                        if (WarsManager.instance.GetByteOfCountry(item.transform.parent) == i && tempSoldierSide < ((GetSoldiersNumberInState(stateButton) + 1) / (WarsManager.instance.GetSoldiersNumberInState(item) + 1)))
                        {
                            tempSoldierSide = ((GetSoldiersNumberInState(stateButton) + 1) / (WarsManager.instance.GetSoldiersNumberInState(item) + 1));
                            temp.ourState = stateButton;
                            temp.enemyState = item;
                        }
                    }
                }
            }
        }
        if (tempSoldierSide != 0)
        {
            Debug.Log("pw attacker: " + temp.ourState + "pw defender: " + temp.enemyState);
            _plannedWars.Add(temp);

            var lineHelper = Instantiate(_prefabLineHelper, _lineHelperBox);
            lineHelper.color = Color.white;
            // The line sits at the midpoint and is turned to the angle of the vector from the
            // enemy state to ours, plus 90 degrees; ours directly to the right gives 90. Its label
            // is its 1-based position plus this object's name.
            lineHelper.transform.position = (_plannedWars[^1].ourState.transform.position + _plannedWars[^1].enemyState.transform.position) / 2;
            var templ = _plannedWars[^1].ourState.transform.position - _plannedWars[^1].enemyState.transform.position;
            lineHelper.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(templ.y, templ.x) * Mathf.Rad2Deg + 90);
            _activeLineHelpers.Add(lineHelper);
            lineHelper.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = (_activeLineHelpers.Count).ToString() + this.name;
            Debug.Log("LineHelper: " + (_activeLineHelpers.Count).ToString() + this.name + " our: " + _plannedWars[^1].ourState + " enemy: " + _plannedWars[^1].enemyState);
        }
    }

    /// <summary>
    /// Repeats passes for as long as a pass overwrites an entry of _plannedWars. Like
    /// FindNewTarget, each pass scans our states bordering countries we are at war with for the
    /// highest floored (ours+1)/(theirs+1) against any foreign neighbour. It writes that pair at
    /// tempInt when the value exceeds -tempWeakFloat.
    /// </summary>
    private void ReplaceTarget()
    {
        if (_plannedWars.Count <= 0)
        {
            return;
        }
        bool isReplaced;
        int tempInt;
        float tempWeakFloat;
        float tempnewSoldierSide;
        WarSides temppw = new WarSides();
        do
        {
            isReplaced = false;
            tempWeakFloat = 1000;
            tempInt = -1;
            tempnewSoldierSide = -1000;
            for (int i = 0; i < _plannedWars.Count; i++)
            {
                if(tempWeakFloat < (-((GetSoldiersNumberInState(_plannedWars[i].ourState)+1)/(WarsManager.instance.GetSoldiersNumberInState(_plannedWars[i].enemyState) + 1))))
                {
                    tempWeakFloat = ((GetSoldiersNumberInState(_plannedWars[i].ourState) + 1) / (WarsManager.instance.GetSoldiersNumberInState(_plannedWars[i].enemyState) + 1));
                    tempInt = i;
                }
            }
            for (int i = 0; i < _inBorders.Count; i++)
            {
                if (_inWarWith[i])
                {
                    foreach (StateButton stateButton in _inBorders[i])
                    {
                        foreach (StateButton item in stateButton.neighborStates)
                        {
                            if (item.transform.parent != transform && tempnewSoldierSide < ((GetSoldiersNumberInState(stateButton) + 1) / (WarsManager.instance.GetSoldiersNumberInState(item) + 1)))
                            {
                                tempnewSoldierSide = ((GetSoldiersNumberInState(stateButton) + 1) / (WarsManager.instance.GetSoldiersNumberInState(item) + 1));
                                temppw.ourState = stateButton;
                                temppw.enemyState = item;
                            }
                        }
                    }
                }
            }
            if (tempnewSoldierSide > -tempWeakFloat)
            {
                isReplaced = true;
                _plannedWars[tempInt] = temppw;
            }
        } while (isReplaced);
    }

    /// <summary>
    /// Drops the planned war with the largest (our state's neighbours+1)/(enemy state's
    /// neighbours+1) in integer division, counting neighbours rather than soldiers; the first wins
    /// ties. At least one planned war must exist, since the search starts from index 0. The index
    /// is read before Remove so the matching line leaves _activeLineHelpers.
    /// </summary>
    private void RemoveATarget()
    {
        Debug.Log(name + " RemoveATarget");

        WarSides pw = _plannedWars[0];
        for (int i = 1; i < _plannedWars.Count; i++)
        {
            if(  (_plannedWars[i].ourState.neighborStates.Count + 1) / (_plannedWars[i].enemyState.neighborStates.Count + 1) >
                (pw.ourState.neighborStates.Count + 1) / (pw.enemyState.neighborStates.Count + 1))
            {
                pw = _plannedWars[i];
            }
        }

        _deactiveLineHelpers.Add(_activeLineHelpers[_plannedWars.IndexOf(pw)]);
        _deactiveLineHelpers[^1].color = Color.orange;
        _activeLineHelpers.RemoveAt(_plannedWars.IndexOf(pw));
        _plannedWars.Remove(pw);
    }
    /// <summary>
    /// Hands a given war's line over the same way as RemoveATarget, tinted green. Attack calls it
    /// for conquered targets.
    /// </summary>
    private void RemoveThisTarget(WarSides pw)
    {
        _deactiveLineHelpers.Add(_activeLineHelpers[_plannedWars.IndexOf(pw)]);
        _deactiveLineHelpers[^1].color = Color.green;
        _activeLineHelpers.RemoveAt(_plannedWars.IndexOf(pw));
        _plannedWars.Remove(pw);
    }

    private void Attack()
    {
        Debug.Log(name + "pw.count: " + _plannedWars.Count);
        List<WarSides> pws = new List<WarSides>();

        foreach (WarSides pw in _plannedWars)
        {
            Debug.Log("pw: "+ pw);
            _ourSoldier = GetSoldiersNumberInState(pw.ourState);
            _enemySoldier = WarsManager.instance.GetSoldiersNumberInState(pw.enemyState);

            // We attack when enemy*1.24 < ours, and any attack uses up the attacking state's moves
            // for the year. The test needs at least one soldier of ours, so the dictionary entry
            // exists.
            if (_enemySoldier * (2.5f-1.8f*_armyValue) < _ourSoldier)
            {
                
                _stateSoldierDictionary[pw.ourState].oneMoveAvailaible -= _ourSoldier;

                
                Debug.Log("It's " + name + " & attacking on plan: " + pw);
                // We win when enemy*1.45 < ours. Example: 6 ours against 4 enemies: 4.96 < 6
                // attacks and 5.8 < 6 wins; we lose (byte)4.4 = 4, leaving 2, and (byte)1.2 = 1
                // enemy retreats. With 8 ours against 6, the attack happens (7.44) but is lost
                // (8.7).
                if (_enemySoldier * (2.5f - 1.5f * _armyValue) < _ourSoldier)
                {
                    Debug.Log(name+ " win war");
                    _tempNum = (byte)(_enemySoldier * (2.5f - 2f * _armyValue));
                    RemoveSoldierFromState(pw.ourState, _tempNum);
                    _ourSoldier -= _tempNum;

                    _tempNum = (byte)(_enemySoldier * (1f - _armyValue));
                    // Retreating soldiers go to the defender's own neighbouring states that have
                    // room, filling each up to 10 and carrying the rest to the next. Those who
                    // cannot retreat stay and are cleared below with the rest.
                    if (_tempNum > 0)
                    {
                        foreach (StateButton item in pw.enemyState.neighborStates)
                        {
                            if(item.transform.parent == pw.enemyState.transform.parent)
                            {
                                int tempInt = WarsManager.instance.GetSoldiersNumberInState(item);
                                if (tempInt < 10)
                                {
                                    if ((tempInt + _tempNum) <= 10)
                                    {
                                        Debug.Log("They Retreated to " + item);
                                        WarsManager.instance.RemoveSoldierFromState(pw.enemyState, _tempNum);
                                        _enemySoldier -= _tempNum;
                                        WarsManager.instance.AddSoldierToState(item, _tempNum, 0);
                                        break;
                                    }
                                    else
                                    {
                                        Debug.Log("They Retreated to " + item);
                                        WarsManager.instance.RemoveSoldierFromState(pw.enemyState, (byte)(10 - tempInt));
                                        _enemySoldier -= ((byte)(10 - tempInt));
                                        _tempNum -= (byte)(10 - tempInt);
                                        WarsManager.instance.AddSoldierToState(item, (byte)(10 - tempInt), 0);
                                    }
                                }
                            }
                        }
                    }

                    // The remaining defenders are cleared before our survivors move in and
                    // ConquerThisState hands the state over.
                    WarsManager.instance.RemoveSoldierFromState(pw.enemyState, _enemySoldier);
                    AddSoldierToState(pw.ourState, pw.enemyState, _ourSoldier);
                    ConquerThisState(pw.enemyState, pw.ourState);

                    // Conquered targets are removed after the loop, since removing from
                    // _plannedWars inside foreach would break the enumeration.
                    pws.Add(pw);
                }
                else
                {
                    Debug.Log(name + " lost war");
                    WarsManager.instance.RecordFailedAttack(pw.enemyState, pw.ourState);

                    // A lost attack keeps 30% of our soldiers, truncated, and the defender loses
                    // the same count. Example: with 10 ours, we keep 3 and lose 7, and the
                    // defender loses 3.
                    _tempNum = (byte)(((_ourSoldier) * (1f - _armyValue)));
                    if (_tempNum > 0)
                    {
                        RemoveSoldierFromState(pw.ourState, (byte)(_ourSoldier - _tempNum));
                    }
                    
                    WarsManager.instance.RemoveSoldierFromState(pw.enemyState, (byte)(((_ourSoldier) * (1f - _armyValue))));
                    _activeLineHelpers[_plannedWars.IndexOf(pw)].color = Color.red;
                }
                
            }
        }
        foreach (WarSides item in pws)
        {
            RemoveThisTarget(item);
        }
    }



    /// <summary>
    /// Raises income and calls WarsManager.LostThisState while the state is still parented to its
    /// old owner. It then turns markers across the new front, records the state as a border with
    /// each warring neighbour country, and finally takes the state.
    /// </summary>
    public void ConquerThisState(StateButton conqueredState, StateButton attackerState)
    {
        //money reward
        _numberOfOurStates++;
        byte inBorderStateCountry;
        bool AreWeCling = false;

        WarsManager.instance.LostThisState(conqueredState, attackerState);

        foreach (StateButton item in conqueredState.neighborStates)
        {
            // Only neighbours of countries we are at war with count. Each such enemy marker turns
            // toward the conquered state, and our new marker faces the first one found.
            if (_inWarWith[ WarsManager.instance.GetByteOfCountry(item.transform.parent)])
            {
                inBorderStateCountry = WarsManager.instance.GetByteOfCountry(item.transform.parent);

                WarsManager.instance.SetSoldierSpriteAngle(item, conqueredState);
                if (!AreWeCling)
                {
                    AreWeCling = true;
                    SetSoldierSpriteAngle(conqueredState, item);
                }

                if (!_inBorders[inBorderStateCountry].Contains(conqueredState))
                {
                    _inBorders[inBorderStateCountry].Add(conqueredState);
                }
            }
        }

        // The attacker's border flag is cleared only when every neighbour but the conquered state
        // is ours. The loop stops at the first other neighbour that is not ours.
        attackerState.isBorderState = false;
        foreach (StateButton item in attackerState.neighborStates)
        {
            if (item.transform.parent != transform && item != conqueredState)
            {
                attackerState.isBorderState = true;
                break;
            }
        }
        // Reparenting last makes every later parent == transform check count the state as ours.
        conqueredState.isBorderState = true;
        conqueredState.GetComponent<Image>().color = _color;
        conqueredState.transform.parent = transform;
    }

    /// <summary>
    /// Initial bases start building from the next YearChanged. Others start a 2-year countdown
    /// shown on the state's first child text and join _militaryBase when YearChanged finds the
    /// timer at 1.
    /// </summary>
    public void AddMilitaryBase(StateButton newMilitaryBase, bool isInitial)
    {
        if (isInitial)
        {
            _militaryBase.Add(newMilitaryBase);
        }
        else
        {
            _newMilitaryBases.Add(newMilitaryBase);
            _newMilitaryBasesTimers.Add(_newMilitaryBases[^1].transform.GetChild(0).GetComponent<RTLTextMeshPro>());
            _newMilitaryBasesTimers[^1].gameObject.SetActive(true);
            _newMilitaryBasesTimersNumber.Add(2);
            _newMilitaryBasesTimers[^1].text = 2.ToString();
        }
    }

    //this function shoudl be called with WarsManager.LostThisState
    public void LostThisState(StateButton lostState, byte conquererIndex)
    {
        Debug.Log(lostState.transform.parent.name + " LostThisState: " + lostState);

        _numberOfOurStates--;

        // When a state is lost, its neighbours that are still ours become border states for the
        // same enemy, and the lost state leaves that border list.
        for (int i = 0; i < _inBorders.Count; i++)
        {
            if (_inBorders[i].Contains(lostState))
            {
                foreach (StateButton item in lostState.neighborStates)
                {
                    if (item.transform.parent == transform && !_inBorders[i].Contains(item))
                    {
                        _inBorders[i].Add(item);
                        item.isBorderState = true;
                    }
                }
                _inBorders[i].Remove(lostState);
            }
        }
        // Only the first planned war launched from the lost state is dropped, with its line tinted
        // blue. Both lists lose the same index.
        for (int i = 0; i < _plannedWars.Count; i++)
        {
            if (_plannedWars[i].ourState == lostState)
            {
                _plannedWars.RemoveAt(i);
                _deactiveLineHelpers.Add(_activeLineHelpers[i]);
                _deactiveLineHelpers[^1].color = Color.blue;
                _activeLineHelpers.RemoveAt(i);
                break;
            }
        }
        // A base on a lost state, active or pending, is handed to the conqueror through
        // WarsManager. A pending base's timer entries are removed with it.
        if (_militaryBase.Contains(lostState))
        {
            _militaryBase.Remove(lostState);
            WarsManager.instance.AddMilitaryBase(lostState, conquererIndex);
        }
        else if (_newMilitaryBases.Contains(lostState))
        {
            // The index is read before any removal so the three parallel lists lose the same
            // entry.
            int pendingIndex = _newMilitaryBases.IndexOf(lostState);
            _newMilitaryBasesTimers.RemoveAt(pendingIndex);
            _newMilitaryBasesTimersNumber.RemoveAt(pendingIndex);
            _newMilitaryBases.Remove(lostState);
            WarsManager.instance.AddMilitaryBase(lostState, conquererIndex);
        }
    }

    private void BordersCorrection(int inBorderIndex, int stateIndex)
    {
        
    }

    /// <summary>
    /// Linear search with Unity object equality; an empty list gives false.
    /// </summary>
    private bool IsExist(List<StateButton> listGameObject, StateButton theGameObject)
    {
        foreach (StateButton go in listGameObject)
        {
            if (theGameObject == go)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// index selects the country slot shared by _inWarWith and _inBorders, 0 to 6. The log reads
    /// the first state of that border list, so the list must not be empty.
    /// </summary>
    public void InWarWithStatus(short index, bool InWar)
    {
        _inWarWith[index] = InWar;
        Debug.Log("name: "+name +"Index: "+ index+ "in war with: "+_inBorders[index][0].transform.parent);
    }

    public void CheckBorders(StateButton go, List<StateButton> listGO)
    {

    }

    /// <summary>
    /// Moves soldiers between our states. The origin must have an entry, and its move budget is
    /// charged before RemoveSoldierFromState, which deletes the entry when it empties; hence the
    /// ContainsKey check before its text is updated. The destination's move budget is not raised.
    /// </summary>
    public void AddSoldierToState(StateButton originState, StateButton destinationState, byte soldiers)
    {
        if(!_stateSoldierDictionary.ContainsKey(destinationState))
        {
           MakeASoldierPacket(destinationState);
        }
        // Only a move from an off-border state onto a border state changes the off-border count.
        if (destinationState.isBorderState && !originState.isBorderState)
        {
            _numberOfSoldierNotInBorder-= soldiers;
        }
        _stateSoldierDictionary[originState].oneMoveAvailaible -= soldiers;
        _stateSoldierDictionary[destinationState].countt += soldiers;
        _totalnumberOfOurSoldiers += soldiers;
        //adjust soldiers number in current state
        RemoveSoldierFromState(originState, soldiers);

        if (_stateSoldierDictionary.ContainsKey(originState))
        {
            _stateSoldierDictionary[originState].numText.text = _stateSoldierDictionary[originState].countt.ToString();
        }
        _stateSoldierDictionary[destinationState].numText.text = _stateSoldierDictionary[destinationState].countt.ToString();
    }

    //use this for buidling soldiers
    public void AddSoldierToState(StateButton state, byte soldiers)
    {
        if (!_stateSoldierDictionary.ContainsKey(state))
        {
            MakeASoldierPacket(state);
        }
        // New soldiers count as off the border only when their state is not a border state. This
        // does not raise the state's move budget.
        if (!state.isBorderState)
        {
            _numberOfSoldierNotInBorder += soldiers;
        }
        _totalnumberOfOurSoldiers += soldiers;
        _stateSoldierDictionary[state].countt += soldiers;
        _stateSoldierDictionary[state].numText.text = _stateSoldierDictionary[state].countt.ToString();
    }

    /// <summary>
    /// Reports 0 for any state without an entry, which covers every state without soldiers.
    /// </summary>
    public byte GetSoldiersNumberInState(StateButton state)
    {
        if (_stateSoldierDictionary.ContainsKey(state))
        {
            return _stateSoldierDictionary[state].countt;
        }
        return 0;
    }

    /// <summary>
    /// Returns null when the state holds no soldiers of ours.
    /// </summary>
    public SoldierPackWC GetSoldierPack(StateButton state)
    {
        if (_stateSoldierDictionary.ContainsKey(state))
        {
            Debug.Log("ine: "+_stateSoldierDictionary[state]);
            return _stateSoldierDictionary[state];
        }
        return null;
    }

    /// <summary>
    /// Takes a marker from WarsManager's pool, places it on the state and colours it. Each
    /// SetSoldierSpriteAngle call overwrites the previous one, so the marker ends up facing the
    /// last foreign neighbour found. With no foreign neighbour it gets sprite 0, unrotated. The
    /// text starts as _tempNum, and both AddSoldierToState overloads overwrite it with the count
    /// right after.
    /// </summary>
    private void MakeASoldierPacket(StateButton state)
    {
        _stateSoldierDictionary[state] = new SoldierPackWC();
        _stateSoldierDictionary[state].image = WarsManager.instance.DequeueSoldierFromPool();
        bool areWeCling = false;
        _stateSoldierDictionary[state].numText = _stateSoldierDictionary[state].image.transform.parent.GetComponentInChildren<TextMeshProUGUI>(true);
        _stateSoldierDictionary[state].image.transform.parent.position = new Vector3(state.transform.position.x, state.transform.position.y);
        _stateSoldierDictionary[state].countt = 0;

        foreach (StateButton item in state.neighborStates)
        {
            if (item.transform.parent != transform)
            {
                SetSoldierSpriteAngle(state, item);
                areWeCling = true;
            }
        }
        if (!areWeCling)
        {
            _stateSoldierDictionary[state].image.sprite = _soldierSprites[0];
            _stateSoldierDictionary[state].image.transform.eulerAngles = new Vector3(0, 0, 0);
        }



        _stateSoldierDictionary[state].numText.gameObject.SetActive(true);
        _stateSoldierDictionary[state].numText.text = _tempNum.ToString();

        _stateSoldierDictionary[state].image.color = _color;
        WarsManager.instance.UpdateSoldierSiblingIndex(_stateSoldierDictionary[state].image.transform.parent);
    }


    public void RemoveSoldierFromState(StateButton state, byte soldierNum)
    {
        // A state without an entry has no soldiers, so the call does nothing.
        if (_stateSoldierDictionary.ContainsKey(state))
        {

            // The subtraction is done in int and floored at 0, so the byte count never wraps. The
            // total loses what was removed (a move between our states adds it back at the
            // destination). An empty state returns its marker to the pool and loses its entry, so
            // GetSoldiersNumberInState then reports 0.
            _totalnumberOfOurSoldiers -= (short)Mathf.Min(soldierNum, _stateSoldierDictionary[state].countt);
            _stateSoldierDictionary[state].countt = (byte)Mathf.Max(0, _stateSoldierDictionary[state].countt - soldierNum);

            if (_stateSoldierDictionary[state].countt == 0)
            {
                _stateSoldierDictionary[state].image.transform.parent.gameObject.SetActive(false);
                WarsManager.instance.EnqeueSoldierInPool(_stateSoldierDictionary[state].image);
                _stateSoldierDictionary.Remove(state);
            }
        }
    }


    /// <summary>
    /// Each inner list gives our state at index 0 and the enemy state at index 1, so it needs at
    /// least two items. Each pair gets its line, placed as in FindNewTarget.
    /// </summary>
    public void SetWarSides(List<List<StateButton>> ws)
    {
        foreach (var item in ws)
        {
            _plannedWars.Add(new WarSides { ourState = item[0],enemyState = item[1] });

            var lineHelper = Instantiate(_prefabLineHelper, _lineHelperBox);
            lineHelper.color = Color.white;
            lineHelper.transform.position = (_plannedWars[^1].ourState.transform.position + _plannedWars[^1].enemyState.transform.position) / 2;
            var templ = _plannedWars[^1].ourState.transform.position - _plannedWars[^1].enemyState.transform.position;
            lineHelper.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(templ.y, templ.x) * Mathf.Rad2Deg + 90);
            _activeLineHelpers.Add(lineHelper);
            lineHelper.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = (_activeLineHelpers.Count).ToString() + this.name;
            Debug.Log("LineHelper: " + (_activeLineHelpers.Count).ToString() + this.name + " our: "+ _plannedWars[^1].ourState + " enemy: " + _plannedWars[^1].enemyState);
        }
    }

    /// <summary>
    /// Collects every border state once across all country lists, in first-seen order, as
    /// transforms.
    /// </summary>
    public List<Transform> GetBorderStates()
    {
        List<Transform> tempList = new List<Transform>();

        foreach (List<StateButton> item in _inBorders)
        {
            foreach (StateButton stateButton in item)
            {
                if (!tempList.Contains(stateButton.transform))
                {
                    tempList.Add(stateButton.transform);
                }
            }
        }
        return tempList;
    }


    /// <summary>
    /// Returns the live list, so changes made by callers affect this commander; PlannedWars below
    /// does the same.
    /// </summary>
    public List<List<StateButton>> InBorders{
        get{
            return _inBorders;
        }
    }

    public List<WarSides> PlannedWars
    {
        get
        {
            return _plannedWars;
        }
    }

    /// <summary>
    /// Chooses the marker's sprite and flip from the quadrant of the target relative to the base; a
    /// zero component counts as non-negative. Left and below gives sprite 0 with no turn; left and
    /// above, sprite 1 turned 180 about Y; right and below, sprite 0 turned; right and above,
    /// sprite 1 with no turn. Nothing happens if the base has no marker.
    /// </summary>
    public void SetSoldierSpriteAngle(StateButton baseStateButton, StateButton enemyStateButton)
    {

        Vector2 playerCenter = enemyStateButton.transform.position - baseStateButton.transform.position;
        if (!_stateSoldierDictionary.ContainsKey(baseStateButton))
        {
            return;
        }
        if (playerCenter.x < 0)
        {
            if (playerCenter.y < 0)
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
            if (playerCenter.y < 0)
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

    public Color GetCountryColor()
    {
        return _color;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy.
    /// </summary>
    public Dictionary<StateButton, SoldierPackWC> GetStateSoldierDictionary()
    {
        return _stateSoldierDictionary;
    }

    /// <summary>
    /// Replaces all border lists at once. _inWarWith and the country bytes index the new outer list
    /// by the same slot numbers.
    /// </summary>
    public void SetInBorders(List<List<StateButton>> lls)
    {
        _inBorders = lls;
    }
}
