using UnityEngine;

// Tags CardController's assist buttons, so a raycast hit on one (or on its label) is recognised.
public class CardAssistButtonMarker : MonoBehaviour
{
}
