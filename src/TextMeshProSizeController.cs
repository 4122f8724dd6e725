/*
 * Fits a text box's width to its text by setting anchors symmetric around the parent's center. The
 * measured width is divided by 1.8, clamped between the reference rect's width and maxWidth of the
 * parent's width, then turned into a half-width fraction: with a parent 1000 wide and 900
 * measured, 500 gives anchors 0.25 to 0.75.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TextMeshProSizeController : MonoBehaviour
{
    [SerializeField] RectTransform _minWidthObRectTransform;
    [SerializeField] float maxWidth = 0.84f;

    private TextMeshProUGUI _textMeshPro;
    private LayoutElement _layoutElement;
    private RectTransform _rectTransform;
    private float _canvasWidth;

    public static TextMeshProSizeController instance;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        else
        {
            instance = this;
        }

        _textMeshPro = GetComponent<TextMeshProUGUI>();
        _layoutElement = GetComponent<LayoutElement>();
        _rectTransform = GetComponent<RectTransform>();
        // Read once, so later changes to the parent's width are not picked up.
        _canvasWidth = transform.parent.GetComponent<RectTransform>().rect.width;
    }

    public void UpdateTMProWidth()
    {
        // Rebuilds the mesh so preferredWidth reflects text set in this frame.
        _textMeshPro.ForceMeshUpdate();
        float widthByPixel = _textMeshPro.preferredWidth;
        widthByPixel /= 1.8f;
        float anchorSize = Mathf.Clamp(widthByPixel, _minWidthObRectTransform.rect.width, (maxWidth * _canvasWidth));
        anchorSize /= _canvasWidth;
        anchorSize /= 2;

        _rectTransform.anchorMin = new Vector2(0.5f-anchorSize, _rectTransform.anchorMin.y);
        _rectTransform.anchorMax = new Vector2(0.5f+anchorSize, _rectTransform.anchorMax.y);
    }
}
