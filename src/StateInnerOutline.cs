using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One state's outline renderer. Each StateButton's Image gets its own material instance, cloned from
/// _outlineMaterialSource, that carries the border color and thickness, the sprite's UV sub-rect,
/// the conquest wipe uniforms and the hover/selection color pulse.
/// </summary>
[RequireComponent(typeof(Image))]
public class StateInnerOutline : MonoBehaviour
{
    [Header("Reference")]
    [Tooltip("Material made from the UI/StateInnerOutline shader. Only set this manually - a per-state instance is created from it at runtime.")]
    [SerializeField] private Material _outlineMaterialSource;

    private Image _image;

    /// <summary>The per-state material instance currently assigned to Image.material.</summary>
    private Material _materialInstance;
    /// <summary>Last owner passed to RefreshFromOwner.</summary>
    private PuzzleShapeOutline _owner;
    /// <summary>
    /// Owner whose current fill is drawn behind the wipe front; null shows clear.
    /// </summary>
    private PuzzleShapeOutline _wipeAttacker;
    private bool _wipeActive;
    private float _wipeProgress;
    private Color _wipeLineColor;
    private bool _highlightActive;
    private PuzzleShapeOutline _highlightPreviousOwner;
    /// <summary>
    /// Fallback previous fill for a pulse when no previous owner is given.
    /// </summary>
    private Color? _highlightAlternateFillWash;
    /// <summary>Owner that currently holds this state's image as a cutout while highlighted.</summary>
    private PuzzleShapeOutline _highlightCutoutOwner;

    private void Awake()
    {
        _image = GetComponent<Image>();

        /// <summary>
        /// A missing material source just disables this feature instead of throwing.
        /// </summary>
        if (_outlineMaterialSource == null)
        {
            Debug.LogWarning("StateInnerOutline on " + name + ": Outline Material Source is unassigned - inner outline disabled.", this);
            // Every public entry point checks _materialInstance, so leaving it null turns them all
            // into no-ops.
            enabled = false;
            return;
        }

        // This first clone exists only so RefreshFromOwner passes its null guard; it is replaced
        // and destroyed straight away.
        _materialInstance = new Material(_outlineMaterialSource);
        RefreshFromOwner();
    }

    /// <summary>
    /// Re-reads the owner whenever this state is re-parented, since the owning territory may have changed.
    /// </summary>
    private void OnTransformParentChanged()
    {
        // The guard skips refresh when Awake disabled the component for a missing source.
        if (_materialInstance != null)
            RefreshFromOwner();
    }

    /// <summary>
    /// Resolves the owning PuzzleShapeOutline from the parents and rebuilds the material.
    /// </summary>
    [ContextMenu("Refresh From Owner")]
    public void RefreshFromOwner()
    {
        RefreshFromOwner(GetComponentInParent<PuzzleShapeOutline>());
    }

    /// <summary>
    /// Overload for callers that already have the owning PuzzleShapeOutline in hand.
    /// </summary>
    public void RefreshFromOwner(PuzzleShapeOutline owner)
    {
        if (_materialInstance == null) return;

        _owner = owner;
        // Runs before the material rebuild so a cutout held by the previous owner moves to the new
        // one.
        SyncHighlightCutout();

        /// <summary>
        /// Custom values win; without an owner the custom values are used as well.
        /// </summary>
        _lastColor = _useCustomColor || owner == null ? _customColor : owner.outlineColor;
        // The owner's width is halved, so a 10 px territory border gives a 5 px inner band.
        _lastThicknessPx = _useCustomThickness || owner == null ? _customThicknessPx : owner.outlineWidthPx * 0.5f;

        /// <summary>
        /// Builds a fresh instance with the current wipe state baked in and assigns it directly to Image.material.
        /// </summary>
        AssignNewMaterial(BuildMaterial(_wipeActive, _wipeProgress, _wipeDirection, _wipeLineColor, _wipeFillTint));
    }

    #region Conquest wipe

    /// <summary>
    /// Starts or updates the conquest wipe on this state's sprite: progress along the given direction,
    /// the color of the wipe front line and the fill tint. The attacker's current fill is used behind the front.
    /// </summary>
    public void SetConquestWipe(float progress, Vector2 direction, Color lineColor, Color fillTint, PuzzleShapeOutline attacker = null)
    {
        if (_materialInstance == null)
            return;

        _wipeActive = true;
        _wipeProgress = Mathf.Clamp01(progress);
        // A zero or near-zero direction falls back to right, because normalizing it would give no
        // usable direction.
        _wipeDirection = direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector2.right;
        _wipeLineColor = lineColor;
        _wipeFillTint = fillTint;
        _wipeAttacker = attacker;
        // LateUpdate reapplies these values every frame while the wipe is active, so the
        // attacker's fill stays current.
        UpdateWipeMaterials();
    }

