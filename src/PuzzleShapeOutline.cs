/*
 * Draws the sprites of every child Image into one render texture, then turns that silhouette into
 * two overlay images: an outline band made by shader passes and a filled surface, shown on
 * RawImages this component creates under the reference parents. Awake copies the materials and
 * builds the two hidden displays, and RefreshOutline rebakes the textures and places the displays;
 * until a refresh finds non-empty bounds, the fill stays hidden and cutouts are not baked. Callers
 * register cutout Images by (image, requester) pair, and LateUpdate bakes them into mask textures
 * read by the two overlay materials. Update eases the fill color toward one of two colors chosen
 * by the world map's current scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleShapeOutline : MonoBehaviour
{
    [Header("رنگ و شکل نوار")]
    public Color outlineColor = Color.yellow;
    [Range(1, 32)]
    public int outlineWidthPx = 6;
    [Range(-64, 64)]
    public int gapPx = 0;

    [Header("هایلایتِ همسایه (وقتی بازیکن یکی از شهرهای خودش رو انتخاب می‌کنه)")]
    [Tooltip("وقتی یکی از شهرهای همین کشور همسایه‌ی شهرِ انتخاب‌شده‌ی بازیکن باشه، شیدرِ اون شهر (StateInnerOutline) به‌آرومی بینِ رنگِ خودش و همین رنگ pulse می‌کنه - نه یه تغییرِ ثابت. جایگزینِ مکانیزمِ قدیمیِ تیره‌کردنِ مستقیمِ Image.color شده - همون کاری که WarsManager.LowLightNeighbors/HighLightNeighbors قبلاً می‌کردن.")]
    public Color neighborHighlightColor = new Color(1f, 1f, 1f, 0.5f);

    [Header("سطح رنگیِ Zoom")]
    [Tooltip("رنگ/آلفای سطح وقتی مقیاس نقشه از fillVisibleBelowMapScale کمتره (zoom out). خودِ رنگ هم می‌تونه با حالت zoom-in فرق کنه، نه فقط آلفا.")]
    public Color fillColorZoomedOut = new Color(1f, 1f, 1f, 0.3f);
    [Tooltip("رنگ/آلفای سطح وقتی مقیاس نقشه از fillVisibleBelowMapScale بیشتره (zoom in). دیگه کامل ناپدید نمی‌شه — فقط به این رنگ/آلفا می‌ره (مثلاً یه آلفای خیلی کم).")]
    public Color fillColorZoomedIn = new Color(1f, 1f, 1f, 0.1f);
    [Tooltip("آستانه‌ی مقیاس نقشه (WorldMap.CurrentMapScale) که بین دو حالت بالا سوییچ می‌کنه. نوار outline در هر دو حالت همیشه سرجاشه.")]
    public float fillVisibleBelowMapScale = 0.7f;
    [Tooltip("چند ثانیه طول بکشه تا رنگِ سطح موقع رد شدن از آستانه، به‌آرومی از یک حالت به حالت دیگه برسه (به‌جای پرش یک‌دفعه‌ای).")]
    public float fillTransitionDuration = 0.4f;

    [Header("رفرنس‌ها")]
    [Tooltip("Material ساخته‌شده از شیدر Custom/PuzzleOutline. فقط همین را دستی ست کنید.")]
    public Material outlineMaterialSource;
    [Tooltip("اختیاری: Material ساخته‌شده از شیدر Custom/PuzzleFill. اگر خالی بمونه، خودکار از Shader.Find استفاده می‌شه — فقط اگه می‌خواید تو بیلدِ نهایی این شیدر حذف (strip) نشه، یه متریال از این شیدر بسازید و اینجا ست کنید.")]
    public Material fillMaterialSource;
    [Tooltip("اختیاری: Material ساخته‌شده از شیدر Custom/PuzzleOverlayCutout (نمایشِ outline/fill خودمون، بعلاوه‌ی امکانِ سوراخ‌کردنِ یک state خاص موقع حمله). اگر خالی بمونه، خودکار از Shader.Find استفاده می‌شه.")]
    public Material overlayCutoutMaterialSource;
    [SerializeField]
    private RectTransform _referenceParent;
    [Tooltip("اختیاری: امپتی‌آبجکتِ جداگانه‌ای که سطح رنگیِ fill (نه نوار outline) زیرش ساخته بشه — برای این‌که بشه جای این دو لایه رو تو سلسله‌مراتب/ترتیب رندر جدا از هم کنترل کرد. اگه خالی بمونه، از همون _referenceParent استفاده می‌شه.")]
    [SerializeField]
    private RectTransform _fillReferenceParent;

    /// <summary>
    /// Cutout requests keyed by the (image, requester) pair; cutOutline decides whether the image
    /// is also masked out of the outline band or only out of the fill.
    /// </summary>
    private readonly List<(Image image, Object requester, bool cutOutline)> _cutouts = new List<(Image, Object, bool)>();

    private Material _outlineMaterialInstance;
    private Material _fillMaterialInstance;
    private Material _overlayCutoutMaterialInstance;
    /// <summary>
    /// Copy of the overlay cutout material used by the outline display, so the outline and the fill
    /// can carry different masks and different _CutoutActive values.
    /// </summary>
    private Material _outlineOverlayMaterialInstance;

    /// <summary>
    /// Pass indices into the outline material: pass 0 turns a mask into the outline band, pass 1 is
    /// the one-direction blur run twice for edge smoothing.
    /// </summary>
    private const int OutlinePass = 0;
    private const int BlurPass = 1;
    private static readonly int CutoutActiveId = Shader.PropertyToID("_CutoutActive");
    private static readonly int EdgeSmoothTexelsId = Shader.PropertyToID("_EdgeSmoothTexels");
    private static readonly int BlurStepId = Shader.PropertyToID("_BlurStep");
    private static readonly int CutoutMaskId = Shader.PropertyToID("_CutoutMask");

    /// <summary>
    /// Mask for the fill overlay (every cutout), kept separate from the outline mask, which only
    /// holds cutouts flagged cutOutline.
    /// </summary>
    private RenderTexture _cutoutMaskRT;
    private RenderTexture _outlineCutoutMaskRT;
    /// <summary>
    /// Set whenever cutouts change or the outline texture is rebuilt; LateUpdate clears it once a
    /// bake succeeds.
    /// </summary>
    private bool _cutoutMaskDirty;
    private RenderTexture _persistentRT;
    private RenderTexture _fillPersistentRT;
    private Canvas _rootCanvas;
    private RectTransform _canvasRect;
    private RawImage _outlineDisplay;
    private RectTransform _displayRect;
    private RawImage _fillDisplay;
    private RectTransform _fillDisplayRect;
    private Color _currentFillColor;
    /// <summary>
    /// True only after a RefreshOutline that found non-empty bounds; it gates showing the fill and
    /// baking cutout masks.
    /// </summary>
    private bool _hasValidContent;
    private readonly Vector3[] _cornerCache = new Vector3[4];

    /// <summary>
    /// Counts consecutive refreshes that found empty bounds; it is reset on success and used to
    /// warn once every 15 failures.
    /// </summary>
    private int _pendingRetries;
    private const int MaxPendingRetries = 15;

    /// <summary>
    /// Reports transparent when the fill display is missing or inactive, so callers never read a
    /// stale color from a hidden surface.
    /// </summary>
    public Color CurrentFillColor => _fillDisplay != null && _fillDisplay.isActiveAndEnabled ? _fillDisplay.color : Color.clear;

    private void Awake()
    {
        _rootCanvas = GetComponentInParent<Canvas>();
        // Without a parent Canvas there is no scaleFactor to size textures by, so the component
        // disables itself and neither Update nor LateUpdate will run.
        if (_rootCanvas == null)
        {
            Debug.LogError($"PuzzleShapeOutline روی {name} داخل هیچ Canvas ای نیست.", this);
            enabled = false;
            return;
        }
        _canvasRect = _rootCanvas.transform as RectTransform;

        // Materials are copied so each outline gets its own colors, widths and mask textures
        // without changing the shared assets.
        if (outlineMaterialSource != null)
            _outlineMaterialInstance = new Material(outlineMaterialSource);
        if (fillMaterialSource != null)
            _fillMaterialInstance = new Material(fillMaterialSource);
        else
        {
            var shader = Shader.Find("Custom/PuzzleFill");
            if (shader != null) _fillMaterialInstance = new Material(shader);
            else Debug.LogError($"PuzzleShapeOutline روی {name}: شیدر Custom/PuzzleFill پیدا نشد.", this);
        }
        if (overlayCutoutMaterialSource != null)
            _overlayCutoutMaterialInstance = new Material(overlayCutoutMaterialSource);
        else
        {
            var shader = Shader.Find("Custom/PuzzleOverlayCutout");
            if (shader != null) _overlayCutoutMaterialInstance = new Material(shader);
            else Debug.LogError($"PuzzleShapeOutline روی {name}: شیدر Custom/PuzzleOverlayCutout پیدا نشد.", this);
        }
        // Cloned from the fill's overlay material, so it exists only when that shader or material
        // was found.
        if (_overlayCutoutMaterialInstance != null)
            _outlineOverlayMaterialInstance = new Material(_overlayCutoutMaterialInstance);

        // Starting at the zoomed-in color means the first visible frames ease from there toward
        // whichever color the map scale asks for.
        _currentFillColor = fillColorZoomedIn;

        CreateOwnDisplay();
    }

    /// <summary>
    /// Creates the fill first, so when both share one parent it is the earlier sibling and UI
    /// rendering draws it beneath the outline. Center anchors and pivot let sizeDelta act as the
    /// full size and anchoredPosition place the center. Both start disabled and ignore raycasts so
    /// they never block clicks on the states.
    /// </summary>
    private void CreateOwnDisplay()
    {
        var fillParent = _fillReferenceParent != null ? _fillReferenceParent : _referenceParent;

        var fillGo = new GameObject("Fill_" + name, typeof(RectTransform), typeof(RawImage));
        _fillDisplayRect = fillGo.GetComponent<RectTransform>();
        _fillDisplayRect.SetParent(fillParent, false);
        _fillDisplayRect.anchorMin = new Vector2(0.5f, 0.5f);
        _fillDisplayRect.anchorMax = new Vector2(0.5f, 0.5f);
        _fillDisplayRect.pivot = new Vector2(0.5f, 0.5f);
        _fillDisplay = fillGo.GetComponent<RawImage>();
        _fillDisplay.raycastTarget = false;
        _fillDisplay.color = _currentFillColor;
        _fillDisplay.material = _overlayCutoutMaterialInstance;
        _fillDisplay.enabled = false;

        var go = new GameObject("Outline_" + name, typeof(RectTransform), typeof(RawImage));
        _displayRect = go.GetComponent<RectTransform>();
        _displayRect.SetParent(_referenceParent, false);
        _displayRect.anchorMin = new Vector2(0.5f, 0.5f);
        _displayRect.anchorMax = new Vector2(0.5f, 0.5f);
        _displayRect.pivot = new Vector2(0.5f, 0.5f);
        _outlineDisplay = go.GetComponent<RawImage>();
        _outlineDisplay.raycastTarget = false;
        _outlineDisplay.material = _outlineOverlayMaterialInstance;
        _outlineDisplay.enabled = false;
    }

    public void RefreshOutline()
    {
        // The warning names the outline material, but the same early return also covers an unset
        // reference parent.
        if (_referenceParent == null || _outlineMaterialInstance == null)
        {
            Debug.LogWarning($"PuzzleShapeOutline روی {name}: Outline Material Source را در Inspector ست نکرده‌اید.", this);
            return;
        }

        // Child inner outlines are refreshed before the child count check, so they update even
        // when this refresh bails out early.
        RefreshChildInnerOutlines();

        int childCount = transform.childCount;
        if (childCount == 0)
        {
            _outlineDisplay.enabled = false;
            _hasValidContent = false;
            return;
        }

        Bounds bounds = ComputeChildBounds(_referenceParent);
        // Zero size happens when no child RectTransform is active or layout has not yet sized
        // them; the refresh asks the manager to mark this transform again so it can retry later.
        if (bounds.size.x <= 0 || bounds.size.y <= 0)
        {
            _outlineDisplay.enabled = false;
            _hasValidContent = false;

            _pendingRetries++;
            // With MaxPendingRetries at 15 this warns on the 15th, 30th, 45th failure and so on,
            // rather than every frame.
            if (_pendingRetries % MaxPendingRetries == 0)
            {
                Debug.LogWarning($"PuzzleShapeOutline روی {name}: بعد از {_pendingRetries} تلاش هنوز bounds معتبر پیدا نشد.", this);
            }

            if (PuzzleOutlineManager.Instance != null)
            {
                PuzzleOutlineManager.Instance.MarkDirty(transform);
            }
            return;
        }

        _pendingRetries = 0;

        // Padding leaves room around the silhouette for the gap, the band and 8 extra pixels.
        // Example: gapPx 0 and outlineWidthPx 6 give 14, so 200x100 bounds at scaleFactor 1.5
        // become a ceil((200+28)*1.5) by ceil((100+28)*1.5) texture, which is 342x192; the minimum
        // of 4 guards against tiny textures.
        int padding = Mathf.Abs(gapPx) + outlineWidthPx + 8;
        float scaleFactor = _rootCanvas.scaleFactor;
        int rtWidth = Mathf.Max(4, Mathf.CeilToInt((bounds.size.x + padding * 2) * scaleFactor));
        int rtHeight = Mathf.Max(4, Mathf.CeilToInt((bounds.size.y + padding * 2) * scaleFactor));

        EnsurePersistentRT(rtWidth, rtHeight);

        var temporaryRt = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32);
        var previousActive = RenderTexture.active;
        // Every draw below goes to the temporary texture; the previous active target is saved so
        // it can be restored at the end.
        RenderTexture.active = temporaryRt;
        GL.Clear(true, true, Color.clear);
        GL.PushMatrix();
        // The pixel matrix puts y = 0 at the top of the texture, which is why child positions are
        // flipped against originY below.
        GL.LoadPixelMatrix(0f, rtWidth, rtHeight, 0f);

        // Origin is the top-left corner of the padded bounds in reference-parent space, where y
        // grows upward.
        float originX = bounds.center.x - bounds.extents.x - padding;
        float originY = bounds.center.y + bounds.extents.y + padding;
        float maxScaleUp = 1f;

        for (int i = 0; i < childCount; i++)
        {
            var child = transform.GetChild(i);
            var childImage = child.GetComponent<Image>();
            // Children without a sprite or inactive in the hierarchy are skipped here, though
            // ComputeChildBounds still counts any active RectTransform child.
            if (childImage == null || childImage.sprite == null || !childImage.gameObject.activeInHierarchy)
                continue;

            var childRect = child as RectTransform;
            if (childRect == null) continue;

            var screenRect = GetCanvasSpaceRect(childRect, _referenceParent);
            float drawX = (screenRect.xMin - originX) * scaleFactor;
            // Example: a child whose top edge matches the bounds top gets drawY = padding *
            // scaleFactor, for instance 14 * 1.5 = 21 pixels from the texture top.
            float drawY = (originY - screenRect.yMax) * scaleFactor;
            float drawW = screenRect.width * scaleFactor;
            float drawH = screenRect.height * scaleFactor;

            var sprite = childImage.sprite;
            var spriteTexture = sprite.texture;
            // Sprite rect converted to normalized UVs inside its texture; a 128x128 sprite at (64,
            // 0) in a 256x256 atlas becomes (0.25, 0, 0.5, 0.5).
            Rect spriteRect = new Rect(
                sprite.rect.x / spriteTexture.width,
                sprite.rect.y / spriteTexture.height,
                sprite.rect.width / spriteTexture.width,
                sprite.rect.height / spriteTexture.height
            );

            Graphics.DrawTexture(new Rect(drawX, drawY, drawW, drawH), spriteTexture, spriteRect, 0, 0, 0, 0, Color.white);

            // Tracks the largest on-texture magnification of any sprite; a sprite 100 pixels wide
            // drawn 300 pixels wide gives 3, which widens the edge blur so upscaled sprite edges
            // are smoothed in proportion.
            if (sprite.rect.width > 0)
                maxScaleUp = Mathf.Max(maxScaleUp, drawW / sprite.rect.width);
        }

        GL.PopMatrix();

        _outlineMaterialInstance.SetColor("_OutlineColor", outlineColor);
        _outlineMaterialInstance.SetFloat("_OutlineWidth", outlineWidthPx);
        _outlineMaterialInstance.SetFloat("_GapPx", gapPx);

        var solidMaskRT = temporaryRt;
        RenderTexture blurScratchRT = null;
        RenderTexture blurFinalRT = null;
        // Blur radius in texture pixels is the material's _EdgeSmoothTexels times the largest
        // magnification, clamped to 12; with 1.5 and a magnification of 3 it is 4.5. Below 0.05
        // the blur is skipped and the raw mask is used.
        float edgePixels = Mathf.Clamp(_outlineMaterialInstance.GetFloat(EdgeSmoothTexelsId) * maxScaleUp, 0f, 12f);
        if (edgePixels > 0.05f)
        {
            blurScratchRT = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32);
            blurFinalRT = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32);
            blurScratchRT.filterMode = FilterMode.Bilinear;
            blurFinalRT.filterMode = FilterMode.Bilinear;

            // A separable blur: one pass steps horizontally, with a step of 4.5/342 in UV for the
            // example above, and the second pass steps vertically over the result of the first.
            _outlineMaterialInstance.SetVector(BlurStepId, new Vector4(edgePixels / rtWidth, 0f, 0f, 0f));
            Graphics.Blit(temporaryRt, blurScratchRT, _outlineMaterialInstance, BlurPass);

            _outlineMaterialInstance.SetVector(BlurStepId, new Vector4(0f, edgePixels / rtHeight, 0f, 0f));
            Graphics.Blit(blurScratchRT, blurFinalRT, _outlineMaterialInstance, BlurPass);

            solidMaskRT = blurFinalRT;
        }

        RenderTexture.active = _persistentRT;
        // The persistent texture is cleared because it keeps last refresh's content when its size
        // did not change.
        GL.Clear(true, true, Color.clear);
        Graphics.Blit(solidMaskRT, _persistentRT, _outlineMaterialInstance, OutlinePass);

        if (blurScratchRT != null)
            RenderTexture.ReleaseTemporary(blurScratchRT);
        if (blurFinalRT != null)
            RenderTexture.ReleaseTemporary(blurFinalRT);

        EnsureFillPersistentRT(rtWidth, rtHeight);

        RenderTexture.active = _fillPersistentRT;
        GL.Clear(true, true, Color.clear);
        // The fill is built from the unblurred mask, so only the outline band gets the smoothed
        // edge.
        if (_fillMaterialInstance != null)
            Graphics.Blit(temporaryRt, _fillPersistentRT, _fillMaterialInstance);
        else
            Graphics.Blit(temporaryRt, _fillPersistentRT);

        // The temporary mask must outlive both blits above, so it is released only after the fill
        // is drawn.
        RenderTexture.active = previousActive;
        RenderTexture.ReleaseTemporary(temporaryRt);

        _outlineDisplay.enabled = true;
        _outlineDisplay.texture = _persistentRT;
        // The display keeps the padded size in canvas units, not texture pixels, so the texture
        // maps back onto the same area it was drawn from.
        _displayRect.sizeDelta = new Vector2(bounds.size.x + padding * 2, bounds.size.y + padding * 2);
        _displayRect.anchoredPosition = bounds.center;

        _fillDisplay.texture = _fillPersistentRT;
        var fillParent = _fillReferenceParent != null ? _fillReferenceParent : _referenceParent;
        if (fillParent == _referenceParent)
        {
            _fillDisplayRect.sizeDelta = _displayRect.sizeDelta;
            _fillDisplayRect.anchoredPosition = _displayRect.anchoredPosition;
        }
        else
        {
            // A separate fill parent can have a different local space, so the bounds are measured
            // again relative to it.
            var fillBounds = ComputeChildBounds(fillParent);
            _fillDisplayRect.sizeDelta = new Vector2(fillBounds.size.x + padding * 2, fillBounds.size.y + padding * 2);
            _fillDisplayRect.anchoredPosition = fillBounds.center;
        }
        _hasValidContent = true;

        // The texture may have moved or resized, so existing cutout masks must be rebaked to stay
        // aligned.
        if (_cutouts.Count > 0) _cutoutMaskDirty = true;
    }

    private void RefreshChildInnerOutlines()
    {
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            var inner = transform.GetChild(i).GetComponent<StateInnerOutline>();
            if (inner != null)
                inner.RefreshFromOwner(this);
        }
    }

    public void AddCutout(Image targetImage, Object requester, bool cutOutline = true)
    {
        if (targetImage == null) return;
        // Duplicate (image, requester) pairs are ignored, keeping the first cutOutline flag; the
        // same image under two requesters is stored twice and stays cut out until both remove it.
        for (int i = 0; i < _cutouts.Count; i++)
            if (_cutouts[i].image == targetImage && _cutouts[i].requester == requester) return;
        _cutouts.Add((targetImage, requester, cutOutline));
        _cutoutMaskDirty = true;
    }

    public void RemoveCutout(Image targetImage, Object requester)
    {
        // Walks backward so RemoveAt does not shift entries that are still to be checked.
        for (int i = _cutouts.Count - 1; i >= 0; i--)
        {
            if (_cutouts[i].image == targetImage && _cutouts[i].requester == requester)
            {
                _cutouts.RemoveAt(i);
                _cutoutMaskDirty = true;
            }
        }
    }

    /// <summary>
    /// Baking in LateUpdate collects all cutout changes made during the frame into one rebuild.
    /// </summary>
    private void LateUpdate()
    {
        if (_cutoutMaskDirty) RebuildCutoutMask();
    }

    private void RebuildCutoutMask()
    {
        if (_overlayCutoutMaterialInstance == null) return;

        // Entries whose Image was destroyed are dropped before baking.
        for (int i = _cutouts.Count - 1; i >= 0; i--)
            if (_cutouts[i].image == null) _cutouts.RemoveAt(i);

        if (_cutouts.Count == 0 || _persistentRT == null || !_hasValidContent)
        {
            _overlayCutoutMaterialInstance.SetFloat(CutoutActiveId, 0f);
            if (_outlineOverlayMaterialInstance != null)
                _outlineOverlayMaterialInstance.SetFloat(CutoutActiveId, 0f);
            // When content is not ready yet, the flag stays set while cutouts exist, so LateUpdate
            // retries each frame until a successful refresh.
            _cutoutMaskDirty = _cutouts.Count > 0;
            return;
        }

        _cutoutMaskDirty = false;
        BakeCutoutMask(ref _cutoutMaskRT, false, _overlayCutoutMaterialInstance);
        BakeCutoutMask(ref _outlineCutoutMaskRT, true, _outlineOverlayMaterialInstance);
    }

    /// <summary>
    /// Draws the selected cutout sprites into maskRT at the same placement and scale as the outline
    /// texture, then binds it to the target material and turns masking on. With outlineOnly, only
    /// cutouts flagged cutOutline count; if none do, masking is turned off for that material.
    /// </summary>
    private void BakeCutoutMask(ref RenderTexture maskRT, bool outlineOnly, Material target)
    {
        if (target == null) return;

        bool anyActive = false;
        for (int i = 0; i < _cutouts.Count; i++)
            if (!outlineOnly || _cutouts[i].cutOutline) { anyActive = true; break; }
        if (!anyActive)
        {
            target.SetFloat(CutoutActiveId, 0f);
            return;
        }

        int rtWidth = _persistentRT.width;
        int rtHeight = _persistentRT.height;
        // The mask is kept the same size as the outline texture so one UV lookup lines up with
        // both.
        if (maskRT == null || maskRT.width != rtWidth || maskRT.height != rtHeight)
        {
            if (maskRT != null)
            {
                maskRT.Release();
                Destroy(maskRT);
            }
            maskRT = new RenderTexture(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = (outlineOnly ? "OutlineCutoutMaskRT" : "CutoutMaskRT") + "_" + name
            };
            maskRT.Create();
        }

        // Placement is derived from the outline display rect, so the mask shares the outline
        // texture's frame; the scale is texture pixels per canvas unit, close to the canvas
        // scaleFactor but including the ceiling rounding.
        Vector2 displayedSize = _displayRect.sizeDelta;
        float originX = _displayRect.anchoredPosition.x - displayedSize.x * 0.5f;
        float originTopY = _displayRect.anchoredPosition.y + displayedSize.y * 0.5f;
        float scaleX = rtWidth / displayedSize.x;
        float scaleY = rtHeight / displayedSize.y;

        var previousActive = RenderTexture.active;
        RenderTexture.active = maskRT;
        GL.Clear(true, true, Color.clear);
        GL.PushMatrix();
        GL.LoadPixelMatrix(0f, rtWidth, rtHeight, 0f);

        for (int i = 0; i < _cutouts.Count; i++)
        {
            if (outlineOnly && !_cutouts[i].cutOutline) continue;
            var cutout = _cutouts[i];
            var image = cutout.image;
            if (image.sprite == null || !image.gameObject.activeInHierarchy) continue;

            var screenRect = GetCanvasSpaceRect(image.rectTransform, _referenceParent);
            float drawX = (screenRect.xMin - originX) * scaleX;
            // Same top-down flip as in RefreshOutline, measured from the top edge of the displayed
            // rect.
            float drawY = (originTopY - screenRect.yMax) * scaleY;
            float drawW = screenRect.width * scaleX;
            float drawH = screenRect.height * scaleY;

            var sprite = image.sprite;
            var spriteTexture = sprite.texture;
            Rect spriteRect = new Rect(
                sprite.rect.x / spriteTexture.width,
                sprite.rect.y / spriteTexture.height,
                sprite.rect.width / spriteTexture.width,
                sprite.rect.height / spriteTexture.height
            );
            Graphics.DrawTexture(new Rect(drawX, drawY, drawW, drawH), spriteTexture, spriteRect, 0, 0, 0, 0, Color.white);
        }

        GL.PopMatrix();
        RenderTexture.active = previousActive;

        // The texture is rebound on every bake because maskRT may have just been replaced by a new
        // one.
        target.SetTexture(CutoutMaskId, maskRT);
        target.SetFloat(CutoutActiveId, 1f);
    }

    /// <summary>
    /// Reallocates only when the size changes, so repeated refreshes of a stable layout reuse the
    /// same texture.
    /// </summary>
    private void EnsurePersistentRT(int width, int height)
    {
        if (_persistentRT != null && _persistentRT.width == width && _persistentRT.height == height)
            return;

        if (_persistentRT != null)
        {
            _persistentRT.Release();
            Destroy(_persistentRT);
        }

        _persistentRT = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            name = "OutlineRT_" + name
        };
        _persistentRT.Create();
    }

    /// <summary>
    /// Same reuse rule as the outline texture; RefreshOutline passes both the same size, so they
    /// stay matched.
    /// </summary>
    private void EnsureFillPersistentRT(int width, int height)
    {
        if (_fillPersistentRT != null && _fillPersistentRT.width == width && _fillPersistentRT.height == height)
            return;

        if (_fillPersistentRT != null)
        {
            _fillPersistentRT.Release();
            Destroy(_fillPersistentRT);
        }

        _fillPersistentRT = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32)
        {
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            name = "FillRT_" + name
        };
        _fillPersistentRT.Create();
    }

    private void Update()
    {
        if (_fillDisplay == null) return;
        if (!_hasValidContent)
        {
            _fillDisplay.enabled = false;
            return;
        }

        _fillDisplay.enabled = true;
        // Without a WorldMap instance the map counts as zoomed in.
        bool zoomedOut = WorldMap.instance != null && WorldMap.instance.CurrentMapScale < fillVisibleBelowMapScale;
        Color target = zoomedOut ? fillColorZoomedOut : fillColorZoomedIn;
        // The lerp moves a fixed fraction of the remaining distance each frame: at 60 fps with 0.4
        // seconds that is about 4 percent, so the color eases toward the target without reaching
        // it at a set time; a duration of zero or less snaps at once.
        float t = fillTransitionDuration > 0f ? Mathf.Clamp01(Time.deltaTime / fillTransitionDuration) : 1f;
        _currentFillColor = Color.Lerp(_currentFillColor, target, t);
        _fillDisplay.color = _currentFillColor;
    }

    /// <summary>
    /// Union of all active child RectTransforms in the reference parent's space; it returns a
    /// zero-size Bounds when none are active, which RefreshOutline treats as not ready.
    /// </summary>
    private Bounds ComputeChildBounds(RectTransform referenceParent)
    {
        bool initialized = false;
        Bounds result = default;

        for (int i = 0; i < transform.childCount; i++)
        {
            var childRect = transform.GetChild(i) as RectTransform;
            if (childRect == null || !childRect.gameObject.activeInHierarchy) continue;

            var screenRect = GetCanvasSpaceRect(childRect, referenceParent);
            if (!initialized)
            {
                result = new Bounds(screenRect.center, screenRect.size);
                initialized = true;
            }
            else
            {
                result.Encapsulate(new Bounds(screenRect.center, screenRect.size));
            }
        }
        return result;
    }

    /// <summary>
    /// Uses only the bottom-left and top-right world corners, mapped into the reference parent's
    /// local space, to build an axis-aligned rect.
    /// </summary>
    private Rect GetCanvasSpaceRect(RectTransform rt, RectTransform referenceParent)
    {
        rt.GetWorldCorners(_cornerCache);
        Vector2 bottomLeft = referenceParent.InverseTransformPoint(_cornerCache[0]);
        Vector2 topRight = referenceParent.InverseTransformPoint(_cornerCache[2]);
        return new Rect(bottomLeft, topRight - bottomLeft);
    }

    /// <summary>
    /// Releases every texture, material copy and display object this component created, since none
    /// of them are owned elsewhere.
    /// </summary>
    private void OnDestroy()
    {
        if (_persistentRT != null)
        {
            _persistentRT.Release();
            Destroy(_persistentRT);
        }
        if (_fillPersistentRT != null)
        {
            _fillPersistentRT.Release();
            Destroy(_fillPersistentRT);
        }
        if (_cutoutMaskRT != null)
        {
            _cutoutMaskRT.Release();
            Destroy(_cutoutMaskRT);
        }
        if (_outlineCutoutMaskRT != null)
        {
            _outlineCutoutMaskRT.Release();
            Destroy(_outlineCutoutMaskRT);
        }
        if (_outlineMaterialInstance != null)
            Destroy(_outlineMaterialInstance);
        if (_fillMaterialInstance != null)
            Destroy(_fillMaterialInstance);
        if (_overlayCutoutMaterialInstance != null)
            Destroy(_overlayCutoutMaterialInstance);
        if (_outlineOverlayMaterialInstance != null)
            Destroy(_outlineOverlayMaterialInstance);
        if (_outlineDisplay != null)
            Destroy(_outlineDisplay.gameObject);
        if (_fillDisplay != null)
            Destroy(_fillDisplay.gameObject);
    }
}
