/*
 * Makes one pooled cloud image tappable: a press forwards the cloud's slot index and storm flag to
 * the shared CloudSpawner, which scores the tap and plays the burst, and the setters restyle the
 * image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Cloud : MonoBehaviour, IPointerDownHandler
{
    public byte index;
    public bool isStorm;
    public Image image;
    public Animator animator;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Taps do nothing while no spawner has set itself as the instance.
        if (CloudSpawner.instance == null) return;
        if (isStorm)
        {
            CloudSpawner.instance.CloudTapped(index, true);
        }
        else
        {
            CloudSpawner.instance.CloudTapped(index);
        }
    }

    public void SetSprite(Sprite s)
    {
        image.sprite = s;
    }

    public void SetColorWhite()
    {
        image.color = Color.white;
    }
}
