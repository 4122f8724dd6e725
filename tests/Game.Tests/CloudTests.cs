/*
 * Drives the cloud minigame on the map through Play commands and checks how a storm round starts,
 * scores, ends and is recorded. Each test begins from a game already past the tutorial with the
 * map open, except the one that checks the tutorial gate itself. Play.Do runs its text commands in
 * order and returns the screen as lines for the tests to search. The helpers read the score line,
 * find tappable clouds by raycast and tap their screen points. Timings are chained: five taps half
 * a second apart, then about 6.5 seconds until the round's ChaosData panel shows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class CloudTests
    {
        /// <summary>A new game past the tutorial (as a restored save sets it) with the map open.</summary>
        private static Play MapAfterTutorial()
        {
            Play play = Play.AfterTutorial();
            // The one-second wait lets the map open before the first tap is sent.
            play.Do("tap MapButton", "wait 1");
            return play;
        }

        /// <summary>
        /// Inactive objects are excluded, so clouds that have left and been hidden drop out of
        /// every scan.
        /// </summary>
        private static Cloud[] Clouds() => Object.FindObjectsByType<Cloud>(FindObjectsInactive.Exclude);

        /// <summary>
        /// Substring(15) skips the 15 characters of "CloudScoreNum: ", so the line "CloudScoreNum:
        /// 80" yields 80; First throws if no line starts with that prefix.
        /// </summary>
        private static int Score(Play play) => int.Parse(play.Do("show").Split('\n').First(l => l.StartsWith("CloudScoreNum: ")).Substring(15));

        private static void FiveQuickTaps(Play play)
        {
            // Five taps 0.5 s apart make the fast burst that starts a round; the tutorial test
            // shows that the same five taps spaced 6.5 s apart start nothing.
            for (int i = 0; i < 5; i++) play.Do("tap Cloud(Clone)", "wait 0.5");
        }

        /// <summary>Taps, where a finger would, on-screen clouds of the wanted colour that are topmost at their centre.</summary>
        private static void TapClouds(Play play, int count, bool storm)
        {
            // Each pass either taps one matching cloud or waits 0.02 s, so the 3000 passes bound
            // the search before the final count check fails.
            for (int frames = 0; count > 0 && frames < 3000; frames++)
            {
                Vector2? target = null;
                foreach (Cloud cloud in Clouds())
                {
                    Vector2 p = cloud.transform.position;
                    // A cloud whose centre is off screen cannot be tapped, so it is skipped.
                    if (p.x < 0 || p.x > Screen.width || p.y < 0 || p.y > Screen.height) continue;
                    List<RaycastResult> hits = new List<RaycastResult>();
                    // hits[0] is the topmost raycast target at that point, and a tap lands on it.
                    // The colour test is therefore made on that object, not on the cloud being
                    // scanned.
                    EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = p }, hits);
                    Cloud top = hits.Count > 0 ? hits[0].gameObject.GetComponent<Cloud>() : null;
                    // A disabled cloud component is treated as not tappable, and isStorm must
                    // match so white and storm taps are never mixed.
                    if (top != null && top.enabled && top.isStorm == storm)
                    {
                        target = p;
                        break;
                    }
                }
                if (target == null)
                {
                    // No matching cloud is reachable yet, so 0.02 s passes for new clouds to drift
                    // in.
                    play.Do("wait 0.02");
                    continue;
                }
                // Invariant culture writes the coordinates with a dot as the decimal separator
                // whatever the machine's locale.
                play.Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", target.Value.x, target.Value.y));
                count--;
            }
            // Fails if the frame limit ran out before all the wanted taps were made.
            Assert.Equal(0, count);
        }

        [Fact]
        public void FiveQuickTapsStartTheStormRoundAndEightyPointsWinIt()
        {
            using Play play = MapAfterTutorial();

            FiveQuickTaps(play);
            // After the fifth tap the round takes a little over 6 s to appear, and it must open
            // with a score of 0 and a timer.
            string round = play.Do("wait 6.5", "show ChaosData");
            Assert.Contains("CloudScoreNum (parent ChaosData) at", round);
            Assert.Contains("text \"0\"", round);
            Assert.Contains("CloudTimer (parent ChaosData)", round);

            // Eighty white clouds at one point each bring the score to 80, the amount the test
            // name gives as winning.
            TapClouds(play, 80, false);
            Assert.Contains("CloudScoreNum: 80", play.Do("show"));

            // Waiting 50 s lets the round time out; from the card view, one right swipe reaches
            // the result card.
            string after = play.Do("wait 50", "tap CardButton", "wait 1", "swipe right", "show");
            Assert.Contains("You chased the storm away!", after);
            // MenuNumber13 counts the round once, and MenuNumber14 reads 1.0 after the win.
            Assert.Contains("MenuNumber13: 1", after);
            Assert.Contains("MenuNumber14: 1.0", after);
        }

        [Fact]
        public void CloudsSpawnOnTheSpawnCircleAndLeaveAtTheDespawnCircle()
        {
            using Play play = MapAfterTutorial();
            // Clouds present before watching began were not spawned under observation, so they are
            // pre-marked as seen and not checked against the spawn radius.
            HashSet<Cloud> seen = new HashSet<Cloud>(Clouds());
            int spawned = 0;

            // 600 frames of 0.02 s watch 12 s of drifting.
            for (int frame = 0; frame < 600; frame++)
            {
                play.Do("wait 0.02");
                foreach (Cloud cloud in Clouds())
                {
                    float distance = ((RectTransform)cloud.transform).anchoredPosition.magnitude;
                    // No active cloud may reach 1260 from the centre. A cloud still active there
                    // was not removed at the despawn circle.
                    Assert.True(distance < 960 + 300, "an active cloud lies past the despawn circle");
                    if (seen.Add(cloud))
                    {
                        spawned++;
                        // A cloud seen for the first time must sit within 2 of radius 1216, the
                        // spawn circle.
                        Assert.InRange(distance, 960 + 256 - 2f, 960 + 256 + 2f);
                    }
                }
                // Dropping clouds that are no longer active means a cloud object that leaves and
                // later comes back is checked again as a fresh spawn.
                seen.IntersectWith(Clouds());
            }
            Assert.True(spawned >= 1);
        }

        [Fact]
        public void TheCounterStartsTheRoundOnlyAfterTheTutorialAndOnlyWhileTapsComeInTime()
        {
            using Play play = new Play();
            // Starts a fresh game in English with the tutorial still running. The map button is
            // then forced interactable so the map can be opened at this stage.
            play.Do("swipe up", "wait 2", "tap English", "wait 5");
            Example.Host.Find("MapButton").GetComponent<UnityEngine.UI.Button>().interactable = true;
            play.Do("tap MapButton", "wait 1");

            FiveQuickTaps(play);
            // A sixth tap and 7 s of waiting would be enough for a round after the tutorial, yet
            // none must appear here.
            play.Do("tap Cloud(Clone)", "wait 7");
            Assert.DoesNotContain("ChaosData", play.Do("show Clouds"));
            // Ten seconds later, the counter sprite must not be fully white.
            Assert.DoesNotContain("colour RGBA(1.000, 1.000, 1.000, 1.000) sprite CloudCounter", play.Do("wait 10", "show CloudCounter"));

            // With the tutorial state moved on, five taps 6.5 s apart are too slow to build up the
            // counter.
            TutorialManager.instance.SetNextTutorialState(32);
            for (int i = 0; i < 5; i++) play.Do("tap Cloud(Clone)", "wait 6.5");
            Assert.DoesNotContain("ChaosData", play.Do("wait 7", "show Clouds"));

            // The same five taps at 0.5 s now start the round, and it is counted once.
            FiveQuickTaps(play);
            Assert.Contains("ChaosData", play.Do("wait 7", "show Clouds"));
            Assert.Contains("MenuNumber13: 1", play.Do("show"));
        }

        [Fact]
        public void ATapWhileTheRoundIsComingStartsNoSecondRound()
        {
            using Play play = MapAfterTutorial();
            for (int i = 0; i < 4; i++) play.Do("tap Cloud(Clone)", "wait 0.5");
            play.Do("wait 3", "tap Cloud(Clone)");
            // The fifth tap comes after a 3 s pause. The loop then polls, at most 40 times at 0.1
            // s, while the first counter light at (800, 1020) still reports a colour whose red
            // part is 1.000.
            for (int i = 0; i < 40 && play.Do("show CloudCounter").Contains("CloudCounter0 (parent CloudCounter) at (800.00, 1020.00) colour RGBA(1.000"); i++) play.Do("wait 0.1");

            // A tap in that window must not add a second round, so the count stays at 1.
            play.Do("tap Cloud(Clone)");
            Assert.Contains("MenuNumber13: 1", play.Do("show"));
        }

        [Fact]
        public void AfterZoomingOutAndInNoShownCloudIsSpawnedAgainAndTheRoundEnds()
        {
            using Play play = MapAfterTutorial();
            // Zooms out and back in twice by scrolling 120 each way, with 2 s to settle each time,
            // before the round starts.
            play.Do("scroll -120", "wait 2", "scroll 120", "wait 2", "scroll -120", "wait 2", "scroll 120", "wait 2");
            FiveQuickTaps(play);
            play.Do("wait 6.5");

            Dictionary<Cloud, Vector2> last = new Dictionary<Cloud, Vector2>();
            // 1000 frames of 0.02 s cover 20 s of the round.
            for (int frame = 0; frame < 1000; frame++)
            {
                play.Do("wait 0.02");
                Dictionary<Cloud, Vector2> now = Clouds().ToDictionary(c => c, c => ((RectTransform)c.transform).anchoredPosition);
                foreach (KeyValuePair<Cloud, Vector2> cloud in now)
                {
                    // Only clouds seen in both frames and inside radius 1240 are judged. A jump of
                    // 50 or more in one frame is reported as a visible cloud spawned again.
                    if (last.TryGetValue(cloud.Key, out Vector2 before) && before.magnitude < 960 + 280)
                        Assert.True((cloud.Value - before).magnitude < 50, "a shown cloud was spawned again");
                }
                last = now;
            }
            // No clouds are tapped, so after the timer runs out the result card reports the loss.
            Assert.Contains("The storm clouds won.", play.Do("wait 30", "tap CardButton", "wait 1", "swipe right", "show"));
        }

        [Fact]
        public void StormCloudsCostThreeWhiteOnesGiveOneAndTooFewPointsLoseWhenTheTimerEnds()
        {
            using Play play = MapAfterTutorial();
            FiveQuickTaps(play);
            play.Do("wait 6.5");
            // Each cloud present when the round opens is tapped once at its centre, and the round
            // must still be running afterwards.
            foreach (Cloud leftover in Clouds()) play.Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", leftover.transform.position.x, leftover.transform.position.y));
            Assert.Contains("ChaosData", play.Do("wait 1", "show Clouds"));

            // From a read score S, a storm tap must give S-3, and a following white tap S-2.
            int before = Score(play);
            TapClouds(play, 1, true);
            Assert.Equal(before - 3, Score(play));
            TapClouds(play, 1, false);
            Assert.Equal(before - 2, Score(play));

            // After 20 s the timer is still shown, with its value at 1.00.
            Assert.Contains("CloudTimer (parent ChaosData) at", play.Do("wait 20", "show ChaosData"));
            Assert.Contains("value 1.00", play.Do("show ChaosData"));
            // Another 30 s ends the round below the winning score, so the storm wins and
            // MenuNumber14 reads 0.0.
            string after = play.Do("wait 30", "tap CardButton", "wait 1", "swipe right", "show");
            Assert.Contains("The storm clouds won.", after);
            Assert.Contains("MenuNumber14: 0.0", after);
        }
    }
}
