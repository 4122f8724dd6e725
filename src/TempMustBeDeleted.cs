/*
 * Animates a card from its current anchors to target anchors along a raised arc while it flips
 * from back to front, with a slight size bulge and a shadow that lifts and settles. The first 55%
 * of the duration moves the card with an ease-out and turns it from 180 to 90 degrees around Y;
 * the last 45% keeps it at the target and turns it from 90 to 0 with smoothstep. Child 0 of the
 * card root is the shadow and child 1 the rotating pivot. Run it with StartCoroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TempMustBeDeleted : MonoBehaviour
{
    [Header("Card Structure")]
    [SerializeField] private RectTransform _cardRoot;

    public IEnumerator PlayCardAnimation(
        Vector2 targetAnchorMin,
        Vector2 targetAnchorMax,
        float duration,
        float arcHeight = 0.08f,
        float overshoot = 0.012f,
        float shadowLift = 35f)
    {
        RectTransform cardPivot = _cardRoot.GetChild(1).GetComponent<RectTransform>();
        RectTransform shadow = _cardRoot.GetChild(0).GetComponent<RectTransform>();
        Image imageShadow = shadow.GetComponent<Image>();

        Vector2 startMin = _cardRoot.anchorMin;
        Vector2 startMax = _cardRoot.anchorMax;

        Vector2 endMin = targetAnchorMin;
        Vector2 endMax = targetAnchorMax;

        // The control point is the midpoint raised by arcHeight in anchor units: for y from 0.2 to
        // 0.6 it sits at 0.48, and the curve peaks at 0.44.
        Vector2 controlMin = ((startMin + endMin) * 0.5f) + Vector2.up * arcHeight;
        Vector2 controlMax = ((startMax + endMax) * 0.5f) + Vector2.up * arcHeight;

        cardPivot.localEulerAngles = new Vector3(0f, 180f, 0f);
        cardPivot.localScale = Vector3.one;

        Color shadowColor = imageShadow.color;

        float elapsed = 0f;
        while (elapsed < duration * 0.55f)
        {
            elapsed += Time.deltaTime;
            // With a duration of 0 or less both loops are skipped and the card jumps straight to
            // its final pose.
            float t = Mathf.Clamp01(elapsed / (duration * 0.55f));
            // Cubic ease-out: t = 0.5 already gives 0.875, so the card moves fast and then slows.
            float ease = 1f - Mathf.Pow(1f - t, 3f);

            ApplyCardMovement(ease, startMin, startMax, endMin, endMax, controlMin, controlMax);

            // At the end of this phase the card is edge-on at 90 degrees; the Z roll peaks at 10
            // degrees halfway.
            cardPivot.localEulerAngles = new Vector3(0f, Mathf.Lerp(180f, 90f, ease), Mathf.Sin(ease * Mathf.PI) * 10f);
            ApplyScale(ease, cardPivot);
            ApplyShadow(ease, shadowLift, ref shadowColor, shadow, imageShadow);

            yield return null;
        }

        elapsed = 0f;
        while (elapsed < duration * 0.45f)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / (duration * 0.45f));
            float ease = Mathf.SmoothStep(0f, 1f, t);

            ApplyCardMovement(1f, startMin, startMax, endMin, endMax, controlMin, controlMax);

            // The Z term is always 0, so the roll from the first phase is gone.
            cardPivot.localEulerAngles = new Vector3(0f, Mathf.Lerp(90f, 0f, ease), Mathf.Lerp(0f, 0f, ease));
            ApplyScale(ease, cardPivot);
            // The shadow height runs back from 1 to 0, so the shadow lands as the card faces
            // front.
            ApplyShadow(1f - ease, shadowLift, ref shadowColor, shadow, imageShadow);

            yield return null;
        }

        // Sets the resting pose: the shadow values match ApplyShadow at height 0.
        _cardRoot.anchorMin = endMin;
        _cardRoot.anchorMax = endMax;
        _cardRoot.anchoredPosition = Vector2.zero;
        cardPivot.localEulerAngles = Vector3.zero;
        cardPivot.localScale = Vector3.one;
        shadow.localScale = Vector3.one;
        shadow.anchoredPosition = new Vector2(0f, -25f);
        shadowColor.a = 0.35f;
        imageShadow.color = shadowColor;
    }

    private void ApplyCardMovement(
        float t,
        Vector2 startMin,
        Vector2 startMax,
        Vector2 endMin,
        Vector2 endMax,
        Vector2 controlMin,
        Vector2 controlMax)
    {
        // Quadratic Bezier; both corners use the same t, so the card's size changes evenly along
        // the arc.
        Vector2 currentMin =
            Mathf.Pow(1f - t, 2f) * startMin +
            2f * (1f - t) * t * controlMin +
            Mathf.Pow(t, 2f) * endMin;

        Vector2 currentMax =
            Mathf.Pow(1f - t, 2f) * startMax +
            2f * (1f - t) * t * controlMax +
            Mathf.Pow(t, 2f) * endMax;

        _cardRoot.anchorMin = currentMin;
        _cardRoot.anchorMax = currentMax;
        _cardRoot.anchoredPosition = Vector2.zero;
    }

    private void ApplyScale(float t, RectTransform cardPivot)
    {
        // Bulges to 1.05 at t = 0.5 and returns to 1 at both ends of each phase.
        float arcScale = 1f + Mathf.Sin(t * Mathf.PI) * 0.05f;
        cardPivot.localScale = Vector3.one * arcScale;
    }

    private void ApplyShadow(float height, float shadowLift, ref Color color, RectTransform shadow, Image imageShadow)
    {
        // Height 0 to 1 maps scale 1 to 1.45, offset -25 to -shadowLift and alpha 0.35 to 0.18.
        float shadowScale = Mathf.Lerp(1f, 1.45f, height);
        shadow.localScale = new Vector3(shadowScale, shadowScale, 1f);
        shadow.anchoredPosition = new Vector2(0f, Mathf.Lerp(-25f, -shadowLift, height));

        color.a = Mathf.Lerp(0.35f, 0.18f, height);
        imageShadow.color = color;
    }
}
