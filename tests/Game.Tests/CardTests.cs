using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CardTests
    {
        /// <summary>A new English game on the first map, its first two cards swiped right and the tutorial ended: the smiths' card shows.</summary>
        internal static Play NewReign()
        {
            Play play = Play.NewGame();
            Swipe(play, "RR");
            TutorialTests.EndStartedTutorial(play);
            return play;
        }

        /// <summary>One swipe a letter (R right, L left), each followed by the frames the card and a year's tax take; returns the screen.</summary>
        internal static string Swipe(Play play, string sides)
        {
            foreach (char side in sides) play.Do(side == 'R' ? "swipe right" : "swipe left", "wait 2");
            return play.Do("show");
        }

        private static void Gauge(int party, float fill) => Host.Find("Party" + party + "Fill").GetComponent<Image>().fillAmount = fill;

        [Fact]
        public void SwipesAndAssistButtonsPlayCardsWithFollowUpsThroughTheYears()
        {
            using Play play = Play.NewGame();
            Assert.Contains("Question: Welcome, Your Majesty.", play.Do("drag 80 0", "wait 1", "show"));
            Assert.Contains("Question: Welcome, Your Majesty.", play.Do("tap RightTrigger", "wait 1", "tap RightCancel", "wait 1", "show"));

            string screen = play.Do("tap RightTrigger", "wait 1", "tap RightConfirm", "wait 2", "show");
            Assert.Contains("Question: Sire, the knights need new armour", screen);
            Assert.Contains("Party0Fill: fill 0.55", screen);
            Assert.Contains("Party1Fill: fill 0.55", screen);
            Assert.Contains("MenuNumber2: 2", screen);

            screen = Swipe(play, "R");
            Assert.Contains("Question: The smiths want to be paid in advance", screen);
            Assert.Contains("Party2Fill: fill 0.60", screen);
            Assert.Contains("Party3Fill: fill 0.50", screen);

            TutorialTests.EndStartedTutorial(play);
            screen = Swipe(play, "RR");
            Assert.Contains("Question: The abbey asks for a field", screen);
            Assert.Contains("Year: 107", screen);
            Assert.Contains("YearsInPower: 1", screen);
            Assert.Contains("Party3Fill: fill 0.45", screen);
            Assert.Contains("MenuNumber1: 5", screen);
            Assert.Contains("MenuNumber5: 1", screen);
            Assert.True(File.Exists(Path.Combine(play.Folder, "SaveData", "Logres.sav")));

            screen = Swipe(play, "LLR");
            Assert.Contains("BackText: The royal treasurer proposes a new tax", screen);
            Assert.Contains("Year: 108", screen);
            Assert.Contains("Question: A year has passed. The monks still pray", Swipe(play, "R"));
            Assert.Contains("Question: The archbishop wants a cathedral", Swipe(play, "R"));
            Assert.Contains("Question: The villages are fed", Swipe(play, "RR"));
            screen = Swipe(play, "R");
            Assert.Contains("Question: Two years have passed.", screen);
            Assert.Contains("Year: 109", screen);
        }

        [Fact]
        public void ALethalChoiceLeadsThroughTheAfterlifeToTheDeathMenuAndANewReign()
        {
            using Play play = NewReign();
            string screen = Swipe(play, "RRRRR");
            Assert.Contains("Question: The army grew too strong and crowned its general.", screen);

            screen = Swipe(play, "R");
            Assert.Contains("Question: You have died, Your Majesty.", screen);
            Assert.Contains("YearsInPower: 0", screen);
            Assert.DoesNotContain("Party2Fill", screen);
            Assert.Contains("Question: Behold the army.", Swipe(play, "RRRRRR"));
            Assert.Contains("Question: You have answered truly.", Swipe(play, "R"));

            screen = Swipe(play, "R");
            Assert.Contains("MenuText20: Your reign has ended", screen);
            Assert.Contains("YearsRuled: 2", screen);
            Assert.Contains("StatesConquered: 0", screen);
            Assert.Contains("Party2Fill: fill 0.50", screen);
            Image lost = Assert.Single((System.Collections.Generic.List<Image>)typeof(DeathMenuController).GetField("_redState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(DeathMenuController.instance));

            screen = play.Do("tap RuleAsNewKing", "wait 2", "show");
            Assert.DoesNotContain("MenuText20", screen);
            Assert.Contains("BackText: The royal treasurer", screen);
            Assert.NotEqual("OurCountry", lost.transform.parent.name);
            Assert.Contains("Question: The archbishop wants a cathedral", Swipe(play, "R"));
        }

        [Fact]
        public void AtTheBoundsOnlyASideWithoutFollowUpKillsAndTheTutorialOnlyResets()
        {
            using Play play = Play.NewGame();
            Gauge(0, 0.04f);
            Assert.Contains("Question: Without the church's blessing", Swipe(play, "L"));
            string screen = Swipe(play, "R");
            Assert.Contains("Question: That choice would have cost you the crown!", screen);
            Assert.Contains("Party3Fill: fill 0.50", screen);

            Swipe(play, "RR");
            TutorialTests.EndStartedTutorial(play);
            Assert.Contains("Question: The abbey asks for a field", Swipe(play, "RR"));
            Gauge(0, 0.05f);
            screen = Swipe(play, "L");
            Assert.Contains("Question: Bandits roam the northern road.", screen);
            Assert.Contains("Party0Fill: fill 0.00", screen);
            Gauge(0, 0.5f);
            Gauge(3, 0.1f);
            Assert.Contains("Question: The treasury was empty.", Swipe(play, "R"));
        }

        [Fact]
        public void TheAfterlifeQuizAsksAgainAfterWrongGuessesAndASecondDeathStartsWithTheGuide()
        {
            using Play play = NewReign();
            Gauge(3, 0.03f);
            Assert.Contains("Question: The treasury was empty.", Swipe(play, "R"));
            string screen = Swipe(play, "RRRRRRR");
            Assert.Contains("Question: Behold the army.", screen);
            Assert.Contains("Year: 108", screen);

            Assert.Contains("Question: That is not true.", Swipe(play, "L"));
            Assert.Contains("Question: Behold the treasury.", Swipe(play, "R"));
            Assert.Contains("Question: That is not true.", Swipe(play, "R"));
            screen = Swipe(play, "R");
            Assert.Contains("Question: Behold the treasury.", screen);
            Assert.Contains("Year: 110", screen);
            Assert.Contains("Question: You have answered truly.", Swipe(play, "L"));

            Assert.Contains("YearsRuled: 1", Swipe(play, "R"));
            play.Do("tap RuleAsNewKing", "wait 2");
            Gauge(1, 0.05f);
            Assert.Contains("Question: The starving peasants rose up.", Swipe(play, "L"));
            Assert.Contains("Question: You have died, Your Majesty.", Swipe(play, "R"));
        }
    }
}
