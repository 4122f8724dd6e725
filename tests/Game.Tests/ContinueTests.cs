/*
 * Checks that a saved reign comes back after a restart: the screen values, the soldiers on each
 * state, the tutorial stage, the weather and the next card. Each test plays a reign for a few
 * swipes, reloads it with Play.Restart, and continues the saved map with a swipe up. Kept picks
 * the restored lines by prefix. Soldiers turns the war manager's dictionary into one sorted
 * string, so the before and after states compare as plain values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Xunit;

namespace Game.Tests
{
    public class ContinueTests
    {
        private static readonly string[] Restored = { "BackText:", "Year:", "YearsInPower:", "Party", "MenuNumber" };

        private static HashSet<string> Kept(string screen) => screen.Split('\n').Where(line => Restored.Any(line.StartsWith)).ToHashSet();

        /// <summary>
        /// Keys and state ids are both sorted, so the string does not depend on dictionary or list
        /// order.
        /// </summary>
        private static string Soldiers() => string.Join(";", WarsManager.instance.GetSoldierNumTOStateIDListDictionary().OrderBy(e => e.Key).Select(e => e.Key + ":" + string.Join(",", e.Value.OrderBy(id => id))));

        [Fact]
        public void PlayingTheMapAgainContinuesTheSavedYear()
        {
            using Play play = CardTests.NewReign();
            EventHandler.instance.PlayEvent(12);
            // After PlayEvent(12), the five swipes bring the year to 108.
            string before = CardTests.Swipe(play, "RRLLR");
            Assert.Contains("Year: 108", before);
            string soldiers = Soldiers();

            play.Restart();
            string after = play.Do("swipe up", "wait 3", "show");

            // Except is empty when every restored line from before the restart is also present
            // after it; extra lines afterwards are allowed.
            Assert.Empty(Kept(before).Except(Kept(after)));
            Assert.Equal(soldiers, Soldiers());
            Assert.Equal(32, TutorialManager.instance.NextTutorialState);
            Assert.Contains("frozenScreen", play.Do("show WeatherHigh"));
            // The next card follows in English, and switching to Persian reloads it.
            Assert.Contains("Question: A year has passed. The monks still pray", CardTests.Swipe(play, "R"));
            Assert.Contains("Question: یک سال گذشته است.", play.Do("key esc", "wait 1.5", "tap LanguageButton", "tap PersianOption", "wait 3", "show"));
        }

        [Fact]
        public void AGameSavedAfterTheBundlesAreShuffledContinues()
        {
            using Play play = CardTests.NewReign();
            while (AssetBundleManager.instance.CurrentBundleIndex < 2) AssetBundleManager.instance.GetNextRootCard();
            play.Do("wait 1");
            GameManager.instance.SaveTheGame();

            play.Restart();
            Assert.Contains("Question:", play.Do("swipe up", "wait 3", "show"));
            // Continuing must not write an error log in the game folder.
            Assert.False(File.Exists(Path.Combine(play.Folder, "error_log.txt")));
        }
    }
}
