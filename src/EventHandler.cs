/*
 * Routes numeric event ids to the game's singleton managers, which it reaches through their static
 * instance fields, so each manager must exist before one of its ids is played. Awake keeps a
 * single handler per scene. PlayEvent switches on the id and runs the matching calls at once. Id
 * 22 instead starts a coroutine here that spreads a party-slider change over timed steps.
 */
using System.Collections;
using UnityEngine;

public class EventHandler : MonoBehaviour
{
    [SerializeField] private AudioClip _yawnSFX;
    /// <summary>
    /// Set by the first handler to wake; later copies never replace it.
    /// </summary>
    public static EventHandler instance;

    private void Awake()
    {
        // A later copy destroys its whole GameObject at once, not just this component, so only the
        // first handler ever answers PlayEvent.
        if (EventHandler.instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            EventHandler.instance = this;
        }
    }

    /// <summary>
    /// Ids with no case, and those whose case only breaks (1, 3, 18, 53), do nothing. Some ids run
    /// several calls in the order written.
    /// </summary>
    public void PlayEvent(byte eventId)
    {
        switch (eventId)
        {
            // these are event ids for Event.csv and Map.csv
            // * Not for cards because a card can map to multiple events

            case 1:
                break;
                
            case 2:
                CardManager.instance.ShowPartiesSlider(1, true);
                break;

            case 3:
                break;
            
            case 4:
                // Id 4 shows two sliders, party indices 0 and 3, while id 2 shows only index 1.
                CardManager.instance.ShowPartiesSlider(0, true);
                CardManager.instance.ShowPartiesSlider(3, true);
                break;

            case 5:
                BlackjackManager.instance.PreGame();
                break;

            case 6:
                BlackjackManager.instance.GameStart();
                break;

            case 7:
                BlackjackManager.instance.Hit();
                break;

            case 8:
                BlackjackManager.instance.Stand();
                break;

            case 9:
                BlackjackManager.instance.CloseTheGame();
                break;

            case 10:
                BlackjackManager.instance.NextTutorial();
                break;

            case 11:
                BlackjackManager.instance.ActiveBlackjackButton();
                break;

            case 80:
                // Id 80 does what ids 9 and 11 do, in that order: close the blackjack game, then
                // make its button active again.
                BlackjackManager.instance.CloseTheGame();
                BlackjackManager.instance.ActiveBlackjackButton();
                break;
                
            case 12: // warning
                WeatherManager.instance.WinterIsComing();
                break;

            case 13:
                WeatherManager.instance.WinterIsHere();
                break;

            case 14:
                WeatherManager.instance.WinterGone();
                break;
                
            case 15: //Warning
                WeatherManager.instance.RainIsComing();
                break;

            case 16:
                WeatherManager.instance.RainIsHere();
                break;

            case 18:
                break;

            case 22:
                // The coroutine runs on this handler, so it stops early if this GameObject is
                // deactivated or destroyed. It moves party 2 by 0.2 in 10 steps of 0.02, one step
                // every 2 seconds, so the last step starts 18 seconds after the first.
                StartCoroutine(PartiesEffect(2, 10, 0.2f, 2f));
                break;

            case 24:
                Debug.Log("Event 24");
                break;

            case 50:
                TutorialManager.instance.ActiveToturial();
                break;

            case 51:
                // Ids 51 and 52 move the tutorial to fixed state numbers rather than advancing it
                // by one.
                TutorialManager.instance.NextState(22);
                break;

            case 52: // after showing how to close the eyes
                TutorialManager.instance.NextState(29);
                break;

            case 53:
                break;

            case 60:
                MapEventsHandler.instance.ExcaliburAnswer(true);
                break;

            case 61:
                MapEventsHandler.instance.ExcaliburAnswer(false);
                break;

            case 62:
                MapEventsHandler.instance.ExcaliburRetry();
                break;

            case 63:
                MapEventsHandler.instance.ExcaliburIntro();
                break;

            case 70:
                Jousting.instance.StartTheGame();
                break;

            case 71:
                Jousting.instance.PreGame();
                break;

            case 72:
                Jousting.instance.NextTutorial();
                break;

            case 73:
                Jousting.instance.ActiveJoustingButton();
                break;

            case 74:
                Jousting.instance.TutorialTappingCheck();
                break;

            case 88:
                // Ids 88 and 89 form an on/off pair for the same CardManager permission.
                CardManager.instance.SetPermissionToCheckDeath(true);
                break;

            case 89:
                CardManager.instance.SetPermissionToCheckDeath(false);
                break;

            case 99:
                AudioManager.instance.StopMusic();
                break;

            case 100:
                // Id 100 plays a sound effect by index, while ids 201 and 202 pass the clip
                // assigned in the inspector.
                AudioManager.instance.PlaySFX(0);
                break;

            case 101:
                AudioManager.instance.PlayMusic(0);
                break;

            case 102:
                AudioManager.instance.PlayMusic(1);
                break;

            case 120:
                CardManager.instance.ActiveHourGlassByEvent();
                break;

            case 201:
                CardManager.instance.EyeCloseOpenAnimation();
                AudioManager.instance.PlaySFX(_yawnSFX);
                break;

            case 202:
                // Id 202 is id 201 plus a call that activates the tutorial between the animation
                // and the yawn sound.
                CardManager.instance.EyeCloseOpenAnimation();
                TutorialManager.instance.ActiveToturial();
                AudioManager.instance.PlaySFX(_yawnSFX);
                break;
            

            default:
                break;
        }
    }

    /// <summary>
    /// Splits delta evenly across numberOfChange steps. It starts one CardManager slider animation
    /// per step and waits a fixed delay before the next, without waiting for the animation itself,
    /// so steps overlap if an animation outlasts the delay.
    /// </summary>
    private IEnumerator PartiesEffect(byte partyIndex, int numberOfChange, float delta, float delay)
    {
        // With numberOfChange zero or less the loop never runs, so this quotient is never used.
        delta = delta / numberOfChange;
        for (int i = 0; i < numberOfChange; i++)
        {
            StartCoroutine(CardManager.instance.PartySlidersAnimation(partyIndex, delta));
            yield return new WaitForSeconds(delay);
        }
    }
}
