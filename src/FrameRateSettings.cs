using System;
using UnityEngine;
using UnityEngine.SceneManagement;

// Single owner of the engine frame-rate configuration.
// VSync ON  -> Application.targetFrameRate = -1 (engine defers to vSync);
//              QualitySettings.vSyncCount = divider, where fps = display refresh / divider.
// VSync OFF -> vSyncCount = 0; targetFrameRate = <FPS cap> (applied as-is),
//              or -1 (engine default) when MaxFps = Unlimited.
public static class FrameRateSettings
{
    public const int DefaultMaxFps = 60;
    public const bool DefaultVSync = true;
    public const int MinVSyncFps = 30; // VSync is offered only if the display can hit at least this many fps.
    public static readonly int[] MaxFpsOptions = { 30, 60, 120, 144, 0 }; // 0 = Unlimited
    private const int MaxVSyncDivider = 3;

    private const string VSyncKey = "Settings.VSync";
    private const string MaxFpsKey = "Settings.MaxFps";
    private const string VSyncDividerKey = "Settings.VSyncDivider";

    public static bool VSync { get; private set; } = DefaultVSync;
    public static int MaxFps { get; private set; } = DefaultMaxFps;
    public static int VSyncDivider { get; private set; } = 1;

    // False on mobile, where only the FPS cap is used.
    public static bool VSyncSupported => !Application.isMobilePlatform;
    public static bool VSyncActive => VSyncSupported && VSync;

    public static event Action Changed;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        Load();
        Apply();
        // QualitySettings.vSyncCount can be reset per scene by URP assets; re-apply on every load.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Apply();
    }

    // Display refresh rate; falls back to DefaultMaxFps if it can't be determined.
    public static int DisplayRefreshRate()
    {
        int rate = Mathf.RoundToInt((float)Screen.currentResolution.refreshRateRatio.value);
        // Zero or negative rates, which happen when the refresh rate is not reported, are treated
        // as DefaultMaxFps.
        return rate > 0 ? rate : DefaultMaxFps;
    }

    // Number of vSync dividers (1..N) the display supports without dropping below MinVSyncFps.
    public static int VSyncDividerCount
    {
        get
        {
            int rate = DisplayRefreshRate();
            int count = 1;
            // The loop stops once refresh / (count + 1) would fall below MinVSyncFps. For example,
            // 144Hz gives 3 (48fps), 60Hz gives 2 (30fps), and 50Hz gives 1.
            while (count < MaxVSyncDivider && (float)rate / (count + 1) >= MinVSyncFps)
                count++;
            return count;
        }
    }

    /// <summary>
    /// The stored divider can be larger than the current display allows, for instance after moving
    /// to a lower-refresh monitor. It is clamped here so the saved value is kept. On a 60Hz display
    /// the count is 2, so a saved 3 applies as 2.
    /// </summary>
    public static int EffectiveVSyncDivider => Mathf.Clamp(VSyncDivider, 1, VSyncDividerCount);

    // Eg, VSync on, display @120Hz, divider = 2 -> 60fps
    public static int VSyncFps => Mathf.RoundToInt((float)DisplayRefreshRate() / EffectiveVSyncDivider);

    public static void SetVSync(bool on)
    {
        // Unchanged values return early, so there is no save, no re-apply and no Changed event.
        if (VSync == on) return;

        VSync = on;
        PlayerPrefs.SetInt(VSyncKey, on ? 1 : 0);
        PlayerPrefs.Save();

        Apply();
        Changed?.Invoke();
    }

    public static void SetMaxFps(int fps)
    {
        fps = SanitizeMaxFps(fps);
        if (MaxFps == fps) return;

        MaxFps = fps;
        PlayerPrefs.SetInt(MaxFpsKey, fps);
        PlayerPrefs.Save();

        Apply();
        Changed?.Invoke();
    }

    public static void SetVSyncDivider(int divider)
    {
        divider = Mathf.Clamp(divider, 1, MaxVSyncDivider);
        if (VSyncDivider == divider) return;

        VSyncDivider = divider;
        PlayerPrefs.SetInt(VSyncDividerKey, divider);
        PlayerPrefs.Save();

        Apply();
        Changed?.Invoke();
    }

    // VSync on: steps the vSync divider (higher = lower fps). VSync off: steps the FPS cap.
    public static void StepFrameRate(int direction)
    {
        if (VSyncActive)
        {
            int count = VSyncDividerCount;
            int current = EffectiveVSyncDivider - 1; // 0-based
            // Subtracting the direction makes a positive step move to a lower divider, which means
            // a higher fps. With a count of 3, index 0 stepped by +1 wraps to 2, the slowest
            // divider.
            int next = Wrap(current - direction, count); // Next => higher fps => lower divider, index down
            SetVSyncDivider(next + 1);
        }
        else
        {
            int index = Array.IndexOf(MaxFpsOptions, MaxFps);
            // A value that is not in the list steps from the default's position instead of from
            // -1.
            if (index < 0) index = Array.IndexOf(MaxFpsOptions, DefaultMaxFps);
            SetMaxFps(MaxFpsOptions[Wrap(index + direction, MaxFpsOptions.Length)]);
        }
    }

    public static void Apply()
    {
        if (Application.isMobilePlatform)
        {
            QualitySettings.vSyncCount = 0;
            // On mobile, Unlimited is capped at the display refresh rate rather than -1, and vSync
            // is always forced off, whatever value VSync holds.
            Application.targetFrameRate = MaxFps > 0 ? MaxFps : DisplayRefreshRate();
            return;
        }

        if (VSync)
        {
            QualitySettings.vSyncCount = EffectiveVSyncDivider;
            Application.targetFrameRate = -1; // defer to vSync
        }
        else
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = MaxFps > 0 ? MaxFps : -1; // 0 (Unlimited) -> engine default
        }
    }

    private static void Load()
    {
        VSync = PlayerPrefs.GetInt(VSyncKey, DefaultVSync ? 1 : 0) != 0;
        MaxFps = SanitizeMaxFps(PlayerPrefs.GetInt(MaxFpsKey, DefaultMaxFps));
        VSyncDivider = Mathf.Clamp(PlayerPrefs.GetInt(VSyncDividerKey, 1), 1, MaxVSyncDivider);
    }

    private static int SanitizeMaxFps(int fps)
    {
        // Any value that is not an offered option, including saved values edited outside the menu,
        // becomes DefaultMaxFps.
        return Array.IndexOf(MaxFpsOptions, fps) >= 0 ? fps : DefaultMaxFps;
    }

    private static int Wrap(int index, int count)
    {
        // The second modulo keeps negative indices in range. For example, Wrap(-1, 5) gives ((-1 %
        // 5) + 5) % 5 = 4, where a plain % would return -1.
        return ((index % count) + count) % count;
    }
}
