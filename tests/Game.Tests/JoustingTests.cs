/*
 * Plays the jousting minigame through its cards and checks the passes, scoring, results and army
 * value. The helpers look up UI parts by name, hidden ones included. They also read the question
 * line, the lance angle, the army party value and which of the 18 score toggles are on. Shields
 * are moved by hand so each pass hits a known band or nothing, and the waits follow the passes in
 * order.
 */
using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class JoustingTests
    {
        /// <summary>
        /// First throws if no transform has that name.
        /// </summary>
        private static RectTransform Part(string name) =>
            UnityEngine.Object.FindObjectsByType<RectTransform>(FindObjectsInactive.Include).First(t => t.name == name);

        private static float Army => CardManager.instance.GetPartysValue()[2];

        private static float LanceAngle => Part("OurLance").eulerAngles.z;

        /// <summary>
        /// Substring(10) drops the 10 characters of "Question: ".
        /// </summary>
        private static string Question(Play play) => play.Do("show").Split('\n').First(l => l.StartsWith("Question: ")).Substring(10);

        private static int[] ScoresOn() => Enumerable.Range(0, 18).Where(i => Part("Score" + i).GetComponent<Toggle>().isOn).ToArray();

        // The offer card from the button, then "I know the rules. Let us ride!" starts the joust.
        private static void Ride(Play play) => play.Do("tap JoustingButton", "wait 1", "swipe right", "swipe right", "swipe left");

        [Fact]
        public void EachShieldBandScoresOncePerPassAndAWinRaisesTheArmy()
        {
            using Play play = Play.AfterTutorial();
            // The button brings the offer card, and two more swipes reach the first pass.
            play.Do("tap JoustingButton", "wait 1", "swipe right");
            Assert.StartsWith("Sir Lancelot challenges you", Question(play));
            play.Do("swipe right", "swipe left");
            Assert.StartsWith("The horses thunder", Question(play));
            // Without taps our lance rests at 2 degrees, its point 49.5 below the riders' centres; the
            // enemy's shield is set 0, 24 and 48 above that point for the three passes: 3, 2 and 1 points.
            Part("OurShield").anchoredPosition = new Vector2(40f, 2000f);
            Part("EnemyShield").anchoredPosition = new Vector2(40f, -50f);
            play.Do("wait 6");
            // Untapped, the lance must rest at 2 degrees to 3 decimal places.
            Assert.Equal(2f, LanceAngle, 3);
            // The first pass turns on three toggles, 0 to 2, for its 3 points.
            Assert.Equal(new[] { 0, 1, 2 }, ScoresOn());
            Part("EnemyShield").anchoredPosition = new Vector2(40f, -26f);
            play.Do("wait 7");
            // After a turn the riders keep their line.
            Assert.Equal((440f, 440f), (Part("OurKnight").position.y, Part("EnemyKnight").position.y));
            Part("EnemyShield").anchoredPosition = new Vector2(40f, -2f);
            play.Do("wait 6");
            // After the third pass six toggles are on for 6 points, so each pass added its points
            // once.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 6 }, ScoresOn());

            play.Do("wait 3");
            // Three seconds later the result card gives the score. The army has risen from 0.5 to
            // 0.6, and the played and won counts are both 1.
            Assert.Equal("Victory! You scored 6 points to 0. The army cheers its king.", Question(play));
            Assert.Equal(0.6f, Army, 3);
            Assert.Equal((1, 1), (MenuManager.instance.JoustingPlayedCount, MenuManager.instance.JoustingWins));
            // The board is reset: no toggle is on and the field is hidden.
            Assert.Empty(ScoresOn());
            Assert.False(Part("JoustingField").gameObject.activeSelf);
            Assert.Contains("MenuNumber11: 1", play.Do("show"));

            // The next swipe leaves the result card behind.
            play.Do("swipe left");
            Assert.DoesNotContain("points to", Question(play));
        }

        [Fact]
        public void ADrawLeavesTheArmyAndALossThroughTheGuideLowersIt()
        {
            using Play play = Play.AfterTutorial();
            Ride(play);
            Part("OurShield").anchoredPosition = new Vector2(40f, 2000f);
            // With both shields out of reach nobody scores, and the draw leaves the army at 0.5.
            Part("EnemyShield").anchoredPosition = new Vector2(40f, 2000f);
            play.Do("wait 23");
            Assert.Equal("A draw, 0 points to 0. The two knights bow to each other.", Question(play));
            Assert.Equal(0.5f, Army, 3);

            // The button, then leave: the offer comes next, and this time the guide and its tapping practice.
            play.Do("tap JoustingButton", "wait 1", "swipe left", "swipe right", "swipe right", "swipe right");
            Assert.StartsWith("Tap to raise your lance", Question(play));
            // Our tall shield cannot be missed.
            Part("OurShield").anchoredPosition = new Vector2(40f, 0f);
            Part("OurShield").sizeDelta = new Vector2(60f, 3000f);
            play.Do("swipe right", "swipe right");
            // Thirty taps 0.15 s apart hold the lance near its top, between 61 and 62 degrees.
            for (int i = 0; i < 30; i++) play.Do("tap JoustingField", "wait 0.15");
            Assert.InRange(LanceAngle, 61f, 62f);
            // One steady drop: 2 degrees each 0.15 s.
            play.Do("wait 0.6");
            Assert.InRange(LanceAngle, 52f, 56f);

            play.Do("wait 23");
            // The enemy scores 9 and we score none. The army drops from 0.5 to 0.4, and the counts
            // show two played, no win and one loss.
            Assert.Equal("Defeat. You scored 0 points to 9. The soldiers murmur.", Question(play));
            Assert.Equal(0.4f, Army, 3);
            Assert.Equal((2, 0, 1), (MenuManager.instance.JoustingPlayedCount, MenuManager.instance.JoustingWins, MenuManager.instance.JousitngLosts));
        }

        [Fact]
        public void AWeakArmyIsRefused()
        {
            using Play play = Play.AfterTutorial();
            // Lowering the army by 0.47 from 0.5 leaves 0.03, and with that value the offer is
            // refused.
            CardManager.instance.AddToParty(2, -0.47f);
            play.Do("wait 2");
            Ride(play);

            Assert.StartsWith("Your army is too weak", Question(play));
            Assert.False(Part("JoustingField").gameObject.activeSelf);
            // The army is rounded to 2 places because 0.5 minus 0.47 is not exact in float. The
            // refusal counts no game played.
            Assert.Equal((0, 0.03f), (MenuManager.instance.JoustingPlayedCount, MathF.Round(Army, 2)));
            play.Do("swipe right");
            // A swipe moves past the refusal card.
            Assert.DoesNotContain("too weak", Question(play));
        }
    }
}
