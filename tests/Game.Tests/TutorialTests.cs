/*
 * Plays the new-game tutorial through the Play host with command scripts. ToStart reaches the
 * swipe of card 2, ToFirstSelection opens the map and passes the first prompts, and ToEnd plays
 * the remaining moves; the three join into Steps. Text reads the TutorialText line from a "show"
 * dump, and HandTo measures how far the pointer hand is from a named object. The tests check step
 * numbers, unlocks, cancel rollbacks, dispatch counts, resuming from a save, shortage warnings and
 * the map reminder card. WarTests reuses EndStartedTutorial, and these tests use WarTests.State.
 */
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        /// <summary>A new English game in Logres up to the start of its tutorial: the swipe of card 2 (event 202).</summary>
        internal static readonly string[] ToStart = { "swipe up", "wait 2", "tap English", "wait 5", "swipe right", "wait 2", "swipe left", "wait 2" };

        /// <summary>
        /// Opens the map, drags it and zooms out, then dismisses two OK prompts. The first two
        /// commands alone leave the drag instruction on screen.
        /// </summary>
        private static readonly string[] ToFirstSelection =
        {
            "tap MapButton", "wait 1", "drag 100 50", "wait 1", "scroll -120", "wait 2", "tap OkButton", "wait 1", "tap OkButton", "wait 2"
        };

        /// <summary>
        /// The remaining moves: recruiting with PlusButton, two dispatches from Camelot to Wessex
        /// sized by drags, card swipes between map visits, and a move from Wessex to Elmet, ending
        /// back on the cards.
        /// </summary>
        private static readonly string[] ToEnd =
        {
            "tap Wessex", "wait 1", "tap PlusButton", "wait 1", "tap OkButton", "wait 1", "tap OkButton", "wait 1", "tap OkButton", "wait 1",
            "tap ConfirmButton", "wait 1", "tap PlusButton", "wait 1", "tap ConfirmButton", "wait 1", "tap OkButton", "wait 1", "tap CrossButton", "wait 1",
            "tap Camelot", "wait 1", "tap Wessex", "wait 1", "drag 600 0", "tap ConfirmButton", "wait 3",
            "tap Camelot", "wait 1", "tap Wessex", "wait 1", "drag 400 0", "tap ConfirmButton", "wait 3",
            "tap OkButton", "wait 1", "tap CardButton", "wait 1", "swipe right", "wait 2", "swipe right", "wait 2", "swipe left", "wait 2",
            "tap MapButton", "wait 3", "tap Wessex", "wait 1", "tap Elmet", "wait 1", "tap ConfirmButton", "wait 5",
            "tap OkButton", "wait 1", "tap OkButton", "wait 1", "tap CardButton", "wait 1", "swipe left", "wait 2",
            "tap MapButton", "wait 2", "tap OkButton", "wait 1", "tap CardButton", "wait 1"
        };

        /// <summary>Every command that plays the tutorial of a new game from the main menu to its end (with paceToWallClock).</summary>
        internal static readonly string[] Steps = ToStart.Concat(ToFirstSelection).Concat(ToEnd).ToArray();

        /// <summary>Ends a tutorial that the swipe of card 2 has just started, as a restored save would, and closes the map it opens on the way.</summary>
        internal static void EndStartedTutorial(Play play)
        {
            TutorialManager.instance.SetNextTutorialState(32);
            play.Do("tap MapButton", "wait 1", "tap CardButton", "wait 1");
        }

        /// <summary>
        /// "show" is appended so the last output is a screen dump. With no TutorialText line the
        /// result is "", which the tests read as no tutorial text on screen.
        /// </summary>
        private static string Text(Play play, params string[] commands) => play.Do(commands.Append("show").ToArray()).Split('\n').FirstOrDefault(l => l.StartsWith("TutorialText: ")) ?? "";

        /// <summary>
        /// Measures the distance between world positions; the tests treat 101 units or less as the
        /// hand pointing at the target.
        /// </summary>
        private static float HandTo(string target) => Vector2.Distance(Host.Find("PointerHand").transform.position, Host.Find(target).transform.position);

        [Fact]
        public void ANewGamePlaysTheTutorialFromItsStartCardToItsEnd()
        {
            using Play play = new Play(paceToWallClock: true);
            play.Do(ToStart);
            // After ToStart the tutorial waits at step 1 with the hand on the map button, which
            // has no MapLock child.
            Assert.Equal(1, TutorialManager.instance.NextTutorialState);
            Assert.True(HandTo("MapButton") <= 101f);
            Assert.DoesNotContain(Host.Find("MapButton").GetComponentsInChildren<Transform>(), t => t.name == "MapLock");

            play.Do(ToFirstSelection.Take(2).ToArray());
            Assert.Equal("TutorialText: This is the map of your realm. Drag it with your finger to look around.", Text(play));

            play.Do(ToFirstSelection.Skip(2).ToArray());
            Assert.Equal("TutorialText: Tap the region the hand points at to select it.", Text(play));
            Assert.True(HandTo("Wessex") <= 101f);
            // Tapping Camelot must move the tutorial to step 6, where ToEnd takes over.
            play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1");
            Assert.Equal(6, TutorialManager.instance.NextTutorialState);

            play.Do(ToEnd);
            // At the end the step is 32 and no text shows. The jousting and blackjack buttons both
            // respond, and no lock object is still active.
            Assert.Equal(32, TutorialManager.instance.NextTutorialState);
            Assert.Equal("", Text(play));
            Assert.True(Host.Find("JoustingButton").GetComponent<Button>().interactable);
            Assert.True(Host.Find("BlackjackButton").GetComponent<Button>().interactable);
            Assert.DoesNotContain(Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude), t => t.name is "JoustingLock" or "BlackjackLock" or "MapLock");

            // The next card moves the year to 109; by then Kent holds 5 soldiers and Sussex none.
            Assert.Contains("Year: 109", play.Do("swipe left", "wait 3", "show"));
            Assert.Equal(5, WarsManager.instance.GetSoldiersNumberInState(WarTests.State("Kent")));
            Assert.Equal(0, WarsManager.instance.GetSoldiersNumberInState(WarTests.State("Sussex")));

            // Forcing the Party1 fill down to 0.03 makes the next card the peasant uprising, and
            // the swipe after it shows the Welcome to Avalon screen.
            Host.Find("Party1Fill").GetComponent<Image>().fillAmount = 0.03f;
            Assert.Contains("Question: The starving peasants rose up.", play.Do("swipe left", "wait 2", "show"));
            Assert.Contains("Welcome to Avalon", play.Do("swipe left", "wait 3", "show"));
        }

        [Fact]
        public void ACancelGoesBackToTheStartOfTheMoveAndDispatchesMustMatchTheStep()
        {
            using Play play = new Play(paceToWallClock: true);
            play.Do("swipe up", "wait 2", "tap English", "wait 5");
            TutorialManager tutorial = TutorialManager.instance;

            // Step 13 is set before the map opens; the cancels below are called directly.
            tutorial.SetNextTutorialState(13);
            play.Do("tap MapButton", "wait 1");
            tutorial.SetNextTutorialState(15);
            // A cancel at step 15 falls back to 14 and points the hand at Camelot again.
            tutorial.SelectedStateCanceled();
            Assert.Equal(14, tutorial.NextTutorialState);
            Assert.True(HandTo("Camelot") <= 101f);
            tutorial.SetNextTutorialState(19);
            // At step 19 the cancel first parks the tutorial at 200 and lands on 17 only after 2.5
            // seconds.
            tutorial.SelectedStateCanceled();
            Assert.Equal(200, tutorial.NextTutorialState);
            play.Do("wait 2.5");
            Assert.Equal(17, tutorial.NextTutorialState);
            Assert.True(HandTo("Camelot") <= 101f);

            // DispatchedSoilder accepts only the count each step expects: 3 at step 16, 1 at 19
            // and 8 at 26. A wrong count returns false.
            tutorial.SetNextTutorialState(16);
            Assert.False(tutorial.DispatchedSoilder(2));
            Assert.True(tutorial.DispatchedSoilder(3));
            play.Do("wait 2.5");
            tutorial.SetNextTutorialState(19);
            Assert.False(tutorial.DispatchedSoilder(3));
            Assert.True(tutorial.DispatchedSoilder(1));
            play.Do("wait 2.5");
            tutorial.SetNextTutorialState(26);
            Assert.False(tutorial.DispatchedSoilder(7));
            Assert.True(tutorial.DispatchedSoilder(8));
            // After the dispatch at step 26 and 4.5 seconds, the tutorial reaches 27, where 20
            // soldiers are refused. At 29 a single soldier is accepted without moving the step on.
            play.Do("wait 4.5");
            Assert.Equal(27, tutorial.NextTutorialState);
            Assert.False(tutorial.DispatchedSoilder(20));
            tutorial.SetNextTutorialState(29);
            Assert.True(tutorial.DispatchedSoilder(1));
            Assert.Equal(29, tutorial.NextTutorialState);
        }

        [Fact]
        public void AGameSavedDuringTheTutorialResumesItsStepWithTheMapUnlocked()
        {
            using Play play = new Play(paceToWallClock: true);
            play.Do(ToStart.Concat(new[] { "tap MapButton", "wait 2" }).ToArray());
            // The two card swipes have moved the year to 107 by the time the map opens here.
            Assert.Contains("Year: 107", play.Do("show"));

            // A new Host on the same folder acts as a relaunch. Swiping up resumes the save at
            // step 2 with the map button usable, and a drag brings the zoom instruction.
            play.Host = new Host(play.Folder, true);
            play.Do("swipe up", "wait 3");
            Assert.Equal(2, TutorialManager.instance.NextTutorialState);
            Assert.True(Host.Find("MapButton").GetComponent<Button>().interactable);
            Assert.Equal("TutorialText: Now pinch with two fingers, or turn the mouse wheel, to zoom in and out.", Text(play, "tap MapButton", "wait 1", "drag 100 50", "wait 2"));
        }

        [Fact]
        public void AShortageWarningShowsTheTextOfItsCurrencyFromTheTailForThreeSeconds()
        {
            using Play play = new Play(paceToWallClock: true);
            play.Do("swipe up", "wait 2", "tap English", "wait 5");
            // Ends the tutorial, then selects Camelot and queues one purchase with PlusButton
            // before the Party1 fill is forced low.
            TutorialManager.instance.SetNextTutorialState(32);
            play.Do("wait 1", "tap MapButton", "wait 1", "tap Camelot", "wait 1", "tap PlusButton", "wait 1");
            Host.Find("Party1Fill").GetComponent<Image>().fillAmount = 0.05f;
            Assert.Equal("TutorialText: Not enough people are willing to serve as soldiers.", Text(play, "tap ConfirmButton", "wait 1"));

            // With Party1 restored and Party3 low, the second try still shows the soldier text
            // half a second later. Two seconds on, no text remains, and a third try shows the gold
            // text.
            Host.Find("Party1Fill").GetComponent<Image>().fillAmount = 0.5f;
            Host.Find("Party3Fill").GetComponent<Image>().fillAmount = 0.05f;
            Assert.Equal("TutorialText: Not enough people are willing to serve as soldiers.", Text(play, "tap PlusButton", "wait 0.5", "tap ConfirmButton", "wait 0.5"));
            Assert.Equal("", Text(play, "wait 2"));
            Assert.Equal("TutorialText: Not enough gold in the treasury to train a soldier.", Text(play, "tap PlusButton", "wait 0.5", "tap ConfirmButton", "wait 0.5"));
        }

        [Fact]
        public void AMapUnvisitedForMoreThanTwoYearsBringsTheReminderCard()
        {
            using Play play = new Play();
            // Runs without wall-clock pacing, and the tutorial is ended as soon as card 2 starts
            // it.
            play.Do(ToStart);
            EndStartedTutorial(play);
            play.Do("swipe right", "wait 2");
            // Adding two years, then one more after another swipe, makes more than two years since
            // the map was last opened. A year card comes first and the reminder card follows it.
            CardManager.instance.AddToYear(2);
            play.Do("swipe left", "wait 2");
            CardManager.instance.AddToYear(1);
            Assert.Contains("Question: A year has passed.", play.Do("swipe right", "wait 2", "show"));
            Assert.Contains("BackText: Your Majesty, you have not looked at the map for years.", play.Do("swipe right", "wait 2", "show"));
        }
    }
}
