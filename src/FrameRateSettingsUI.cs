/*
 * Shows and edits the VSync and max-FPS options held by the static FrameRateSettings, in the
 * language picked by AssetBundleManager. The toggle and buttons only forward input to
 * FrameRateSettings, and the panel redraws solely in Refresh. Refresh runs on enable, on
 * FrameRateSettings.Changed, and from Update when the language or the style source's font differs
 * from what was last drawn. It writes the texts and toggle state, then ApplyStyle copies the font
 * and sets alignment.
 */
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FrameRateSettingsUI : MonoBehaviour
{
    /// <summary>
    /// Every text array is read with CurrentLanguage, which returns only 0 or 1, so each needs
    /// exactly two entries in that order.
    /// </summary>
    private static readonly string[] VSyncTitles = { "VSync", "همگام\u200Cسازی عمودی" };
    private static readonly string[] VSyncLabels = { "Enabled", "فعال" };
    private static readonly string[] MaxFpsTitles = { "Max FPS", "حداکثر فریم" };
    private static readonly string[] UnlimitedLabels = { "Unlimited", "نامحدود" };
    private static readonly string[] VSyncNotes =
    {
        "Prevents screen tearing. Recommended.",
        "از پاره شدن تصویر جلوگیری می\u200Cکند. روشن بودنش پیشنهاد می\u200Cشود."
    };
    private static readonly string[] VSyncFpsNotes =
    {
        "Other values are unavailable while VSync is on.",
        "مقادیر دیگر وقتی همگام\u200Cسازی عمودی روشن است در دسترس نیستند."
    };

    [Header("VSync")]
    [SerializeField] private GameObject _vSyncRoot;
    [SerializeField] private RTLTextMeshPro _vSyncTitle;
    [SerializeField] private Toggle _vSyncToggle;
    [SerializeField] private TMP_Text _vSyncToggleLabel;
    [SerializeField] private RTLTextMeshPro _vSyncNote;

    [Header("Max FPS")]
    [SerializeField] private RTLTextMeshPro _maxFpsTitle;
    [SerializeField] private RTLTextMeshPro _maxFpsValue;
    [SerializeField] private Button _maxFpsPrevButton;
    [SerializeField] private Button _maxFpsNextButton;
    [SerializeField] private RTLTextMeshPro _maxFpsNote;

    [Header("Style")]
    [SerializeField] private TMP_Text _styleSource;

    /// <summary>
    /// Last drawn font and language. Update compares against them; -1 matches no language, so it
    /// forces the next Refresh.
    /// </summary>
    private TMP_FontAsset _shownFont;
    private int _shownLanguage = -1;

    private void Awake()
    {
        // Each reference may be left empty in the inspector; every use checks for null.
        if (_vSyncToggle != null)
        {
            _vSyncToggle.onValueChanged.AddListener(OnVSyncToggled);
        }

        if (_maxFpsPrevButton != null)
        {
            _maxFpsPrevButton.onClick.AddListener(OnPrevClicked);
        }

        if (_maxFpsNextButton != null)
        {
            _maxFpsNextButton.onClick.AddListener(OnNextClicked);
        }
    }

    /// <summary>
    /// Removes the listeners added in Awake so they live exactly as long as this component.
    /// </summary>
    private void OnDestroy()
    {
        if (_vSyncToggle != null)
        {
            _vSyncToggle.onValueChanged.RemoveListener(OnVSyncToggled);
        }

        if (_maxFpsPrevButton != null)
        {
            _maxFpsPrevButton.onClick.RemoveListener(OnPrevClicked);
        }

        if (_maxFpsNextButton != null)
        {
            _maxFpsNextButton.onClick.RemoveListener(OnNextClicked);
        }
    }

    private void OnEnable()
    {
        // Subscribed only while enabled, paired with the removal in OnDisable, so a hidden panel
        // does no redraws.
        FrameRateSettings.Changed += Refresh;
        // Covers a language change made while this panel was closed.
        _shownLanguage = -1;
        _shownFont = null;
        Refresh();
    }

    private void OnDisable()
    {
        FrameRateSettings.Changed -= Refresh;
    }

    // Refreshes when the language or the style source's font changes while the panel is open.
    private void Update()
    {
        // Checked every frame but Refresh runs only on a change. With no style source, only the
        // language is compared.
        if (CurrentLanguage() != _shownLanguage
            || (_styleSource != null && _styleSource.font != _shownFont))
        {
            Refresh();
        }
    }

    private void OnVSyncToggled(bool isOn)
    {
        FrameRateSettings.SetVSync(isOn);
    }

    private void OnPrevClicked()
    {
        FrameRateSettings.StepFrameRate(-1);
    }

    private void OnNextClicked()
    {
        FrameRateSettings.StepFrameRate(1);
    }

    private void Refresh()
    {
        int language = CurrentLanguage();
        _shownLanguage = language;

        if (_vSyncRoot != null)
        {
            // Hides the whole VSync row where FrameRateSettings reports it unsupported.
            _vSyncRoot.SetActive(FrameRateSettings.VSyncSupported);
        }

        if (_vSyncToggle != null)
        {
            // Setting the toggle without notify keeps the redraw from calling OnVSyncToggled and
            // so SetVSync again.
            _vSyncToggle.SetIsOnWithoutNotify(FrameRateSettings.VSync);
        }

        SetText(_vSyncTitle, VSyncTitles[language]);
        SetText(_vSyncToggleLabel, VSyncLabels[language]);
        SetText(_maxFpsTitle, MaxFpsTitles[language]);
        SetText(_vSyncNote, VSyncNotes[language]);

        // The shown value is picked in order: VSyncFps while VSync is active, the Unlimited label
        // for MaxFps 0 or below, otherwise the number; MaxFps 60 with VSync inactive shows 60, and
        // -1 shows Unlimited.
        bool vSyncActive = FrameRateSettings.VSyncActive;
        string fpsText;
        if (vSyncActive)
        {
            fpsText = FrameRateSettings.VSyncFps.ToString();
        }
        else if (FrameRateSettings.MaxFps <= 0)
        {
            fpsText = UnlimitedLabels[language];
        }
        else
        {
            fpsText = FrameRateSettings.MaxFps.ToString();
        }

        SetText(_maxFpsValue, fpsText);
        // The note is emptied when VSync is inactive rather than hidden, so its space stays in the
        // layout.
        SetText(_maxFpsNote, vSyncActive ? VSyncFpsNotes[language] : "");

        ApplyStyle(language);
    }

    private void ApplyStyle(int lang)
    {
        if (_styleSource == null)
        {
            return;
        }

        // Recording the font lets Update stop refreshing until the style source's font changes
        // again.
        _shownFont = _styleSource.font;
        // Language 1 is right-aligned and all others left-aligned; only these four texts get
        // alignment, while the toggle label and value get just the font.
        TextAlignmentOptions alignment = lang == 1
            ? TextAlignmentOptions.Right
            : TextAlignmentOptions.Left;

        TMP_Text[] texts = { _vSyncTitle, _maxFpsTitle, _vSyncNote, _maxFpsNote };
        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i] == null)
            {
                continue;
            }

            texts[i].font = _styleSource.font;
            texts[i].alignment = alignment;
        }

        if (_vSyncToggleLabel != null)
        {
            _vSyncToggleLabel.font = _styleSource.font;
        }

        if (_maxFpsValue != null)
        {
            _maxFpsValue.font = _styleSource.font;
        }
    }

    private static void SetText(TMP_Text text, string value)
    {
        if (text == null)
        {
            return;
        }

        // RTL texts are always assigned; plain texts only when the value differs, so unchanged
        // text is not rewritten.
        if (text is RTLTextMeshPro rtl)
        {
            rtl.text = value;
        }
        else if (text.text != value)
        {
            text.text = value;
        }
    }

    private static int CurrentLanguage()
    {
        if (AssetBundleManager.instance == null)
        {
            return 0;
        }

        // Any index other than 1 falls back to 0, as does a missing manager.
        return AssetBundleManager.instance.CurrentLanguageIndex == 1 ? 1 : 0;
    }
}