    /// <summary>
    /// Turns the conquest wipe off without touching the color pulse uniforms.
    /// </summary>
    public void ClearConquestWipe()
    {
        if (_materialInstance == null)
            return;

        _wipeActive = false;
        _wipeAttacker = null;
        // Pushes the off flag once; LateUpdate stops updating after this.
        UpdateWipeMaterials();
    }

    #endregion

    #region Color pulse

    /// <summary>
    /// Tints this state's sprite for hover/selection.
    /// </summary>
    public void SetColorPulse(Color fillColor, Color? lineColor = null, PuzzleShapeOutline previousOwner = null, Color? alternateFillWash = null, bool affectsBorder = true)
    {
        if (_materialInstance == null) return;

        /// <summary>
        /// lineColor sets only the ring color (defaults to fillColor when omitted).
        /// alternateFillWash is used as the previous fill when there is no previous owner.
        /// </summary>
        _highlightActive = true;
        // Stored values are re-sent each frame by LateUpdate while the pulse is active.
        _highlightAffectsBorder = affectsBorder;
        _highlightColor = fillColor;
        _highlightLineColor = lineColor ?? fillColor;
        _highlightPreviousOwner = previousOwner;
        _highlightAlternateFillWash = alternateFillWash;
        UpdateHighlightMaterials();
    }

    /// <summary>
    /// Stops the current color pulse.
    /// </summary>
    public void ClearColorPulse()
    {
        if (_materialInstance == null) return;

        /// <summary>
        /// Nulls the wash too so a later SetColorPulse with no fallback doesn't
        /// inherit a stale color from a previous highlight.
        /// </summary>
        _highlightActive = false;
        _highlightPreviousOwner = null;
        _highlightAlternateFillWash = null;
        // Runs before the uniforms are pushed so the owner drops this cutout in the same frame the
        // pulse ends.
        SyncHighlightCutout();
        UpdateHighlightMaterials();
    }

    private void LateUpdate()
    {
        if (_wipeActive)
            UpdateWipeMaterials();
        // The fills are read again each frame, so owner color changes during a hover show up at
        // once.
        if (_highlightActive)
            UpdateHighlightMaterials();
    }

    /// <summary>
    /// Makes sure the Image uses this state's material instance and pushes the wipe uniforms to it.
    /// </summary>
    private void UpdateWipeMaterials()
    {
        // Reassigns the instance if something else swapped the Image's material.
        if (_image.material != _materialInstance)
            _image.material = _materialInstance;

        ApplyWipeProperties(_materialInstance);

        /// <summary>
        /// The material used for rendering can differ from Image.material (e.g. when masked),
        /// so it gets the same values.
        /// </summary>
        Material rendering = _image.materialForRendering;
        if (rendering != _materialInstance)
            ApplyWipeProperties(rendering);
    }

    private void ApplyWipeProperties(Material mat)
    {
        mat.SetFloat(WipeActiveId, _wipeActive ? 1f : 0f);
        mat.SetFloat(WipeProgressId, _wipeProgress);
        mat.SetVector(WipeDirectionId, _wipeDirection);
        mat.SetColor(WipeLineColorId, _wipeLineColor);
        mat.SetColor(WipeFillTintId, _wipeFillTint);

        // Read from the owner every call so the side being taken over shows its live fill.
        Color currentFill = _owner != null ? _owner.CurrentFillColor : Color.clear;
        mat.SetColor(WipeDefenderFillId, currentFill);

        Color attackerFill = _wipeAttacker != null ? _wipeAttacker.CurrentFillColor : Color.clear;
        mat.SetColor(WipeAttackerFillId, attackerFill);
    }

    /// <summary>
    /// Makes sure the Image uses this state's material instance, keeps the cutout in sync
    /// and pushes the highlight uniforms to it.
    /// </summary>
    private void UpdateHighlightMaterials()
    {
        if (_image.material != _materialInstance)
            _image.material = _materialInstance;

        SyncHighlightCutout();
        ApplyHighlightProperties(_materialInstance);

        /// <summary>
        /// The material used for rendering can differ from Image.material, so it gets the same values.
        /// </summary>
        Material rendering = _image.materialForRendering;
        if (rendering != _materialInstance)
            ApplyHighlightProperties(rendering);
    }

    /// <summary>
    /// While highlighted, this state's image is registered as a cutout on its owner;
    /// otherwise it is removed from whichever owner held it.
    /// </summary>
    private void SyncHighlightCutout()
    {
        PuzzleShapeOutline targetCutoutOwner = _highlightActive ? _owner : null;
        // Returning early avoids re-adding or removing the same cutout every frame while the pulse
        // lasts.
        if (targetCutoutOwner == _highlightCutoutOwner) return;

        if (_highlightCutoutOwner != null)
            _highlightCutoutOwner.RemoveCutout(_image, this);
        if (targetCutoutOwner != null)
            targetCutoutOwner.AddCutout(_image, this, false);

        _highlightCutoutOwner = targetCutoutOwner;
    }

