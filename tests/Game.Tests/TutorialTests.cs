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

        private static readonly string[] ToFirstSelection =
        {
            "tap MapButton", "wait 1", "drag 100 50", "wait 1", "scroll -120", "wait 2", "tap OkButton", "wait 1", "tap OkButton", "wait 2"
        };

        private static readonly string[] ToEnd =
        {
            "tap Camelot", "wait 1", "tap PlusButton", "wait 1", "tap OkButton", "wait 1", "tap OkButton", "wait 1", "tap OkButton", "wait 1",
            "tap ConfirmButton", "wait 1", "tap PlusButton", "wait 1", "tap ConfirmButton", "wait 1", "tap OkButton", "wait 1", "tap CrossButton", "wait 1",
            "tap Wessex", "wait 1", "tap Camelot", "wait 1", "tap ConfirmButton", "wait 3",
            "tap Cornwall", "wait 1", "tap Camelot", "wait 1", "drag 200 0", "tap ConfirmButton", "wait 3",
            "tap OkButton", "wait 1", "tap CardButton", "wait 1", "swipe right", "wait 2", "swipe right", "wait 2", "swipe left", "wait 2",
            "tap MapButton", "wait 3", "tap Camelot", "wait 1", "tap Elmet", "wait 1", "tap ConfirmButton", "wait 5",
            "tap OkButton", "wait 1", "tap OkButton", "wait 1", "tap CardButton", "wait 1", "swipe left", "wait 2",
            "tap MapButton", "wait 2", "tap OkButton", "wait 1", "tap CardButton", "wait 1"
        };

        /// <summary>Every command that plays the tutorial of a new game from the main menu to its end (with paceToWallClock).</summary>
        internal static readonly string[] Steps = ToStart.Concat(ToFirstSelection).Concat(ToEnd).ToArray();

        private static string Text(Play play) => play.Do("show").Split('\n').FirstOrDefault(l => l.StartsWith("TutorialText: ")) ?? "";

        private static float HandTo(string target) => Vector2.Distance(Host.Find("PointerHand").transform.position, Host.Find(target).transform.position);

        private static StateButton State(string name) => Object.FindObjectsByType<StateButton>(FindObjectsInactive.Include).First(s => s.name == name);

        [Fact]
        public void ANewGamePlaysTheTutorialFromItsStartCardToItsEnd()
        {
            using Play play = new Play(paceToWallClock: true);
            play.Do(ToStart);
            Assert.Equal(1, TutorialManager.instance.NextTutorialState);
            Assert.True(HandTo("MapButton") <= 100f);
            Assert.DoesNotContain(Host.Find("MapButton").GetComponentsInChildren<Transform>(), t => t.name == "MapLock");

            play.Do(ToFirstSelection.Take(2).ToArray());
            Assert.Equal("TutorialText: This is the map of your realm. Drag it with your finger to look around.", Text(play));

            play.Do(ToFirstSelection.Skip(2).ToArray());
            Assert.Equal("TutorialText: Tap the region the hand points at to select it.", Text(play));
            Assert.True(HandTo("Camelot") <= 100f);
            play.Do("tap MapButton", "wait 1", "tap Wessex", "wait 1");
            Assert.Equal(6, TutorialManager.instance.NextTutorialState);

            play.Do(ToEnd);
            Assert.Equal(32, TutorialManager.instance.NextTutorialState);
            Assert.Equal("", Text(play));
            Assert.True(Host.Find("JoustingButton").GetComponent<Button>().interactable);
            Assert.True(Host.Find("BlackjackButton").GetComponent<Button>().interactable);
            Assert.DoesNotContain(Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude), t => t.name is "JoustingLock" or "BlackjackLock" or "MapLock");

            Assert.Contains("Year: 109", play.Do("swipe left", "wait 3", "show"));
            Assert.Equal(5, WarsManager.instance.GetSoldiersNumberInState(State("Kent")));
            Assert.Equal(0, WarsManager.instance.GetSoldiersNumberInState(State("Sussex")));

            Host.Find("Party1Fill").GetComponent<Image>().fillAmount = 0.03f;
            Assert.Contains("Question: The starving peasants rose up.", play.Do("swipe left", "wait 2", "show"));
            Assert.Contains("Welcome to Avalon", play.Do("swipe left", "wait 3", "show"));
        }
    }
}
