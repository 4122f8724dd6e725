/*
 * Exercises the war map through the Play host once the tutorial has been ended. AfterTutorial
 * starts a new game, can set WarsManager's private _magicalSaddle before the game begins, and sets
 * tutorial step 32. State, Soldiers, Owner and Commander find scene objects by name, including
 * inactive states and commanders, and Field reads private fields by reflection. The tests cover
 * pan and zoom limits, won and failed attacks, retreats, transfers, buying soldiers, the saddle
 * and the enemy commanders' yearly plans.
 */
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class WarTests
    {
        /// <summary>A new game in Logres whose tutorial is over, as a restored save resumes it.</summary>
        internal static Play AfterTutorial(bool magicalSaddle = false)
        {
            Play play = new Play();
            play.Do("swipe up", "wait 2");
            // The flag is set after the menu is up and before English is tapped, so the new game
            // starts with it already on.
            if (magicalSaddle) SceneKit.Set(WarsManager.instance, "_magicalSaddle", true);
            play.Do("tap English", "wait 5");
            TutorialManager.instance.SetNextTutorialState(32);
            play.Do("wait 1");
            return play;
        }

        /// <summary>
        /// First throws when no state has that name.
        /// </summary>
        internal static StateButton State(string name) => Object.FindObjectsByType<StateButton>(FindObjectsInactive.Include).First(s => s.name == name);

        private static int Soldiers(string name) => WarsManager.instance.GetSoldiersNumberInState(State(name));

        /// <summary>
        /// A state's owner is the name of its parent object, such as OurCountry, NorthMarch or
        /// SaxonShore.
        /// </summary>
        private static string Owner(string name) => State(name).transform.parent.name;

        /// <summary>
        /// The type argument must match the field's declared type, because the boxed value is
        /// unboxed directly: int for one counter and short for the other.
        /// </summary>
        private static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        private static EnemyWarCommander Commander(string name) => Object.FindObjectsByType<EnemyWarCommander>(FindObjectsInactive.Include).First(c => c.name == name);

        [Fact]
        public void TheMapPansZoomsSelectsAndAStrongAttackConquersAState()
        {
            using Play play = AfterTutorial();

            // A very long drag to the right stops with the map at x 1200.
            play.Do("tap MapButton", "wait 1", "drag 3000 0");
            Assert.Contains("Map (parent MapPanel) at (1200.00, 540.00)", play.Do("show MapPanel"));
            // Dragging back, scrolling in and pinching by 1.5 leaves the scale at 1.8 to two
            // decimals. Scrolling far out then stops between 0.6 and 0.7.
            play.Do("drag -6000 -4000", "scroll 120", "pinch 1.5", "wait 1");
            Assert.Equal(1.8f, WorldMap.instance.CurrentMapScale, 2);
            play.Do("scroll -1000", "wait 1");
            Assert.True(WorldMap.instance.CurrentMapScale > 0.6f && WorldMap.instance.CurrentMapScale < 0.7f);

            // Selecting Camelot shows 6 soldiers with one move and none asleep, and highlights
            // Elmet.
            string status = play.Do("tap Camelot", "wait 1", "show");
            Assert.Contains("OneEnergyText: 6", status);
            Assert.Contains("ZzzText: 0", status);
            Assert.Equal(1f, State("Elmet").GetComponent<Image>().material.GetFloat("_HighlightActive"));
            string outlineBefore = play.Do("show Outlines");

            // A 200 drag after picking Elmet offers 5 soldiers, and the 35-second wait lets the
            // attack finish.
            play.Do("tap Elmet", "wait 1", "drag 200 0");
            Assert.Equal(5, TapeController.instance.DispatchedSoilderNum());
            play.Do("tap ConfirmButton", "wait 35");

            // Elmet is won with 3 soldiers left and Rheged keeps its 5. The outline changes, Elmet
            // gets a timer of 2, and the enemy history draws a line.
            Assert.Equal("OurCountry", Owner("Elmet"));
            Assert.Equal(3, Soldiers("Elmet"));
            Assert.Equal(5, Soldiers("Rheged"));
            Assert.NotEqual(outlineBefore, play.Do("show Outlines"));
            Assert.Contains("ElmetTimer: 2", play.Do("show"));
            Assert.Contains("LineHelper(Clone)", play.Do("tap EnemyHistory", "show EnemyLineHelpers"));

            string screen = play.Do("tap CardButton", "wait 1", "show");
            Assert.DoesNotContain("Count:", screen);
            Assert.Contains("Question:", screen);
        }

        [Fact]
        public void ATapeOfFourteenSoldiersOffersThemAll()
        {
            using Play play = AfterTutorial();
            // Camelot's 6 soldiers plus 8 make 14, and the tape offers every one of them.
            WarsManager.instance.AddSoldierToState(State("Camelot"), 8, 8);

            play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1", "tap Elmet", "wait 1");
            Assert.Equal(14, TapeController.instance.DispatchedSoilderNum());
        }

        [Fact]
        public void BeatenDefendersRetreatOnlyIntoANeighbourWithRoom()
        {
            using Play play = AfterTutorial();
            // After Rheged falls, Gododdin ends at 40 and Elmet at 3, so the beaten defenders went
            // to Elmet.
            WarsManager.instance.RemoveSoldierFromState(State("Rheged"), 2);
            WarsManager.instance.AddSoldierToState(State("Gododdin"), 37);

            play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1", "tap Rheged", "wait 1", "tap ConfirmButton", "wait 35");
            Assert.Equal("OurCountry", Owner("Rheged"));
            Assert.Equal(40, Soldiers("Gododdin"));
            Assert.Equal(3, Soldiers("Elmet"));
        }

        [Fact]
        public void APinchOutOfTheWarRoomThatCannotLeaveItKeepsTheMapInPlace()
        {
            using Play play = AfterTutorial();

            // From full zoom-out and a drag, a 1.5 pinch leaves the scale at 0.7, and the screen
            // centre stays within 20 map units of where it was.
            play.Do("tap MapButton", "wait 1", "scroll -1000", "wait 1", "drag 300 200", "wait 1");
            Vector3 centre = new Vector3(960, 540);
            Vector3 before = WorldMap.instance.transform.InverseTransformPoint(centre);
            play.Do("pinch 1.5", "wait 1");
            Assert.Equal(0.7f, WorldMap.instance.CurrentMapScale, 2);
            Assert.True(Vector3.Distance(before, WorldMap.instance.transform.InverseTransformPoint(centre)) < 20);
        }

        [Fact]
        public void TakingAnEmptyStateMakesItABorderStateAndExtendsTheFarthestStates()
        {
            using Play play = AfterTutorial();
            // Once Elmet is emptied, all 6 soldiers from Camelot end up there.
            WarsManager.instance.RemoveSoldierFromState(State("Elmet"), 2);

            play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1", "tap Elmet", "wait 1", "tap ConfirmButton", "wait 30");

            Assert.Equal(6, Soldiers("Elmet"));
            // We now own 5 states. Elmet is a border state and fills entries 0 and 2 of the
            // farthest states, and NorthMarch's border lists hold only its own states.
            Assert.Equal(5, WarsManager.instance.NumberOfOurStates);
            short elmet = WarsManager.instance.GetStateId(State("Elmet"));
            Assert.Contains(elmet, WarsManager.instance.GetOurBorderStates());
            Assert.Equal(elmet, WarsManager.instance.GetFarthestStatesID()[0]);
            Assert.Equal(elmet, WarsManager.instance.GetFarthestStatesID()[2]);
            Assert.All(Commander("NorthMarch").InBorders.SelectMany(b => b), s => Assert.Equal("NorthMarch", s.transform.parent.name));
        }

        [Fact]
        public void AWeakAttackFailsWithDeadOnBothSidesAndTheSurvivorsReturn()
        {
            using Play play = AfterTutorial();

            // A 200 drag sends too few soldiers: Rheged stays NorthMarch's with 2, Camelot is back
            // to 2, Party2 falls to 0.40, and the enemy history line is black.
            play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1", "tap Rheged", "wait 1", "drag 200 0", "tap ConfirmButton", "wait 30");

            Assert.Equal("NorthMarch", Owner("Rheged"));
            Assert.Equal(2, Soldiers("Rheged"));
            Assert.Equal(2, Soldiers("Camelot"));
            Assert.Contains("Party2Fill: fill 0.40", play.Do("show"));
            Assert.Contains("colour RGBA(0.000, 0.000, 0.000, 1.000)", play.Do("tap EnemyHistory", "show EnemyLineHelpers"));
        }

        [Fact]
        public void TransferredSoldiersSleepUntilTheNewYear()
        {
            using Play play = AfterTutorial();

            // A 600 drag splits the soldiers 3 and 3. The moved soldiers sleep, so Somerset offers
            // none toward Cornwall.
            play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1", "tap Somerset", "wait 1", "drag 600 0", "tap ConfirmButton", "wait 15");
            Assert.Equal(3, Soldiers("Somerset"));
            Assert.Equal(3, Soldiers("Camelot"));
            Assert.Contains("ZzzText: 3", play.Do("tap Somerset", "wait 1", "show"));
            play.Do("tap Cornwall", "wait 1");
            Assert.Equal(0, TapeController.instance.DispatchedSoilderNum());

            play.Do("tap CrossButton");
            // After the panel closes, the events of year 107 wake them: 3 soldiers with one move
            // and none asleep.
            WarsManager.instance.HandleYearEvents(107);
            string status = play.Do("tap Somerset", "wait 1", "show");
            Assert.Contains("OneEnergyText: 3", status);
            Assert.Contains("ZzzText: 0", status);
        }

        [Fact]
        public void WithTheMagicalSaddleMarchedSoldiersKeepTheirSecondMove()
        {
            using Play play = AfterTutorial(magicalSaddle: true);

            Assert.Contains("TwoEnergyText: 6", play.Do("tap MapButton", "wait 1", "tap Camelot", "wait 1", "show"));
            play.Do("tap Elmet", "wait 1", "drag 400 0", "tap ConfirmButton", "wait 35");
            Assert.Equal("OurCountry", Owner("Elmet"));
            Assert.Equal(5, Soldiers("Rheged"));
            // After the 400 drag takes Elmet, a second order from Camelot moves 2 soldiers to
            // Somerset, where they still have one move and none sleep.
            play.Do("tap Camelot", "wait 1", "tap Somerset", "wait 1", "tap ConfirmButton", "wait 15");

            Assert.Equal(2, Soldiers("Somerset"));
            string status = play.Do("tap Somerset", "wait 1", "show");
            Assert.Contains("OneEnergyText: 2", status);
            Assert.Contains("ZzzText: 0", status);
        }

        [Fact]
        public void APlusAtAMilitaryBaseBuysASleepingSoldierWithMoney()
        {
            using Play play = AfterTutorial();

            // Cornwall shows no PlusButton, while Camelot does.
            Assert.DoesNotContain("PlusButton", play.Do("tap MapButton", "wait 1", "tap Cornwall", "wait 1", "show MapLeftPanel"));
            play.Do("tap CrossButton", "tap Camelot", "wait 1", "tap PlusButton", "tap ConfirmButton", "wait 2");

            // The purchase adds a sleeping seventh soldier, takes Party3 from 0.60 to 0.50 and
            // leaves Party2 at 0.60.
            Assert.Equal(7, Soldiers("Camelot"));
            string screen = play.Do("show");
            Assert.Contains("ZzzText: 1", screen);
            Assert.Contains("Party3Fill: fill 0.50", screen);
            Assert.Contains("Party2Fill: fill 0.60", screen);
        }

        [Fact]
        public void EachNewYearTheEnemiesPlanMoveAndThenTakeAState()
        {
            using Play play = AfterTutorial();
            // The two swipes reach the card-2 swipe that starts the tutorial, so
            // EndStartedTutorial ends it and closes the map.
            play.Do("swipe right", "wait 1", "swipe left", "wait 1");
            TutorialTests.EndStartedTutorial(play);

            // Swipes alternate direction, at most 8 of them, until the screen shows year 107.
            for (int i = 0; i < 8 && !play.Do("show").Contains("Year: 107"); i++) play.Do(i % 2 == 0 ? "swipe right" : "swipe left", "wait 1");
            // NorthMarch plans only Rheged against Cornwall, with Gododdin emptied and Rheged and
            // Elmet together holding 9.
            Assert.Equal("Rheged>Cornwall", string.Join(";", Commander("NorthMarch").PlannedWars.Select(w => w.ourState.name + ">" + w.enemyState.name)));
            Assert.Equal(0, Soldiers("Gododdin"));
            Assert.Equal(9, Soldiers("Rheged") + Soldiers("Elmet"));

            // By year 108 Cornwall is NorthMarch's, SaxonShore holds Wessex and Somerset is our
            // border. Our history draws 2 lines, counted by splitting the dump on the line-helper
            // name.
            for (int i = 0; i < 8 && !play.Do("show").Contains("Year: 108"); i++) play.Do(i % 2 == 0 ? "swipe right" : "swipe left", "wait 1");
            Assert.Equal("NorthMarch", Owner("Cornwall"));
            Assert.Equal("SaxonShore", Owner("Wessex"));
            Assert.Contains(WarsManager.instance.GetStateId(State("Somerset")), WarsManager.instance.GetOurBorderStates());
            Assert.Equal(2, play.Do("tap MapButton", "wait 1", "tap OurHistory", "show OurLineHelpers").Split("LineHelper(Clone) (parent").Length - 1);

            // A further YearChanged must leave only children with an Image under WarPlans.
            Commander("NorthMarch").YearChanged();
            play.Do("wait 1");
            Transform warPlans = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include).First(t => t.name == "WarPlans");
            Assert.All(Enumerable.Range(0, warPlans.childCount), i => Assert.True(warPlans.GetChild(i).GetComponent<Image>() != null));
        }

        [Fact]
        public void AnEnemyKeepsItsSoldierCountsBorderFlagsAndBaseTimers()
        {
            using Play play = AfterTutorial();
            EnemyWarCommander north = Commander("NorthMarch");
            // One AddSoldierToState and one RemoveSoldierFromState on Rheged leave the private
            // counters at 3 and 8.
            north.AddSoldierToState(State("Rheged"), State("Elmet"), 1);
            north.RemoveSoldierFromState(State("Rheged"), 1);
            Assert.Equal(3, Field<int>(north, "_numberOfSoldierNotInBorder"));
            Assert.Equal(8, Field<short>(north, "_totalnumberOfOurSoldiers"));

            // After three ConquerThisState calls, the last with Somerset and Wessex, Wessex is a
            // border state. Losing Wessex to Cornwall and a new year then leave Camelot's timer at
            // 1.
            north.ConquerThisState(State("Wessex"), State("Elmet"));
            north.ConquerThisState(State("Camelot"), State("Rheged"));
            north.ConquerThisState(State("Somerset"), State("Wessex"));
            Assert.True(State("Wessex").isBorderState);

            WarsManager.instance.LostThisState(State("Wessex"), State("Cornwall"));
            north.YearChanged();
            Assert.Contains("CamelotTimer: 1", play.Do("tap MapButton", "wait 1", "show"));
        }

        [Fact]
        public void AnEnemyPlansWarsOnlyAgainstCountriesItIsAtWarWith()
        {
            using Play play = AfterTutorial();

            // Essex loses 4 soldiers before the events of year 107, and every war NorthMarch then
            // plans targets a state of OurCountry.
            WarsManager.instance.RemoveSoldierFromState(State("Essex"), 4);
            WarsManager.instance.HandleYearEvents(107);

            Assert.All(Commander("NorthMarch").PlannedWars, w => Assert.Equal("OurCountry", w.enemyState.transform.parent.name));
        }
    }
}