    private void ApplyHighlightProperties(Material mat)
    {
        mat.SetFloat(HighlightActiveId, _highlightActive ? 1f : 0f);
        mat.SetColor(HighlightColorId, _highlightColor);
        mat.SetColor(HighlightLineColorId, _highlightLineColor);
        mat.SetFloat(HighlightAffectsEdgeId, _highlightAffectsBorder ? 1f : 0f);

        Color currentFill = _owner != null ? _owner.CurrentFillColor : Color.clear;
        mat.SetColor(HighlightCurrentFillId, currentFill);

        // A previous owner wins over the wash; with neither, the previous fill is clear.
        Color previousFill = _highlightPreviousOwner != null
            ? _highlightPreviousOwner.CurrentFillColor
            : (_highlightAlternateFillWash ?? Color.clear);
        mat.SetColor(HighlightPreviousFillId, previousFill);
    }

    #endregion

    #region Material Lifecycle

    private Material BuildMaterial(bool wipeActive, float wipeProgress, Vector2 wipeDirection, Color lineColor, Color fillTint)
    {
        /// <summary>
        /// A brand-new material instance with every uniform this component uses.
        /// </summary>
        Material mat = new Material(_outlineMaterialSource);

        ApplySpriteUvRect(mat);
        mat.SetColor(OutlineColorId, _lastColor);
        mat.SetFloat(OutlineThicknessId, _lastThicknessPx);

        mat.SetFloat(WipeActiveId, wipeActive ? 1f : 0f);
        mat.SetFloat(WipeProgressId, wipeProgress);
        mat.SetVector(WipeDirectionId, wipeDirection);
        mat.SetColor(WipeLineColorId, lineColor);
        mat.SetColor(WipeFillTintId, fillTint);
        mat.SetFloat(WipeSerrationFreqId, _wipeSerrationFrequency);
        mat.SetFloat(WipeSerrationAmpId, _wipeSerrationAmplitude);
        mat.SetFloat(WipeSoftnessId, _wipeSoftness);
        mat.SetFloat(WipeFrontLineWidthId, _wipeFrontLineWidth);
        // Keeps an active pulse visible across a rebuild.
        ApplyHighlightProperties(mat);

        return mat;
    }

    /// <summary>
    /// Passes the sprite's sub-rect inside its texture, in normalized 0-1 terms, so the shader
    /// can map packed atlas UVs back to the sprite's own space.
    /// </summary>
    private void ApplySpriteUvRect(Material mat)
    {
        Sprite sprite = _image.sprite;
        // Without a sprite or texture the rect uniform keeps the source material's value.
        if (sprite == null || sprite.texture == null) return;

        Texture texture = sprite.texture;
        // For example, a 100x50 sprite at (200,100) in a 1000x500 atlas gives (0.2, 0.2, 0.3,
        // 0.3).
        Vector4 rect = new Vector4(
            sprite.rect.x / texture.width,
            sprite.rect.y / texture.height,
            (sprite.rect.x + sprite.rect.width) / texture.width,
            (sprite.rect.y + sprite.rect.height) / texture.height);

        mat.SetVector(SpriteUvRectId, rect);
    }

    /// <summary>
    /// Swaps _materialInstance for a newly supplied material, assigns it to the Image
    /// and destroys the previous instance.
    /// </summary>
    private void AssignNewMaterial(Material newMaterial)
    {
        Material previousInstance = _materialInstance;
        _materialInstance = newMaterial;
        // The new material is assigned before the old one is destroyed, so the Image never points
        // at a destroyed material.
        _image.material = _materialInstance;

        if (previousInstance != null)
            Destroy(previousInstance);
    }

    private void OnDestroy()
    {
        /// <summary>
        /// Removes this state's cutout from its owner before the component goes away.
        /// </summary>
        if (_highlightCutoutOwner != null)
            _highlightCutoutOwner.RemoveCutout(_image, this);

        if (_materialInstance != null)
            Destroy(_materialInstance);
    }

    #endregion

    [Header("Override (leave off to inherit from the owning territory's border)")]
    [SerializeField] private bool _useCustomColor = false;
    [SerializeField] private Color _customColor = Color.white;
    [SerializeField] private bool _useCustomThickness = false;
    [SerializeField] private float _customThicknessPx = 5f;

    #region Conquest wipe settings

