/*
 * Checks the cards tied to map events: conquering a state queues its start card, the Excalibur
 * quiz runs as a card sequence, and the bundle checks log broken rules. Tests either conquer
 * through map taps or call MapEventsHandler directly, then move through the cards with SwipeUntil.
 * Pending start card ids are kept in a list, and none is taken while a sequence is running. Card
 * builds bare CardNumberData objects for the validation test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MapEventsTests
    {
        /// <summary>
        /// Swipes up to six times, checking the screen before each swipe. If the question never
        /// appears it returns the last screen, and the caller's assertion fails.
        /// </summary>
        private static string SwipeUntil(Play play, string question, string direction = "right")
        {
            for (int i = 0; i < 6; i++)
            {
                string screen = play.Do("show");
                if (screen.Contains(question)) return screen;
                play.Do("swipe " + direction, "wait 1");
            }
            return play.Do("show");
        }

        [Fact]
        public void ConqueringRhegedStartsExcaliburAndAWorthyKingGetsTheSword()
        {
            using Play play = WarTests.AfterTutorial();

            // Opens the map, picks Camelot, taps PlusButton and confirms, then picks Rheged and
            // confirms; 30 s is given for the conquest to finish.
            play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1", "tap PlusButton", "tap ConfirmButton", "wait 2", "tap Rheged", "wait 1", "tap ConfirmButton", "wait 30");
            Assert.Equal("OurCountry", WarTests.State("Rheged").transform.parent.name);

            play.Do("tap CardButton", "wait 1");
            Assert.Contains("misty lake", SwipeUntil(play, "misty lake"));
            // Three right answers lead to the sword card.
            Assert.Contains("Question: A hand rises from the lake", play.Do("swipe right", "wait 1", "swipe right", "wait 1", "swipe right", "wait 3", "show"));

            // Eight seconds later the sword sits in inventory slot 3.
            Assert.Contains("InventoryItem3", play.Do("wait 8", "show InventorySlot3"));
            Assert.Contains("TooltipText: Excalibur", play.Do("hover InventorySlot3", "show"));
        }

        [Fact]
        public void AFirstConquestQueuesItsStartCardOnceAndOneSequenceRunsAtATime()
        {
            using Play play = WarTests.AfterTutorial();
            StateButton elmet = WarTests.State("Elmet");
            // Elmet gets first-conquest start card 12001, so two states queue cards.
            SceneKit.Set(elmet.gameObject.AddComponent<FirstConquestCards>(), "_startCardId", 12001);

            MapEventsHandler.instance.OnStateConquered(WarTests.State("Rheged"));
            MapEventsHandler.instance.OnStateConquered(WarTests.State("Rheged"));
            MapEventsHandler.instance.OnStateConquered(elmet);
            // Rheged conquered twice queues its card 10031 only once, and Elmet's card follows in
            // conquest order.
            Assert.Equal(new List<int> { 10031, 12001 }, MapEventsHandler.instance.GetPendingStartCardIds());

            Assert.Contains("misty lake", SwipeUntil(play, "misty lake"));
            // While the lake sequence is running, no pending card can be taken.
            Assert.False(MapEventsHandler.instance.TryTakePendingStartCard(out _, out _));
        }

        [Fact]
        public void AnUnworthyAnswerLeadsToTheRetryCardWhichRestartsTheQuiz()
        {
            using Play play = WarTests.AfterTutorial();
            MapEventsHandler.instance.OnStateConquered(WarTests.State("Rheged"));

            SwipeUntil(play, "misty lake");
            // A right answer to the first question and a left answer to the second lead to the
            // not-worthy card. Its right answer restarts from the first question, and two right
            // answers then win the sword.
            Assert.Contains("First question", play.Do("swipe right", "wait 3", "show"));
            Assert.Contains("Second question", play.Do("swipe left", "wait 3", "show"));
            Assert.Contains("You are not yet worthy", play.Do("swipe right", "wait 3", "show"));
            Assert.Contains("First question", play.Do("swipe right", "wait 3", "show"));
            Assert.Contains("Second question", play.Do("swipe right", "wait 3", "show"));
            Assert.Contains("A hand rises from the lake", play.Do("swipe right", "wait 3", "show"));
        }

        [Fact]
        public void AStalePendingIdIsSkippedAndALinkOutsideTheBundleEndsTheSequence()
        {
            using Play play = WarTests.AfterTutorial();
            // 4242 is a saved id with no card in the bundle, and 10031 comes after it.
            PlayerData.DataMapEvents saved = new PlayerData.DataMapEvents { pendingStartCardIds = new List<int> { 4242, 10031 } };
            MapEventsHandler.instance.SaveFound(saved);

            // The stale id is passed over, and 10031 is returned as the start card.
            Assert.True(MapEventsHandler.instance.TryTakePendingStartCard(out CardTextData text, out CardNumberData start));
            Assert.Equal(10031, start.id);
            // The start card's next link lies outside the bundle, so no next card is found and the
            // sequence ends.
            Assert.False(MapEventsHandler.instance.TryGetNextCard(CardManager.instance.CurrentCardNumbers, true, out _, out _));
            // The skipped id stays in the pending list.
            Assert.Equal(new List<int> { 4242 }, MapEventsHandler.instance.GetPendingStartCardIds());
        }

        [Fact]
        public void ValidateReportsEachBrokenBundleRule()
        {
            using Play play = new Play();
            play.Do("swipe up", "wait 2");
            Directory.CreateDirectory(play.Folder);
            List<string> errors = new List<string>();
            // Every error logged from here on is collected for the checks below.
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };

            CardNumberData outside = Card(12001);
            CardNumberData question = Card(11001, rightEvent: 60, right: outside);
            CardNumberData retry = Card(11090, rightEvent: 62);
            // One text for two cards, a right answer leading to card 12001 outside the bundle, and
            // retry card 11090 with no next card each break a rule.
            MapEventsHandler.instance.SetCardTextAndNum(new[] { ScriptableObject.CreateInstance<CardTextData>() }, new[] { question, retry });

            Assert.Contains(errors, e => e.Contains("1 texts but 2 cards"));
            Assert.Contains(errors, e => e.Contains("at least 2 main cards"));
            Assert.Contains(errors, e => e.Contains("11001's right answer links outside"));
            Assert.Contains(errors, e => e.Contains("retry card 11090 has no right-answer link"));
            Assert.Contains(errors, e => e.Contains("Rheged starts map card 10031, which isn't in the map bundle"));
            // This first bundle must not raise the missing Excalibur question error.
            Assert.DoesNotContain(errors, e => e.Contains("no Excalibur question"));

            errors.Clear();
            SceneKit.Set(WarTests.State("Rheged").GetComponent<FirstConquestCards>(), "_startCardId", 11001);
            // Pointing Rheged at 11001 and passing a single bare card with no texts raises the two
            // remaining errors.
            MapEventsHandler.instance.SetCardTextAndNum(new CardTextData[0], new[] { Card(11001) });
            Assert.Contains(errors, e => e.Contains("no Excalibur question"));
            Assert.Contains(errors, e => e.Contains("11001, which isn't a main card"));
        }

        /// <summary>
        /// Builds a bare card with only its id, right event and right link set.
        /// </summary>
        private static CardNumberData Card(ushort id, byte rightEvent = 0, CardNumberData right = null)
        {
            CardNumberData card = ScriptableObject.CreateInstance<CardNumberData>();
            card.id = id;
            card.rightEventCard = rightEvent;
            card.RightNextCard = right;
            return card;
        }
    }
}
