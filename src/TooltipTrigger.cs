/*
 * Shows the tooltip with the set index through UIManager while the pointer is over this object and
 * hides it on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    [SerializeField] byte _tooltipIndex;

    public void OnPointerEnter(PointerEventData eventData)
    {
        UIManager.instance.Tooltip(_tooltipIndex, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UIManager.instance.Tooltip(_tooltipIndex, false);
    }
}