    /// <summary>
    /// Shape of the wipe seam, tunable from the Inspector.
    /// </summary>
    [Header("Conquest wipe (driven per-frame by WarsManager during an attack - see SetConquestWipe)")]
    [SerializeField] private float _wipeSerrationFrequency = 10f;
    [SerializeField] private float _wipeSerrationAmplitude = 0.06f;
    [SerializeField] private float _wipeSoftness = 0.03f;
    [Tooltip("Width (in this sprite's own local 0-1 space) of the crisp line riding the wipe front - the main visible signal, styled like the state's own outline band.")]
    [SerializeField] private float _wipeFrontLineWidth = 0.03f;
    private Vector2 _wipeDirection = Vector2.right;
    private Color _wipeFillTint = Color.white;

    #endregion

    #region Color pulse settings

    /// <summary>
    /// Fill color of the current highlight, set through SetColorPulse.
    /// </summary>
    private Color _highlightColor = Color.white;
    /// <summary>
    /// Ring color only (defaults to _highlightColor when SetColorPulse gets no lineColor).
    /// </summary>
    private Color _highlightLineColor = Color.white;
    private bool _highlightAffectsBorder = true;

    #endregion

    #region Resolved outline values

    /// <summary>
    /// Outline color and thickness resolved by the last RefreshFromOwner.
    /// </summary>
    private Color _lastColor = Color.white;
    private float _lastThicknessPx = 5f;

    #region Shader property ids

    /// <summary>
    /// Cached ids avoid string hashing on the per-frame SetFloat/SetColor calls.
    /// </summary>
    private static readonly int OutlineColorId = Shader.PropertyToID("_OutlineColor");
    private static readonly int OutlineThicknessId = Shader.PropertyToID("_OutlineThicknessPx");
    private static readonly int SpriteUvRectId = Shader.PropertyToID("_SpriteUvRect");
    private static readonly int WipeActiveId = Shader.PropertyToID("_WipeActive");
    private static readonly int WipeProgressId = Shader.PropertyToID("_WipeProgress");
    private static readonly int WipeDirectionId = Shader.PropertyToID("_WipeDirection");
    private static readonly int WipeLineColorId = Shader.PropertyToID("_WipeLineColor");
    private static readonly int WipeFillTintId = Shader.PropertyToID("_WipeFillTint");
    private static readonly int WipeDefenderFillId = Shader.PropertyToID("_WipeDefenderFill");
    private static readonly int WipeAttackerFillId = Shader.PropertyToID("_WipeAttackerFill");
    private static readonly int WipeSerrationFreqId = Shader.PropertyToID("_WipeSerrationFreq");
    private static readonly int WipeSerrationAmpId = Shader.PropertyToID("_WipeSerrationAmp");
    private static readonly int WipeSoftnessId = Shader.PropertyToID("_WipeSoftness");
    private static readonly int WipeFrontLineWidthId = Shader.PropertyToID("_WipeFrontLineWidth");
    private static readonly int HighlightActiveId = Shader.PropertyToID("_HighlightActive");
    private static readonly int HighlightColorId = Shader.PropertyToID("_HighlightColor");
    private static readonly int HighlightLineColorId = Shader.PropertyToID("_HighlightLineColor");
    private static readonly int HighlightAffectsEdgeId = Shader.PropertyToID("_HighlightAffectsEdge");
    private static readonly int HighlightCurrentFillId = Shader.PropertyToID("_HighlightCurrentFill");
    private static readonly int HighlightPreviousFillId = Shader.PropertyToID("_HighlightPreviousFill");

    #endregion

    /// <summary>
    /// True when the Image is currently using this state's own material instance.
    /// </summary>
    public bool IsMaterialBound => _image != null && _materialInstance != null && _image.material == _materialInstance;

    /// <summary>
    /// Text report of this instance's binding state and the outline values its material actually holds.
    /// </summary>
    public string DebugDescribe()
    {
        bool bound = IsMaterialBound;
        Color actualOutline = _materialInstance != null ? _materialInstance.GetColor(OutlineColorId) : Color.clear;
        // -1 marks that no instance exists.
        float actualThickness = _materialInstance != null ? _materialInstance.GetFloat(OutlineThicknessId) : -1f;
        string imageShader = _image != null && _image.material != null ? _image.material.shader.name : "<none>";
        return string.Format(
            "{0}: sourceAssigned={1} materialInstance={2} imageUsesInstance={3} imageShader={4} matColor=({5:F2},{6:F2},{7:F2},{8:F2}) matThickness={9} useCustomColor={10} useCustomThickness={11}",
            name,
            _outlineMaterialSource != null,
            _materialInstance != null,
            bound,
            imageShader,
            actualOutline.r, actualOutline.g, actualOutline.b, actualOutline.a,
            actualThickness,
            _useCustomColor, _useCustomThickness);
    }
    #endregion
}
