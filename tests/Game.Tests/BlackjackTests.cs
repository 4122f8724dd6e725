using System;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using Xunit;

namespace Game.Tests
{
    public class BlackjackTests
    {
        private static string BackText(Play play) =>
            play.Do("show").Split('\n').First(l => l.StartsWith("BackText: ")).Substring(10);

        private static float Money => CardManager.instance.GetPartysValue()[3];

        // "10 K A = 21" -> the card names and the shown total.
        private static (string[] cards, int total) Hand(string text, string label)
        {
            Match m = Regex.Match(text, label + @": ((?:[0-9AJQK?]+ )+)= (\d+)");
            Assert.True(m.Success, text);
            return (m.Groups[1].Value.Trim().Split(' '), int.Parse(m.Groups[2].Value));
        }

        private static int Raw(string[] cards) => cards.Sum(c => c == "A" ? 1 : "JQK".Contains(c) ? 10 : int.Parse(c));

        // Faces count 10, an ace 11 while the hand stays at 21 or under, else 1.
        private static int Value(string[] cards) => cards.Contains("A") && Raw(cards) + 10 <= 21 ? Raw(cards) + 10 : Raw(cards);

        [Fact]
        public void RoundsFollowTheCardValuesTheDealerRuleAndPayTheStake()
        {
            using Play play = Play.AfterTutorial();
            UnityEngine.Random.InitState(7);
            Assert.Contains("A travelling gambler", play.Do("tap BlackjackButton", "wait 1", "swipe right", "show"));
            play.Do("swipe right", "swipe right", "swipe right");
            Assert.Equal("The stake is 12 from the treasury. Shall I deal?", BackText(play));
            string seen = "";
            int games = 0, wins = 0, losses = 0;
            string[] cases = { "ace-as-11", "ace-as-1", "Bust!", "You win!", "You lose.", "The dealer busts!", "A draw" };
            while (games < 80 && cases.Any(c => !seen.Contains(c)))
            {
                float before = Money;
                float stake = MathF.Round(before * 0.2f * 100) / 100;
                play.Do("swipe right");
                games++;
                string text = BackText(play);
                while (text.EndsWith("Another card?"))
                {
                    Assert.Matches(@"Dealer: [0-9AJQK]+ \? = \d+\.", text);
                    var (cards, total) = Hand(text, "Your hand");
                    Assert.Equal(Value(cards), total);
                    play.Do(total < 17 ? "swipe right" : "swipe left");
                    text = BackText(play);
                }
                var (mine, my) = Hand(text, "You");
                var (dealers, dealer) = Hand(text, "Dealer");
                Assert.Equal(Value(mine), my);
                Assert.Equal(Value(dealers), dealer);
                seen += (Raw(mine) != my ? "ace-as-11 " : "") + (mine.Contains("A") && Raw(mine) == my ? "ace-as-1 " : "");

                string expected;
                if (my > 21) expected = "Bust!";
                else if (my == 21 && mine.Length == 2) expected = dealer == 21 && dealers.Length == 2 ? "A draw" : "Blackjack!";
                else
                {
                    Assert.True(dealer >= 17, text);
                    Assert.True(Value(dealers.Take(dealers.Length - 1).ToArray()) < 17, text);
                    expected = dealer > 21 ? "The dealer busts!" : my > dealer ? "You win!" : my < dealer ? "You lose." : "A draw";
                }
                Assert.StartsWith(expected, text);
                seen += expected + " ";

                float delta = Money - before;
                int sign = expected == "A draw" ? 0 : expected == "Bust!" || expected == "You lose." ? -1 : 1;
                wins += sign > 0 ? 1 : 0;
                losses += sign < 0 ? 1 : 0;
                float paid = sign > 0 ? Math.Min(stake, 0.99f - before) : sign * stake;
                Assert.True(Math.Abs(delta - paid) < 0.002f, text + " " + before + " -> " + Money);
                if (Money < 0.3f) CardManager.instance.AddToParty(3, 0.3f);
                play.Do("wait 1");
            }

            foreach (string c in cases) Assert.Contains(c, seen);
            Assert.Equal((games, wins, losses), (MenuManager.instance.BlackJackPlayedCount, MenuManager.instance.BlackJackWins, MenuManager.instance.BlackJackLosts));
            Assert.Contains("MenuNumber9: " + games, play.Do("show"));
            Assert.DoesNotContain("BackText", play.Do("swipe left", "show"));
        }

        [Fact]
        public void TooLittleMoneyShowsTheRefusalAndPlayGoesOn()
        {
            using Play play = Play.AfterTutorial();
            CardManager.instance.AddToParty(3, -0.55f);
            play.Do("wait 2", "tap BlackjackButton", "wait 1", "swipe right", "swipe right");

            Assert.StartsWith("The treasury is too poor", BackText(play));
            Assert.Equal(0, MenuManager.instance.BlackJackPlayedCount);
            Assert.DoesNotContain("BackText", play.Do("swipe right", "show"));
        }
    }
}
