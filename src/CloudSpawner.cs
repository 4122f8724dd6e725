/*
 * Runs a pooled sky of UI clouds with shadows that drift on a slowly turning wind, burst when
 * tapped, and drive a tap-triggered chaos minigame. Clouds are fixed slots in parallel arrays; a
 * slot is either in the free queue or in the active list, and spawning, drifting off, bursting and
 * fading move it between the two. Update moves the active clouds each frame, while coroutines
 * spawn clouds, turn the wind and restore idle counter icons. Taps outside chaos count
 * _cloudNeedToChaos down; after TutorialEnds, the tap at one starts a pre-chaos phase and then a
 * 20-second chaos in which taps become the score, judged once the timer is full and every slot is
 * free. FadeInClouds restores only the clouds snapshotted by the last FadeOutClouds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using RTLTMPro;

public class CloudSpawner : MonoBehaviour
{
    /// <summary>
    /// Set by Awake; Cloud taps report here.
    /// </summary>
    public static CloudSpawner instance;

    [Header("Pooling")]
    [SerializeField] [FormerlySerializedAs("poolSize")] private int _poolSize = 60;


    [Header("References")]
    [SerializeField] private RectTransform _cloudParent;
    [SerializeField] private RectTransform _cloudShadowParent;
    [SerializeField] private Image _cloudPrefab;
    [SerializeField] private Image _cloudShadowPrefab;
    [SerializeField] private Image _stormCloudPrefab;
    [SerializeField] private Sprite[] _cloudSprites;
    [SerializeField] private Sprite[] _cloudSpritesShadows;

    [Header("Spawn Settings")]
    [SerializeField] private float spawnDistanceFromEdge = 256f;
    [SerializeField] private float despawnDistanceFromEdge = 300f;
    [SerializeField] private float minSpawnDelay = 1.5f;
    [SerializeField] private float maxSpawnDelay = 3f;
    [SerializeField] private float minSpeed = 5f;
    [SerializeField] private float maxSpeed = 15f;
    /// <summary>
    /// One spawn in this many is a storm candidate, and a candidate only becomes a storm cloud
    /// during chaos; SpawnClouds does the roll.
    /// </summary>
    [SerializeField] private int _chanceOfStromCloudeInEvery = 15;

    [Header("Wind Settings")]
    [SerializeField] private float windAngleChangeSpeed = 15f;
    [SerializeField] private float noiseStrength = 5f;
    [SerializeField] private float noiseFreq = 0.1f;

    [Header("Fade Settings")]
    [SerializeField] private float spawnFadeInDuration = 1f;

    [Header("Burst & Game Mode Settings")]
    [SerializeField] private float burstScale = 1.5f;
    [SerializeField] private float burstInflateDuration = 0.22f;
    [SerializeField] private float burstShrinkDuration = 0.12f;
    [SerializeField] private float burstDisappearDelay = 0.03f;

    [SerializeField] private float stormTriggerRatio = 0.6f;
    [SerializeField] private float stormSpawnRate = 0.08f;
    [SerializeField] private float stormDuration = 8f;
    [SerializeField] private float stormDownSpeed = 200f;

    [Header("UI")]
    [SerializeField] RTLTextMeshPro _scoreNumText;
    [SerializeField] RTLTextMeshPro _scoreText;
    [SerializeField] Slider _timerSlider;
    [SerializeField] Slider _scoreSlider;
    [SerializeField] GameObject _buttons;
    [SerializeField] Animator _chaosDataParentAnimator;
    [FormerlySerializedAs("_cloudIcons")][SerializeField] Image[] _cloudCounter;

    [Header("Audio")]
    [SerializeField] AudioClip _dogCryingSFX;
    [SerializeField] AudioClip _stampedeSFX;
    [SerializeField] AudioClip[] _popSFX;

    /// <summary>
    /// Free slots ready to spawn; a slot leaves when spawned or faded back in and returns when it
    /// drifts off, bursts or fades out.
    /// </summary>
    Queue<int> _poolQueue = new Queue<int>();
    /// <summary>
    /// Slots currently moved by UpdateClouds.
    /// </summary>
    List<int> activeClouds = new List<int>();
    /// <summary>
    /// Filled by FadeOutAllRoutine so FadeInAllRoutine brings back exactly those clouds; cleared
    /// once they are restored.
    /// </summary>
    List<int> lastFadedOutClouds = new List<int>();

    /// <summary>
    /// Parallel arrays indexed by pool slot: the cloud, its shadow, its drift speed and its Perlin
    /// noise offset.
    /// </summary>
    Cloud[] _pool;
    Image[] shadowPool;
    float[] speeds;
    float[] noiseOffsets;

    float spawnTimer;

    /// <summary>
    /// Wind heading in degrees, where 0 points right and 90 points up; _windDir is the unit vector
    /// of currentAngle.
    /// </summary>
    float currentAngle;
    float targetAngle;
    Vector2 _windDir;
    /// <summary>
    /// Half of the cloud parent's larger side; spawn and despawn radii add the edge distances to it
    /// and are measured from the parent's centre.
    /// </summary>
    float _maxHalf;
    float _despawnRadius;
    float _radius;
    Coroutine _spawnerCoroutine;
    Coroutine _windChangerCoroutine;

    /// <summary>
    /// Outside chaos, the counter icons left before the chaos tap: starts at 5, drops per tap and
    /// climbs back when idle. During chaos it is reused as the score, starting at 0.
    /// </summary>
    int _cloudNeedToChaos = 5;
    int _totalNumberOfTappedCloud = 0;
    bool _chaosIsRunning = false;
    bool _preChaosIsRunning = false;
    /// <summary>
    /// Scales every cloud's wind speed: 20 from the chaos tap until the round is judged, 1
    /// otherwise.
    /// </summary>
    float _chaosMultiplier = 1;
    /// <summary>
    /// Seconds between spawns: 5 normally, 0.1 during chaos.
    /// </summary>
    float _spawnCooldown = 5;
    /// <summary>
    /// Cleared by FadeOutClouds so SpawnClouds skips spawning; set again by FadeInClouds.
    /// </summary>
    bool _spawnPermission = true;
    Animator _timerAnimator;
    /// <summary>
    /// Round result data: element 0 is used on a loss, element 1 on a win.
    /// </summary>
    CardNumberData[] _cardNums = new CardNumberData[2];
    CardTextData[] _cardTexts = new CardTextData[2];
    /// <summary>
    /// Stays false until TutorialEnds, blocking the tap that starts chaos.
    /// </summary>
    bool _premissionToChaos = false;
    /// <summary>
    /// Time of the last normal tap; the idle routine restores icons once more than 5 seconds have
    /// passed.
    /// </summary>
    float _lastCloudTappedIn = 0;
    Color _shadowColor = new Color(0, 0, 0, 0.3f);
    WaitForSeconds _idleCounterWait;


    /// <summary>
    /// Builds the pool and scatters the first clouds inside the parent so the sky is not empty
    /// during SpawnClouds' initial delay. The radii are computed once here from the parent's rect.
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
        SetupPool();

        currentAngle =0;
        targetAngle = 0;

        _windDir= AngleToVector(currentAngle);

        spawnTimer = Random.Range(minSpawnDelay, maxSpawnDelay);
        // With the default 60 slots this is min(30, 10) = 10 starting clouds.
        int initial = Mathf.Min(_poolSize/2, 10);

        // Example: a 1920 by 1080 parent gives _maxHalf 960, a spawn radius of 1216 and a despawn
        // radius of 1260 with the default distances.
        _maxHalf = Mathf.Max(_cloudParent.rect.width * 0.5f, _cloudParent.rect.height * 0.5f);
        _radius = _maxHalf + spawnDistanceFromEdge;
        _despawnRadius = _maxHalf + despawnDistanceFromEdge;

        for (int i = 0; i < initial; i++)
        {
            int idx = _poolQueue.Dequeue();
            Cloud cl = _pool[idx];
            RectTransform rt = cl.image.rectTransform;
            if (_cloudSprites != null && _cloudSprites.Length > 0)
            {
                int randSpriteNum= Random.Range(0, _cloudSprites.Length);
                cl.SetSprite(_cloudSprites[randSpriteNum]);
                // The shadow uses the same index, so _cloudSpritesShadows needs at least as many
                // entries as _cloudSprites.
                shadowPool[idx].sprite = _cloudSpritesShadows[randSpriteNum];
            }
            speeds[idx] = Random.Range(minSpeed, maxSpeed);
            // Starting clouds may sit anywhere in the rect; their shadows take the same position
            // on the first UpdateClouds.
            rt.anchoredPosition = new Vector2(Random.Range(-_cloudParent.rect.width * 0.5f, _cloudParent.rect.width * 0.5f),
                                             Random.Range(-_cloudParent.rect.height * 0.5f, _cloudParent.rect.height * 0.5f));
            cl.gameObject.SetActive(true);
            shadowPool[idx].gameObject.SetActive(true);
            activeClouds.Add(idx);
        }

        _timerAnimator = _timerSlider.GetComponent<Animator>();
        _idleCounterWait = new WaitForSeconds(2);
    }

    void OnEnable()
    {
        // OnEnable runs on every enable, so these routines start again if the component is enabled
        // after FadeOutAllRoutine has stopped them.
        _spawnerCoroutine = StartCoroutine(SpawnClouds());
        _windChangerCoroutine = StartCoroutine(ChangeTheWind());
        StartCoroutine(DeactiveCloudCounterRepeatedly());
    }

    void Update()
    {
        UpdateClouds(Time.deltaTime);
    }

    /// <summary>
    /// CloudResultCard later reads index 0 or 1 of both arrays.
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
    /// Passes the win pair (index 1) or the loss pair (index 0) to AssetBundleManager.
    /// </summary>
    public void CloudResultCard(bool isWin)
    {
        if (isWin)
        {
            AssetBundleManager.instance.InsertToCardsList(_cardTexts[1], _cardNums[1]);
        }
        else
        {
            AssetBundleManager.instance.InsertToCardsList(_cardTexts[0], _cardNums[0]);
        }
    }

    /// <summary>
    /// Allows spawning again and fades back the snapshotted clouds; with no snapshot only the
    /// permission changes.
    /// </summary>
    public void FadeInClouds(float f)
    {
        _spawnPermission = true;
        StartCoroutine(FadeInAllRoutine(f));
    }

    /// <summary>
    /// Stops new spawns at once; the routine then fades the current clouds, frees their slots and
    /// disables this component.
    /// </summary>
    public void FadeOutClouds(float f)
    {
        _spawnPermission = false;
        StartCoroutine(FadeOutAllRoutine(f));
    }

    public void DespawnMe(GameObject gObj)
    {
    }

    /// <summary>
    /// Called when the 20-second timer ends: no new clouds spawn, clouds already out keep moving,
    /// and the round is judged once the last one has left.
    /// </summary>
    public void CancelCloudChaosEvent()
    {
        Debug.Log("CancelCloudChaosEvent");
        StopCoroutine(_spawnerCoroutine);
        _timerAnimator.SetTrigger("TimesUp");
    }

    public void TutorialEnds()
    {
        _premissionToChaos = true;
    }
    #region Spawn/Recycle

    /// <summary>
    /// Creates every cloud and shadow up front, inactive, and queues each slot as free. The alpha
    /// threshold makes taps on mostly transparent pixels miss the cloud. Random noise offsets
    /// between 0 and 100 keep the clouds' vertical wobbles out of step.
    /// </summary>
    void SetupPool()
    {
        _pool = new Cloud[_poolSize];
        shadowPool= new Image[_poolSize];
        speeds = new float[_poolSize];
        noiseOffsets = new float[_poolSize];

        for (byte i = 0; i < _poolSize; i++)
        {
            Image go = Instantiate(_cloudPrefab, _cloudParent);
            go.alphaHitTestMinimumThreshold = 0.5f;
            go.gameObject.SetActive(false);
            _pool[i] = go.GetComponent<Cloud>();
            _pool[i].index = i;
            _pool[i].image = go;
            _pool[i].animator = go.GetComponent<Animator>();
            _poolQueue.Enqueue(i);
            speeds[i] = 0f;
            noiseOffsets[i] = Random.value * 100f;

            Image go_sh = Instantiate(_cloudShadowPrefab, _cloudShadowParent);
            go_sh.gameObject.SetActive(false);
            shadowPool[i] = go_sh;
        }
    }
    #endregion

    /// <summary>
    /// Turns the wind by up to 90 degrees either way, then waits ((target / 30) + 10) * 2 seconds
    /// before the next turn: target 0 waits 20 s, 60 waits 24 s and -90 waits 14 s.
    /// </summary>
    IEnumerator ChangeTheWind()
    {
        targetAngle = 0;
        while (true)
        {
            yield return new WaitForSeconds(((targetAngle / 30) + 10) * 2);
            targetAngle = Random.Range(-90f, 90f) + currentAngle;
            // MoveTowardsAngle returns the target itself once it is within one step, which ends
            // this loop; the vector is refreshed every frame so clouds turn smoothly.
            while (currentAngle != targetAngle)
            {
                currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, windAngleChangeSpeed * Time.deltaTime);
                _windDir = AngleToVector(currentAngle);
                yield return null;
            }

        }
    }

    /// <summary>
    /// Snaps the wind straight down (270) during chaos or straight up (90) otherwise, with no
    /// gradual turn.
    /// </summary>
    void ChangeTheWindInChaos()
    {
        if (_chaosIsRunning)
        {
            targetAngle = 270;
            currentAngle = 270;
            _windDir = AngleToVector(targetAngle);
        }
        else
        {
            targetAngle = 90;
            currentAngle = 90;
            _windDir = AngleToVector(targetAngle);
        }

    }
    /// <summary>
    /// Example: 0 gives (1, 0), 90 gives (0, 1) and 270 gives (0, -1).
    /// </summary>
    Vector2 AngleToVector(float angle)
    {
        float rad = angle * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
    }

    /// <summary>
    /// After 3 seconds, spawns one cloud per wait while spawning is allowed and a slot is free;
    /// _spawnCooldown is read again on every wait.
    /// </summary>
    IEnumerator SpawnClouds()
    {
        yield return new WaitForSeconds(3f);

        while (true)
        {
            if (_spawnPermission && _poolQueue.Count > 0)
            {
                int index = _poolQueue.Dequeue();
                Cloud cl = _pool[index];
                // Turns the Cloud component back on, because a tap turns it off so a bursting
                // cloud cannot be tapped twice.
                cl.enabled = true;
                RectTransform rt = cl.image.rectTransform;

                // One roll picks both the sprite and the storm chance: the remainder is the
                // sprite, and a quotient of 0 marks a storm candidate. Example: 4 sprites and a
                // chance of 15 roll 0 to 59; 0 to 3 are candidates, 4 in 60 or 1 in 15, while 37
                // gives sprite 1 and no storm.
                int randNum = Random.Range(0, (_cloudSprites.Length) * _chanceOfStromCloudeInEvery);
                cl.SetSprite(_cloudSprites[randNum % _cloudSprites.Length]);
                shadowPool[index].sprite = _cloudSpritesShadows[randNum % _cloudSprites.Length];
                cl.image.enabled = true;
                // اگر ابر خاص پیدا شد و چاوس در حال اجرا بود، ابر را طوفانی کن!
                if (_chaosIsRunning && randNum / _cloudSprites.Length == 0)
                {
                    cl.isStorm=true;
                    cl.image.color = Color.black;
                }

                speeds[index] = Random.Range(minSpeed, maxSpeed);
                // Clouds appear upwind, on the spawn circle opposite the wind and within 45
                // degrees either side, so they drift across the view. Example: wind at 0 (blowing
                // right) spawns them between 135 and 225 degrees, on the left.
                Vector2 windDir = _windDir.normalized;
                float windAngleDeg = Mathf.Atan2(windDir.y, windDir.x) * Mathf.Rad2Deg;
                float spawnAngleRange = 45f;
                float spawnAngleDeg = windAngleDeg + 180f + Random.Range(-spawnAngleRange, spawnAngleRange);
                float spawnAngleRad = spawnAngleDeg * Mathf.Deg2Rad;
                Vector2 spawnPos = new Vector2(Mathf.Cos(spawnAngleRad), Mathf.Sin(spawnAngleRad)) * _radius;

                rt.anchoredPosition = spawnPos;
                shadowPool[index].rectTransform.anchoredPosition= spawnPos;

                cl.gameObject.SetActive(true);
                shadowPool[index].gameObject.SetActive(true);
                activeClouds.Add(index);
            }
            else
            {
                // Reached both while spawning is paused and when every slot is in use.
                Debug.Log("Run Out Of Cloud!!!!!!!!!!!!!");
            }

            yield return new WaitForSeconds(_spawnCooldown);
        }
    }

    /// <summary>
    /// Moves each active cloud along the wind plus a vertical Perlin wobble and recycles those past
    /// the despawn circle. The list is walked backwards so RemoveAt does not skip the next entry.
    /// </summary>
    void UpdateClouds(float dt)
    {
        float t = Time.time * noiseFreq;
        for (var i = activeClouds.Count - 1; i >= 0; i--)
        {
            int idx = activeClouds[i];
            Cloud col = _pool[idx];
            RectTransform rt = col.image.rectTransform;
            Vector2 pos = rt.anchoredPosition;

            // Noise of roughly 0 to 1 is mapped to -1 to 1, so the wobble reaches about
            // noiseStrength units per second up or down and is not scaled by _chaosMultiplier.
            float n = (Mathf.PerlinNoise(t + noiseOffsets[idx], 0f) - 0.5f) * 2f;
            // Example: speed 10 at multiplier 20 moves 200 units per second along the wind.
            Vector2 move = _windDir * speeds[idx] * _chaosMultiplier + Vector2.up * (n * noiseStrength);

            pos += move * dt;
            rt.anchoredPosition = pos;
            shadowPool[idx].rectTransform.anchoredPosition = pos;

            if (pos.magnitude >= _despawnRadius)
            {
                // Storm styling is reset before the slot returns, since SpawnClouds only sets it
                // and does not clear it.
                if (col.isStorm)
                {
                    col.SetColorWhite();
                    col.isStorm = false;
                }
                col.gameObject.SetActive(false);
                shadowPool[idx].gameObject.SetActive(false);
                _poolQueue.Enqueue(idx);
                activeClouds.RemoveAt(i);

                // Timer full and every slot back in the queue means the last chaos cloud has left;
                // CloudBurstAnimation runs the same check for bursts.
                if (_chaosIsRunning && _timerSlider.value >= 1f && _poolQueue.Count == _poolSize)
                {
                    StartCoroutine(LastCloudOfChaos());
                }
            }
        }
    }

    /// <summary>
    /// Snapshots the active clouds, fades them and their shadows from alpha 1 to 0 over the
    /// duration, then frees their slots. The RGB comes from slot 0's image; only alpha changes.
    /// </summary>
    IEnumerator FadeOutAllRoutine(float duration)
    {
        lastFadedOutClouds.Clear();
        foreach (int i in activeClouds)
            lastFadedOutClouds.Add(i);

        float t = 0f;

        Color c = _pool[0].image.color;

        while (t < duration)
        {
            float a = 1f - (t / duration);
            // alpha always start from 1
            c.a = a;

            foreach (int i in lastFadedOutClouds)
            {
                _pool[i].image.color = c;
                shadowPool[i].color= c;
            }

            t += Time.deltaTime;
            yield return null;
        }

        foreach (int i in lastFadedOutClouds)
        {
            _pool[i].image.gameObject.SetActive(false);
            shadowPool[i].gameObject.SetActive(false);
            _poolQueue.Enqueue(i);
            activeClouds.Remove(i);
        }
        // Disabling the component stops only Update, so its coroutines are stopped here; OnEnable
        // starts them again.
        StopAllCoroutines();
        enabled = false;
    }

    /// <summary>
    /// Reactivates the snapshotted clouds transparent at their old positions, removes them from the
    /// free queue and ramps their alpha from 0 to 1.
    /// </summary>
    IEnumerator FadeInAllRoutine(float duration)
    {
        // Nothing to restore when no fade-out has run or its clouds were already restored.
        if (lastFadedOutClouds.Count == 0)
            yield break;

        foreach (int i in lastFadedOutClouds)
        {
            _pool[i].image.color = new Color(1, 1, 1, 0);
            _pool[i].image.gameObject.SetActive(true);

            shadowPool[i].color = new Color(1, 1, 1, 0);
            shadowPool[i].gameObject.SetActive(true);

            activeClouds.Add(i);
        }
        // The restored clouds are in use again, so they leave the free queue.
        _poolQueue = new Queue<int>(_poolQueue.Except(lastFadedOutClouds));

        float t = 0f;

        Color c = _pool[0].image.color;

        while (t < duration)
        {
            float a = t / duration;
            c.a = a;

            foreach (int i in lastFadedOutClouds)
            {
                _pool[i].image.color= c;
                shadowPool[i].color = c;
            }

            t += Time.deltaTime;
            yield return null;
        }

        // guaranteed final opacity
        c.a = 1;
        foreach (int i in lastFadedOutClouds)
        {
            _pool[i].image.color = c;
            shadowPool[i].color = c;
        }

        lastFadedOutClouds.Clear();
    }
    #region CloudClick
    /// <summary>
    /// Routes a tap by phase: during chaos it changes the score, at one remaining icon after the
    /// tutorial it starts pre-chaos, and otherwise it counts an icon down. The chaos-start branch
    /// is the only one that does not burst the cloud.
    /// </summary>
    public void CloudTapped(int cloudIndex, bool isStorm = false)
    {
        _totalNumberOfTappedCloud++;

        if (_chaosIsRunning)
        {
            if (isStorm)
            {
                // Storm clouds cost 3 points and normal clouds give 1. Example: 10 normal and 2
                // storm taps give 10 - 6 = 4, so the slider shows 0.5 + 4/160 = 0.525; 80 points
                // fill it.
                _cloudNeedToChaos -= 3;
            }
            else
            {
                _cloudNeedToChaos += 1;
            }

            _scoreSlider.value = 0.5f + (_cloudNeedToChaos / 160f);
            _scoreNumText.text = _cloudNeedToChaos.ToString();
            _pool[cloudIndex].enabled = false;
            StartCoroutine(CloudBurstAnimation(cloudIndex));
            PlayRandomPopSFX();
        }
        else if (_cloudNeedToChaos == 1 && _premissionToChaos)
        {


            AudioManager.instance.PlaySFX(_dogCryingSFX);
            // Multiplier 20 with the wind straight up blows the current clouds off the top fast,
            // while stopping the spawner and wind turns keeps anything from replacing them.
            _chaosMultiplier = 20;
            StopCoroutine(_windChangerCoroutine);
            StopCoroutine(_spawnerCoroutine);
            targetAngle = 90;
            currentAngle = 90;
            _windDir = AngleToVector(targetAngle);
        
            MenuManager.instance.ChaosCloudStarted(1);
            _preChaosIsRunning = true;
            StartCoroutine(ChaosEvent());
            // Counts 1 down to 0 and lights the last icon; the tapped cloud is not burst, and
            // WorldMap follows it for about a second instead.
            _cloudNeedToChaos--;
            _cloudCounter[_cloudNeedToChaos].color = Color.white;
            WorldMap.instance.WatchWithoutScale(_pool[cloudIndex].transform.position,0.5f);
            StartCoroutine(MoveWithCloud(_pool[cloudIndex].transform));
        }
        else
        {
            _lastCloudTappedIn = Time.time;
            // The count stops at 0. Icon 0 is lit only by the chaos-start branch, so a tap
            // reaching 0 before TutorialEnds leaves it dark.
            if (_cloudNeedToChaos > 0) _cloudNeedToChaos--;
            if(_cloudNeedToChaos > 0)
            {
                // Example: the first tap takes 5 to 4 and lights icon 4.
                _cloudCounter[_cloudNeedToChaos].color = Color.white;

            }
            _pool[cloudIndex].enabled = false;
            StartCoroutine(CloudBurstAnimation(cloudIndex));
            PlayRandomPopSFX();
        }
    }

    void PlayRandomPopSFX()
    {
        // Picks a clip from the time in milliseconds rather than Random. Example: Time.time
        // 12.3456 gives 12345 and, with 3 clips, index 0.
        AudioManager.instance.PlaySFX(_popSFX[(int)(Time.time * 1000)%_popSFX.Length]);
    }

    /// <summary>
    /// Pre-chaos staging: hides the party sliders and buttons, after 1 s shows the question panel
    /// and resets both sliders, and 5 s later starts chaos. Chaos reuses _cloudNeedToChaos as a
    /// score from 0, spawns every 0.1 s with the wind straight down and runs the 20-second Timer.
    /// </summary>
    IEnumerator ChaosEvent()
    {
        CardManager.instance.ShowPartiesSlider(1,false);
        CardManager.instance.ShowPartiesSlider(2,false);
        CardManager.instance.ShowPartiesSlider(3,false);
        _buttons.SetActive(false);
        yield return new WaitForSeconds(1f);
        _chaosDataParentAnimator.gameObject.SetActive(true);
        _chaosDataParentAnimator.SetTrigger("ShowQuestion");
        _scoreSlider.value = 0.5f;
        _timerSlider.value = 0;
        _scoreNumText.text = "0";

        yield return new WaitForSeconds(5f);
        _cloudCounter[0].transform.parent.gameObject.SetActive(false);

        StartCoroutine(WorldMap.instance.ShakeTransform(transform,25,20,25,0.5f,3));
        AudioManager.instance.PlaySFX(_stampedeSFX);
        _chaosIsRunning = true;
        _preChaosIsRunning = false;
        _cloudNeedToChaos = 0;
        _spawnCooldown = 0.1f;
        targetAngle = 270;
        currentAngle = 270;
        _windDir = AngleToVector(targetAngle);
        _spawnerCoroutine = StartCoroutine(SpawnClouds());
        StartCoroutine(Timer());
    }

    /// <summary>
    /// Plays the burst animation for 0.4 s with the shadow already hidden, then clears storm
    /// styling and frees the slot.
    /// </summary>
    IEnumerator CloudBurstAnimation(int cloudIndex)
    {
        Cloud cl = _pool[cloudIndex];
        cl.animator.enabled = true;
        shadowPool[cloudIndex].gameObject.SetActive(false);
        yield return new WaitForSeconds(0.4f);
        cl.animator.enabled = false;

        if (cl.isStorm)
        {
            cl.SetColorWhite();
            cl.isStorm = false;
        }
        cl.gameObject.SetActive(false);
        // A cloud that drifted past the despawn circle during its burst is already back in the pool.
        if (activeClouds.Remove(cloudIndex))
            _poolQueue.Enqueue(cloudIndex);

        if (_chaosIsRunning && _timerSlider.value >= 1f && _poolQueue.Count == _poolSize)
        {
            StartCoroutine(LastCloudOfChaos());
        }
    }


    /// <summary>
    /// Fills the timer slider from 0 to 1 over 20 seconds, stopping early if chaos ends. Starting
    /// one frame's delta below 0 makes the first value shown about 0.
    /// </summary>
    IEnumerator Timer()
    {
        float t = 0;
        t -= Time.deltaTime;

        while (_chaosIsRunning && t < 20)
        {
            t += Time.deltaTime;
            _timerSlider.value = t/20;
            yield return null;
        }
        CancelCloudChaosEvent();
    }

    /// <summary>
    /// Judges the round half a second after the last cloud leaves: more than 79 points, where the
    /// score slider is full, wins. It then restores normal play and restarts spawning and wind; the
    /// wind stays straight down until ChangeTheWind's first 20-second wait ends.
    /// </summary>
    IEnumerator LastCloudOfChaos()
    {
        yield return new WaitForSeconds(0.5f);
        if (_cloudNeedToChaos > 79)
        {
            CloudResultCard(true);
            MenuManager.instance.ChaosCloudWin(1);
        }
        else
        {
            CloudResultCard(false);
            MenuManager.instance.ChaosCloudLost(1);
        }

        // Back to five counter icons, normal speed and a 5-second spawn rate.
        _cloudNeedToChaos = 5;
        _chaosIsRunning = false;
        _chaosMultiplier = 1f;
        _spawnCooldown = 5;
        _buttons.SetActive(true);
        yield return new WaitForSeconds(1f);

        WorldMap.instance.CancelCloudChaosEvent();
        _spawnerCoroutine = StartCoroutine(SpawnClouds());
        _windChangerCoroutine = StartCoroutine(ChangeTheWind());
        yield return new WaitForSeconds(0.5f);
        _chaosDataParentAnimator.gameObject.SetActive(false);
        WorldMap.instance.CancelCloudChaosEvent();


        CardManager.instance.ShowPartiesSlider(1, true);
        CardManager.instance.ShowPartiesSlider(2, true);
        CardManager.instance.ShowPartiesSlider(3, true);
        _cloudCounter[0].transform.parent.gameObject.SetActive(true);

        DeactiveAllCloudCounter();
    }

    /// <summary>
    /// Every 2 seconds outside chaos and pre-chaos, once more than 5 seconds have passed since the
    /// last tap, dims icon _cloudNeedToChaos and raises the count, stopping at 5. Example: taps
    /// take 5 to 3 with icons 4 and 3 lit; idling dims icon 3, then icon 4.
    /// </summary>
    IEnumerator DeactiveCloudCounterRepeatedly()
    {

        while (true)
        {
            if(!_chaosIsRunning && !_preChaosIsRunning && _cloudNeedToChaos != 5)
            {
                if (Time.time - _lastCloudTappedIn > 5)
                {
                    _cloudCounter[_cloudNeedToChaos].color = _shadowColor;
                    _cloudNeedToChaos += 1;
                }

            }
            yield return _idleCounterWait;
        }
    }

    /// <summary>
    /// Dims every icon after a round, matching the count's reset to 5.
    /// </summary>
    void DeactiveAllCloudCounter()
    {
        foreach (Image im in _cloudCounter)
        {
            im.color = _shadowColor;
        }
    }

    /// <summary>
    /// Moves the map with the tapped cloud for about one second by passing WorldMap its movement
    /// each frame, then asks for the full view. Panning begins one frame after the tap.
    /// </summary>
    IEnumerator MoveWithCloud(Transform watchingCloud)
    {
        float duration= 1;
        Vector3 previousPosition = watchingCloud.position;
        yield return null;
        WorldMap.instance.StartMoveWithSoldier();
        while (duration > 0)
        {
            WorldMap.instance.MoveWithSoldier(watchingCloud.position- previousPosition);
            previousPosition = watchingCloud.position;
            duration -= Time.deltaTime;
            yield return null;
        }
        WorldMap.instance.CloudChaosNeedsFullView();
    }
    #endregion
}
