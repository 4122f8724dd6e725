/*
 * Drives a new game through Play text commands and checks the weather layers that the WeatherLow
 * and WeatherHigh dumps report: their bottom edges, colours and sprites. DealNext steers the deal
 * to a card whose right-hand answer carries a given event, Edge reads one layer's vertical
 * position from a dump, and AssertWinter holds the checks for full winter. Each fact disposes of
 * its own Play, and the second one also calls WeatherManager directly.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class WeatherTests
    {
        /// <summary>Moves the deal on to the root card whose answers carry the event, as a game saved just before it resumes there.</summary>
        private static void DealNext(int weatherEvent)
        {
            (CardTextData text, CardNumberData numbers) card;
            // Cards drawn before the match are dropped; only the matching card goes back into the
            // list.
            do card = AssetBundleManager.instance.GetNextRootCard(); while (card.numbers.rightEventCard != weatherEvent);
            AssetBundleManager.instance.InsertToCardsList(card.text, card.numbers);
        }

        /// <summary>The bottom edge of an active layer: 0 covers the screen, 1080 is above it, -1080 below it; null when hidden.</summary>
        private static float? Edge(string shown, string layer)
        {
            string line = shown.Split('\n').FirstOrDefault(l => l.StartsWith(layer + " ("));
            if (line == null) return null;
            // For "snowALot (parent WeatherHigh) at (960.00, -1080.00) colour …", the text after
            // ") at (" is cut at the first ')' to give "960.00, -1080.00", and the part after ", "
            // gives "-1080.00".
            string y = line.Substring(line.IndexOf(") at (") + 6).Split(')')[0].Split(", ")[1];
            // The invariant culture keeps the '.' separator parsing the same under any locale.
            return float.Parse(y, CultureInfo.InvariantCulture);
        }

        private static void AssertWinter(string layers)
        {
            // Using 999 for a hidden layer puts it outside every range, so a missing layer fails
            // here instead of passing as null; the edge may sit up to 5 units below covering.
            Assert.InRange(Edge(layers, "snowALot") ?? 999, -5, 0);
            Assert.InRange(Edge(layers, "snowNotMuch") ?? 999, -5, 0);
            // Full winter shows frozenScreen at alpha 0.9, against 0.1 during the warning.
            Assert.Contains("frozenScreen (parent WeatherHigh) at (960.00, 540.00) colour RGBA(1.000, 1.000, 1.000, 0.900)", layers);
            Assert.Contains("frozenColorImage (parent WeatherHigh)", layers);
        }

        /// <summary>
        /// One concatenated string lets a single search cover layers under either parent.
        /// </summary>
        private static string Layers(Play play) => play.Do("show WeatherLow") + play.Do("show WeatherHigh");

        [Fact]
        public void WinterWarningThenWinterShowTheirLayersAndASavedGameContinuesThem()
        {
            using Play play = Play.NewGame();
            DealNext(12);
            Assert.Contains("A hard winter is coming.", play.Do("swipe right", "show"));

            string warned = play.Do("swipe right", "wait 13", "show WeatherLow");
            Assert.InRange(Edge(warned, "snowNotMuch") ?? 999, -5, 0);
            // During the warning, frozenScreen is only faintly tinted.
            Assert.Contains("colour RGBA(1.000, 1.000, 1.000, 0.100) sprite frozenScreen", play.Do("show WeatherHigh"));

            Assert.Contains("Winter is here.", play.Do("show"));
            play.Do("swipe right", "wait 26");
            AssertWinter(Layers(play));

            GameManager.instance.SaveTheGame();
            play.Restart();
            // Winter must come back from the saved game, not from a new card.
            play.Do("swipe up", "wait 5");
            AssertWinter(Layers(play));
        }

        [Fact]
        public void ARestoredWinterHidesInTheAfterlifeReturnsAfterItAndWintersEndTakesItAway()
        {
            using Play play = Play.NewGame();
            // Weather state 7 is set directly, with no card dealt.
            WeatherManager.instance.SetWeatherState(7);
            string restored = play.Do("wait 1", "show WeatherHigh");
            Assert.InRange(Edge(restored, "snowALot") ?? 999, -5, 0);
            Assert.InRange(Edge(play.Do("show WeatherHigh"), "snowNotMuch") ?? 999, -5, 0);

            WeatherManager.instance.StopTheWeather();
            string afterlife = Layers(play);
            Assert.DoesNotContain("snow", afterlife);
            Assert.DoesNotContain("frozen", afterlife);
            WeatherManager.instance.ContinueTheWeather();
            // After the pause, the restored WeatherHigh dump must match the earlier one exactly.
            Assert.Equal(restored, play.Do("wait 1", "show WeatherHigh"));

            DealNext(14);
            play.Do("swipe right");
            Assert.Contains("Winter is over at last.", play.Do("show"));
            string thawed = play.Do("swipe right", "wait 30", "show WeatherHigh");
            // About -1080 means the snow has slid out below the screen.
            Assert.InRange(Edge(thawed, "snowALot") ?? 999, -1085, -1075);
            Assert.InRange(Edge(Layers(play), "snowNotMuch") ?? 999, -1085, -1075);
        }

        [Fact]
        public void RainWarningBringsTheLightRainAndTheRainTheHeavyRainAndStormColour()
        {
            using Play play = Play.NewGame();
            DealNext(15);
            play.Do("swipe right");
            Assert.Contains("warn of a great storm", play.Do("show"));

            string warned = play.Do("swipe right", "wait 13", "show WeatherLow");
            Assert.InRange(Edge(warned, "rainNotMuch") ?? 999, -5, 0);
            // Rain leaves the snow layers hidden, so Edge returns null.
            Assert.Null(Edge(Layers(play), "snowNotMuch"));

            Assert.Contains("the rain will not stop", play.Do("show"));
            string rain = play.Do("swipe right", "wait 26", "show WeatherHigh");
            Assert.InRange(Edge(rain, "rainALot") ?? 999, -5, 0);
            Assert.InRange(Edge(rain, "rainNotMuch") ?? 999, -5, 0);
            Assert.Contains("stormColorImage (parent WeatherHigh)", rain);
            // The storm colour layer replaces the frozen one.
            Assert.DoesNotContain("frozenColorImage", rain);
        }
    }
}
