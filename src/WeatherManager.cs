/*
 * Drives a screen-space weather overlay in Unity. It has two scrolling layers, a light one and a
 * heavy one, whose shader offsets Update advances every frame, a tinted overlay image whose alpha
 * is faded, and timed sound loops. The public calls start staged coroutine sequences for winter or
 * rain coming, here and gone; these slide the layers down the canvas, fade the overlay and then
 * ramp the scroll speed and angle. _weatherStep records how far the sequences got, so
 * ContinueTheWeather can rebuild a saved point by snapping finished stages to their end state
 * instead of animating them. The helpers tell the layers apart by comparing a material with
 * _aLotMaterial, and a single static instance is kept.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WeatherManager : MonoBehaviour
{
    private bool _b = false;

    [Header("Winter")]
    [SerializeField] private Canvas _canvasLowLayer;
    [SerializeField] private Canvas _canvasHighLayer;
    [SerializeField] private RectTransform _snowNotMuch;
    [SerializeField] private RectTransform _snowALot;
    [SerializeField] private Material _snowNotMuchMaterial;
    [SerializeField] private Material _snowALotMaterial;
    [SerializeField] private RectTransform _rainNotMuch;
    [SerializeField] private RectTransform _rainALot;
    [SerializeField] private Material _rainNotMuchMaterial;
    [SerializeField] private Material _rainALotMaterial;
    [SerializeField] private Image _frozenScreen;
    [SerializeField] private Image _frozenColorImage;
    [SerializeField] private Image _stormColorImage;
    [SerializeField] private Image _thunder;

    [Header("Parameters")]
    [SerializeField] private float _aLotSpeed;
    [SerializeField] private float _aLotAngle;
    [SerializeField] private float _notMuchSpeed;
    [SerializeField] private float _notMuchAngle;

    [Header("Audio")]
    [SerializeField] private AudioClip _thunderSFX;
    [SerializeField] private AudioClip _rainSFX;
    [SerializeField] private AudioClip _windSFX;
    [SerializeField] private AudioClip _blizzardSFX;
    
    /// <summary>
    /// These are running offset totals sent to the materials each frame; they only accumulate and
    /// are never reset.
    /// </summary>
    private float _aLotSnowOffsetX = 0f;
    private float _aLotSnowOffsetY = 0f;
    private float _notMuchSnowOffsetX = 0f;
    private float _notMuchSnowOffsetY = 0f;

    private float width;
    private float _canvasHeight;

    /// <summary>
    /// These hold the active layer pair and materials: the snow set from Start and WinterIsComing,
    /// or the rain set from RainIsComing. All sequences and helpers work through these references.
    /// </summary>
    private RectTransform _notMuch;
    private RectTransform _aLot;

    private Material _notMuchMaterial;
    private Material _aLotMaterial;

    /// <summary>
    /// The first holds the wind loop so WinterIsHere can stop it; the second holds the blizzard
    /// loop so WinterGone can stop it.
    /// </summary>
    private Coroutine _tempCoroutine1;
    private Coroutine _tempCoroutine2;
    
    /// <summary>
    /// Values set here are 0 (not started), 1 (fading in), 3 (light layer in), 4 to 6 (heavy
    /// stages), 8 (ramp started) and 9 (clearing). 2 and 7 appear only as the saved forms of 3 and
    /// 8 that WeatherState returns.
    /// </summary>
    private int _weatherStep = 0;

    public static WeatherManager instance;

    private void Awake()
    {
        // DestroyImmediate removes the whole second GameObject, so instance keeps pointing at the
        // first manager.
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    private void Start()
    {
        // The canvas height is read once here; every slide target is 0, -height or -2 × height.
        RectTransform tempCanvasLowLayerRectTransform = _canvasLowLayer.GetComponent<RectTransform>();
        _canvasHeight = tempCanvasLowLayerRectTransform.rect.height;

        // Defaulting to the snow set gives Update non-null materials before any weather call.
        _notMuch = _snowNotMuch;
        _aLot = _snowALot;
        _notMuchMaterial = _snowNotMuchMaterial;
        _aLotMaterial = _snowALotMaterial;
    }
    public void SetWeatherState(int weatherStep)
    {
        // Storing the step first lets ContinueTheWeather choose which stages to snap and which to
        // animate.
        _weatherStep = weatherStep;
        ContinueTheWeather();
    }
    private void Update()
    {
        // Example: with speed -0.1, a 60 fps frame adds about -0.00167, which is -0.1 of offset
        // per second.
        _aLotSnowOffsetY += (Time.deltaTime / 1) * _aLotSpeed;
        _aLotSnowOffsetX += (Time.deltaTime / 1) * _aLotAngle;
        _aLotMaterial.SetFloat("_OffsetX", _aLotSnowOffsetX);
        _aLotMaterial.SetFloat("_OffsetY", _aLotSnowOffsetY);

        _notMuchSnowOffsetY += (Time.deltaTime / 1) * _notMuchSpeed;
        _notMuchSnowOffsetX += (Time.deltaTime / 1) * _notMuchAngle;
        _notMuchMaterial.SetFloat("_OffsetX", _notMuchSnowOffsetX);
        _notMuchMaterial.SetFloat("_OffsetY", _notMuchSnowOffsetY);
    }

    public void WinterIsComing()
    {
        _frozenColorImage.gameObject.SetActive(false);
        _stormColorImage.gameObject.SetActive(false);

        _notMuch = _snowNotMuch;
        _aLot = _snowALot;

        _notMuchMaterial = _snowNotMuchMaterial;
        _aLotMaterial = _snowALotMaterial;

        // Subtracting the overlay's own alpha zeroes it but keeps its RGB, so the fade starts from
        // transparent.
        _frozenScreen.color -= new Color(0, 0, 0, _frozenScreen.color.a);
        _frozenScreen.enabled = true;

        _tempCoroutine1 = StartCoroutine(WindSound());

        StartCoroutine(WinterIsComingAnimationSequel());
    }

    /// <summary>
    /// The wind plays 20 times, 5 seconds apart, for about 100 seconds, and then the loop ends.
    /// </summary>
    private IEnumerator WindSound()
    {
        for (int i = 0; i < 20; i++)
        {
            AudioManager.instance.PlaySFX(_windSFX);
            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// There is a 5-second lead-in, then 20 plays 9 seconds apart.
    /// </summary>
    private IEnumerator Blizzardound()
    {
        yield return new WaitForSeconds(5);
        for (int i = 0; i < 20; i++)
        {
            AudioManager.instance.PlaySFX(_blizzardSFX);
            yield return new WaitForSeconds(9);
        }
    }

    /// <summary>
    /// The rain plays 20 times, 60 seconds apart. Its handle is not stored, so only
    /// StopAllCoroutines in StopTheWeather ends it early.
    /// </summary>
    private IEnumerator RainSound()
    {
        for (int i = 0; i < 20; i++)
        {
            AudioManager.instance.PlaySFX(_rainSFX);
            yield return new WaitForSeconds(60);
        }
    }

    public void RainIsComing()
    {
        _frozenColorImage.gameObject.SetActive(false);
        _stormColorImage.gameObject.SetActive(false);

        _notMuch = _rainNotMuch;
        _aLot = _rainALot;

        _notMuchMaterial = _rainNotMuchMaterial;
        _aLotMaterial = _rainALotMaterial;

        // The Image component stays disabled until WinterIsComing enables it again, so the later
        // alpha steps in the rain sequence change its color while it is not drawn.
        _frozenScreen.enabled = false;

        StartCoroutine(RainSound());

        StartCoroutine(RainIsComingAnimationSequel());
    }

    /// <summary>
    /// Step 0 plays the fade-in and waits 6 seconds. Any other step sets the overlay alpha to its
    /// end value 0.1 at once. The light layer then scrolls in and the step becomes 3.
    /// </summary>
    private IEnumerator WinterIsComingAnimationSequel()
    {
        if (_weatherStep == 0)
        {
            StartCoroutine(FreezeScreenAnimation(0.1f, 1));

            // Saving during the fade reads 1, which ContinueTheWeather sends back here; that path
            // takes the else branch and snaps the alpha.
            _weatherStep = 1;

            yield return new WaitForSeconds(6);
        }
        else
        {
            JumpIntoFreezeScreenStep(0.1f);
        }
        // The slide is not awaited, so the step is already 3 while the light layer is still
        // moving.
        StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, true));

        _weatherStep = 3;
    }

    private IEnumerator RainIsComingAnimationSequel()
    {
        if (_weatherStep == 0)
        {
            StartCoroutine(FreezeScreenAnimation(0.1f, 1));
            _weatherStep = 1;
            yield return new WaitForSeconds(6);
        }
        else
        {
            // This snaps the alpha to 1, while the animated branch above ends at 0.1.
            JumpIntoFreezeScreenStep(1f);
        }

        // At -1.6 the layer moves about 2704 units per second, against 169 for snow. On a
        // 1080-unit canvas, rain arrives in about 0.4 seconds and snow in about 6.4.
        StartCoroutine(StartSnowing(-1.6f, _notMuch, _notMuchMaterial, true));
         
        _weatherStep = 3;
    }

    public void WinterIsHere()
    {
        _frozenColorImage.gameObject.SetActive(true);
        // The wind handle is null if WinterIsComing never ran, for example when resuming straight
        // into this stage.
        if (_tempCoroutine1 != null)
        {
            StopCoroutine(_tempCoroutine1);
        }
        _tempCoroutine2 = StartCoroutine(Blizzardound());

        StartCoroutine(WinterIsHereAnimationSequel());
    }

    public void RainIsHere()
    {
        _stormColorImage.gameObject.SetActive(true);

        StartCoroutine(Thunder());
        StartCoroutine(RainIsHereAnimationSequel());
    }
    /// <summary>
    /// Each cycle shows three flashes at alpha 0.4, 0.25 and 0.1 with short gaps, keeping the
    /// image's RGB, then plays the sound 1 second later and pauses 10 seconds. That is about 11.3
    /// seconds per cycle, or about 566 seconds for 50 cycles.
    /// </summary>
    private IEnumerator Thunder()
    {
        Color newColor = _thunder.color; 
        for (int i = 0; i < 50; i++)
        {

            _thunder.gameObject.SetActive(true);
            newColor = new Color(newColor.r, newColor.g, newColor.b, 0.4f);
            _thunder.color = newColor;
            yield return new WaitForSeconds(0.09f);
            _thunder.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.04f);

            _thunder.gameObject.SetActive(true);
            newColor = new Color(newColor.r, newColor.g, newColor.b, 0.25f);
            _thunder.color = newColor;
            yield return new WaitForSeconds(0.065f);
            _thunder.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.03f);

            _thunder.gameObject.SetActive(true);
            newColor = new Color(newColor.r, newColor.g, newColor.b, 0.1f);
            _thunder.color = newColor;
            yield return new WaitForSeconds(0.09f);
            _thunder.gameObject.SetActive(false);

            yield return new WaitForSeconds(1f);

            AudioManager.instance.PlaySFX(_thunderSFX);
            yield return new WaitForSeconds(10);
        }
    }

    /// <summary>
    /// There are three stages. Each one animates when the step matches it and otherwise snaps to
    /// its end state, so a resumed step replays only the stages it had not finished.
    /// </summary>
    private IEnumerator WinterIsHereAnimationSequel()
    {
        // A saved 2 first rebuilds the coming stage's end state and then continues as 3.
        if (_weatherStep == 2) JumpIntoFreezeScreenStep(0.1f);
        if (_weatherStep == 2) JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
        if (_weatherStep == 2) _weatherStep = 3;

        if (_weatherStep == 3)
        {
            // The overlay fade to 0.9 runs in parallel, while the heavy layer's slide is awaited
            // before the step moves on.
            StartCoroutine(FreezeScreenAnimation(0.9f, 0.5f));
            yield return StartCoroutine(StartSnowing(-0.1f, _aLot, _aLotMaterial, true));
            _weatherStep = 4;
            yield return new WaitForSeconds(3);
        }
        else
        {
            JumpIntoFreezeScreenStep(0.9f);
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
            JumpIntoSnowStep(-0.1f, _aLot, _aLotMaterial, true);
        }

        if (_weatherStep == 4)
        {
            _weatherStep = 5;

            // The step becomes 5 before the light layer slides from -height down to -2 × height
            // and is hidden. A save taken mid-slide therefore snaps the earlier stages and replays
            // only the return.
            yield return StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, false));
        }
        else
        {
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, false);
        }

        if (_weatherStep == 5)
        {
            _weatherStep = 6;

            // The light layer is moved under _canvasHighLayer and then slides in again from y = 0.
            _notMuch.transform.parent = _canvasHighLayer.transform;

            yield return StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, true));
            yield return new WaitForSeconds(3);
        }
        else
        {
            _notMuch.transform.parent = _canvasHighLayer.transform;
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
        }

        // Over 10 seconds the heavy speed goes from -0.1 to -0.5 and the light speed from -0.1 to
        // -0.3, and both angles go from 0 to 0.1. These ramps are not awaited, so the step reads 8
        // at once.
        StartCoroutine(ChangeValuesOfMaterials(10, _aLotMaterial, -0.4f, 0.1f));
        StartCoroutine(ChangeValuesOfMaterials(10, _notMuchMaterial, -0.2f, 0.1f));

        _weatherStep = 8;
    }

    private IEnumerator RainIsHereAnimationSequel()
    {
        // This follows the winter stages but uses the rain falling speed of -1.6.
        if (_weatherStep == 2) JumpIntoFreezeScreenStep(0.1f);
        if (_weatherStep == 2) JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, true);
        if (_weatherStep == 2) _weatherStep = 3;

        if (_weatherStep == 3)
        {
            StartCoroutine(FreezeScreenAnimation(0.9f, 0.5f));
            yield return StartCoroutine(StartSnowing(-1.6f, _aLot, _aLotMaterial, true));
            _weatherStep = 4;
            yield return new WaitForSeconds(3);
        }
        else
        {
            JumpIntoFreezeScreenStep(0.9f);
            JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, true);
            JumpIntoSnowStep(-1.6f, _aLot, _aLotMaterial, true);
        }

        if (_weatherStep == 4)
        {
            _weatherStep = 5;

            yield return StartCoroutine(StartSnowing(-1.6f, _notMuch, _notMuchMaterial, false));
        }
        else
        {
            JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, false);
        }

        if (_weatherStep == 5)
        {
            _weatherStep = 6;

            _notMuch.transform.parent = _canvasHighLayer.transform;

            yield return StartCoroutine(StartSnowing(-1.6f, _notMuch, _notMuchMaterial, true));
            yield return new WaitForSeconds(3);
        }
        else
        {
            JumpIntoSnowStep(-1.6f, _notMuch, _notMuchMaterial, true);
        }

        // The rain ramp lasts 1 second and turns the angle negative. For example, the heavy speed
        // goes from -1.6 to -2.0 and its angle from 0 to -0.1.
        StartCoroutine(ChangeValuesOfMaterials(1, _aLotMaterial, -0.4f, -0.1f));
        StartCoroutine(ChangeValuesOfMaterials(1, _notMuchMaterial, -0.2f, -0.1f));

        _weatherStep = 8;
    }

    /// <summary>
    /// Only the alpha changes; the RGB is copied from the current color.
    /// </summary>
    private void JumpIntoFreezeScreenStep(float targetValue)
    {
        _frozenScreen.gameObject.SetActive(true);
        _frozenScreen.color = new Color(_frozenScreen.color.r, _frozenScreen.color.g, _frozenScreen.color.b, targetValue);
    }
    /// <summary>
    /// Snaps a layer to its end state: placed at y = -canvas height, where StartSnowing leaves it.
    /// Which counters are set is chosen by comparing against _aLotMaterial. Any other material sets
    /// the light layer's values.
    /// </summary>
    private void JumpIntoSnowStep(float movingSpeed, RectTransform movingObject, Material materialll, bool _isComing)
    {
        if (_isComing == true)
        {
            movingObject.gameObject.SetActive(true);
            movingObject.anchoredPosition = new Vector2(0, -_canvasHeight);
            if (materialll == _aLotMaterial)
            {
                _aLotSpeed = movingSpeed;
                _aLotAngle = 0;
            }
            else
            {
                _notMuchSpeed = movingSpeed; 
                _notMuchAngle = 0;
            }
        }
        else
        {
            movingObject.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// This is the instant form of ChangeValuesOfMaterials. It adds the deltas rather than setting
    /// values, so two calls apply them twice.
    /// </summary>
    private void JumpIntoValuesOfMaterial(Material material, float totalSpeedDelta, float totalAngleDelta)
    {
        if (material == _aLotMaterial)
        {
            _aLotSpeed += totalSpeedDelta;
            _aLotAngle += totalAngleDelta;
        }
        else
        {
            _notMuchSpeed += totalSpeedDelta;
            _notMuchAngle += totalAngleDelta;
        }
    }
    /// <summary>
    /// Each frame adds targetValue × deltaTime / timee to the alpha only, because tempColor's RGB
    /// is 0. The rise is measured from the current alpha, and the last line forces the exact target
    /// after frame overshoot. Example: 0.9 over 0.5 seconds at 60 fps adds 0.03 per frame.
    /// </summary>
    private IEnumerator FreezeScreenAnimation(float targetValue, float timee)
    {
        Color tempColor = new Color(0, 0, 0, targetValue);

        _frozenScreen.gameObject.SetActive(true);

        float t = 0f;
        while (t < timee)
        {
            t += Time.deltaTime;
            _frozenScreen.color += tempColor * (Time.deltaTime / timee);

            yield return null;
        }

        _frozenScreen.color = new Color(_frozenScreen.color.r, _frozenScreen.color.g, _frozenScreen.color.b, targetValue);
    }
    /// <summary>
    /// An arriving layer restarts at y = 0 and stops at -height. A leaving layer starts from
    /// wherever it is, normally -height, and stops at -2 × height.
    /// </summary>
    private IEnumerator StartSnowing(float movingSpeed, RectTransform movingObject, Material materialll, bool _isComing)
    {
        float targetPosition;
        if (_isComing == true)
        {
            movingObject.anchoredPosition = new Vector2(0, 0);

            targetPosition = -_canvasHeight;
        }
        else
        {
            targetPosition = -_canvasHeight * 2;
        }

        movingObject.gameObject.SetActive(true);
        // Speed and angle are zeroed so the texture stays still while the layer slides.
        if (materialll == _aLotMaterial)
        {
            _aLotSpeed = 0;
            _aLotAngle = 0;
        }
        else
        {
            _notMuchSpeed = 0;
            _notMuchAngle = 0;
        }
        // The loop stops once y is at or below the target. The last frame can overshoot by one
        // step, and that is not corrected.
        while (movingObject.anchoredPosition.y > targetPosition) 
        {
            Vector2 pos = movingObject.anchoredPosition;
            // 1690 scales the speed into canvas units per second. Example: -0.1 × 1690 = -169
            // units per second, so a 1080-unit canvas takes about 6.4 seconds.
            pos.y += movingSpeed * Time.deltaTime*1690;
            movingObject.anchoredPosition = pos;
            yield return null;
        }

        // Only the speed is restored afterwards, so the angle stays 0 until a ramp or jump changes
        // it.
        if (materialll == _aLotMaterial)
        {
           _aLotSpeed = movingSpeed;
        }
        else
        {
            _notMuchSpeed = movingSpeed;
        }
    }
    /// <summary>
    /// The start values are captured when the call begins, so a ramp started while another is
    /// running builds on its partial values. A duration of 0 skips the loop and sets the targets at
    /// once.
    /// </summary>
    private IEnumerator ChangeValuesOfMaterials(float duration, Material material, float totalSpeedDelta, float totalAngleDelta)
    {
        if (material == _aLotMaterial)
        {
            float startSpeed = _aLotSpeed;
            float startAngle = _aLotAngle;

            float targetSpeed = startSpeed + totalSpeedDelta;
            float targetAngle = startAngle + totalAngleDelta;

            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);

                _aLotSpeed = Mathf.Lerp(startSpeed, targetSpeed, t);
                _aLotAngle = Mathf.Lerp(startAngle, targetAngle, t);

                yield return null;
            }
            _aLotSpeed = targetSpeed;
            _aLotAngle = targetAngle;
        }
        else
        {
            float startSpeed = _notMuchSpeed;
            float startAngle = _notMuchAngle;

            float targetSpeed = startSpeed + totalSpeedDelta;
            float targetAngle = startAngle + totalAngleDelta;

            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);

                _notMuchSpeed = Mathf.Lerp(startSpeed, targetSpeed, t);
                _notMuchAngle = Mathf.Lerp(startAngle, targetAngle, t);

                yield return null;
            }
            _notMuchSpeed = targetSpeed;
            _notMuchAngle = targetAngle;
        }
    }

    public void WinterGone()
    {
        // The wind loop was already stopped by WinterIsHere, so only the blizzard loop is still
        // live here.
        if (_tempCoroutine2 != null)
        {
            StopCoroutine(_tempCoroutine2);
        }
        StartCoroutine(WinterGoneAnimationSequel());
    }
    private IEnumerator WinterGoneAnimationSequel()
    {
        // A saved 7 rebuilds the full winter end state, including the ramped speed and angle, and
        // then continues as 8. Any step other than 7 or 8 leaves this sequence empty.
        if (_weatherStep == 7)
        {
            _weatherStep = 8;
            JumpIntoFreezeScreenStep(0.9f);
            JumpIntoSnowStep(-0.1f, _aLot, _aLotMaterial, true);
            JumpIntoSnowStep(-0.1f, _notMuch, _notMuchMaterial, true);
            JumpIntoValuesOfMaterial(_aLotMaterial, -0.4f, 0.1f);
            JumpIntoValuesOfMaterial(_notMuchMaterial, -0.2f, 0.1f);
        };
        if (_weatherStep == 8)
        {
            // The step becomes 9 before clearing starts, so a save taken during clearing reads 9
            // and ContinueTheWeather starts nothing.
            _weatherStep = 9;

            // The heavy speed goes from -0.5 to -0.2 and the light speed from -0.3 to -0.2, and
            // both angles go from 0.1 to 0. Only the light ramp is awaited, then the light layer
            // slides out, then the heavy one.
            StartCoroutine(ChangeValuesOfMaterials(10, _aLotMaterial, 0.3f, -0.1f));
            yield return StartCoroutine(ChangeValuesOfMaterials(10, _notMuchMaterial, 0.1f, -0.1f));
            yield return StartCoroutine(StartSnowing(-0.1f, _notMuch, _notMuchMaterial, false));
            yield return StartCoroutine(StartSnowing(-0.1f, _aLot, _aLotMaterial, false));
        }
    }

    public void StopTheWeather()
    {
        // This ends every coroutine of this component, including the sound loops and thunder.
        // _weatherStep and the speeds are left as they are, so Update keeps moving the offsets.
        StopAllCoroutines();
        _aLot.gameObject.SetActive(false);
        _notMuch.gameObject.SetActive(false);
        _frozenScreen.gameObject.SetActive(false);
        _frozenColorImage.gameObject.SetActive(false);
        _stormColorImage.gameObject.SetActive(false);
        _thunder.gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps a saved step onto the sequence that resumes it. 1 to 3 (2 is a saved 3) resume the
    /// coming stage, 4 to 8 (7 is a saved 8) the winter-here stage. A negative value is clamped to
    /// 0, and 9 or more starts nothing.
    /// </summary>
    public void ContinueTheWeather()
    {
        if (_weatherStep <= 0)
            _weatherStep = 0;
        else if (_weatherStep < 4)
            WinterIsComing();
        else if (_weatherStep < 9)
            WinterIsHere();
    }
    public int WeatherState
    { 
        get
        {
            // Reading the property decrements 3 to 2 and 8 to 7 and keeps that change in
            // _weatherStep. Those values make the resume paths snap the completed stage instead of
            // replaying it, and a second read returns the same lowered value.
            if (_weatherStep == 3 || _weatherStep == 8)
            {
                _weatherStep--;
            }
            return _weatherStep;
        }
    }

}
