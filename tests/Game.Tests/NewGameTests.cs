/*
 * Starts fresh games through the Play host and checks the first screen dump. English opens the
 * first card with its year, tax fills and menu, and Persian swaps in Persian text.
 */
using Xunit;

namespace Game.Tests
{
    public class NewGameTests
    {
        [Fact]
        public void EnglishStartsANewGameWithTheFirstCardTheYearAndTheTax()
        {
            using Play play = new Play();
            // Swiping up and waiting two seconds brings up the language choice, which is checked
            // here by its English label.
            Assert.Contains("EnglishLabel: English", play.Do("swipe up", "wait 2", "show"));

            string screen = play.Do("tap English", "wait 5", "show");

            Assert.Contains("Question: Welcome, Your Majesty.", screen);
            Assert.Contains("CharacterName: Merlin", screen);
            Assert.Contains("RightAnswer: I will rule wisely", screen);
            Assert.Contains("LeftAnswer: I rule as I please", screen);
            Assert.Contains("Year: 106", screen);
            Assert.Contains("Party3Fill: fill 0.60", screen);
            Assert.Contains("Party0Fill: fill 0.50", screen);
            Assert.Contains("MenuText1: Cards seen", screen);
            // The language label is gone once the game has started.
            Assert.DoesNotContain("EnglishLabel", screen);
        }

        [Fact]
        public void PersianLoadsThePersianBundles()
        {
            using Play play = new Play();

            string screen = play.Do("swipe up", "wait 2", "tap Persian", "wait 3", "show");

            Assert.Contains("CharacterName: مرلین", screen);
            Assert.Contains("MenuText0: آمار", screen);
        }
    }
}
