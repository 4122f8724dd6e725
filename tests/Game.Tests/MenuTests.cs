/*
 * Drives the in-game menu and checks its panel movement, statistics, hand layout, audio sliders,
 * fonts, language switch, frame rate settings, tooltips and win ratios. NewGame is the shared
 * command list that starts a fresh English game. Mixer reads the audio manager's private mixer by
 * reflection to get a decibel value. Values keeps the party, year and statistics lines so that
 * screens in different languages can be compared.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        private static readonly string[] NewGame = { "swipe up", "wait 2", "tap English", "wait 5" };

        private static float Mixer(string name)
        {
            // The mixer field is private, so it is read by reflection; GetFloat then fills value
            // with the named exposed parameter.
            AudioMixer mixer = (AudioMixer)typeof(AudioManager).GetField("_audioMixer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AudioManager.instance);
            mixer.GetFloat(name, out float value);
            return value;
        }

        /// <summary>
        /// Only the numeric lines are kept, so the texts can change language while the values must
        /// still match.
        /// </summary>
        private static string Values(string screen) => string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("Party") || l.StartsWith("Year") || l.StartsWith("MenuNumber")));

        [Fact]
        public void MenuOpensAndClosesSlidesTheBarsShowsTheStatisticsAndSetsTheControls()
        {
            using Play play = new Play();
            play.Do(NewGame);
            // Two right swipes, the end of the tutorial, and then a left and a right swipe bring
            // up the statistics.
            play.Do("swipe right", "wait 1", "swipe right", "wait 1");
            TutorialTests.EndStartedTutorial(play);
            string stats = play.Do("swipe left", "wait 1", "swipe right", "wait 2", "show");
            Assert.Contains("MenuNumber1: 5", stats);
            Assert.Contains("MenuNumber2: 3", stats);
            Assert.Contains("MenuNumber4: 107", stats);
            Assert.Contains("MenuNumber5: 1", stats);
            // -192 is the closed menu position and 960 the open one; both esc and the menu button
            // toggle it.
            Assert.StartsWith("Menu (parent Canvas) at (-192.00", play.Do("show Menu"));

            Assert.StartsWith("Menu (parent Canvas) at (960.00", play.Do("key esc", "wait 1.5", "show Menu"));
            Assert.StartsWith("Menu (parent Canvas) at (-192.00", play.Do("key esc", "wait 1.5", "show Menu"));
            Assert.StartsWith("Menu (parent Canvas) at (960.00", play.Do("tap MenuButton", "wait 1.5", "show Menu"));
            Assert.Contains("MenuButton (parent MenuButtonHolder) at (544.00", play.Do("show LeftBar"));

            TutorialManager.instance.SetNextTutorialState(32);
            // After the tutorial, left-hand mode puts the map's side panel at x 1660, and
            // right-hand mode puts it back at 260.
            Assert.StartsWith("MapLeftPanel (parent MapPanel) at (1660.00", play.Do("tap LeftHandButton", "tap MapButton", "wait 1", "show MapLeftPanel"));
            Assert.Contains("LeftHandBorder", play.Do("show Menu"));
            Assert.StartsWith("MapLeftPanel (parent MapPanel) at (260.00", play.Do("tap RightHandButton", "show MapLeftPanel"));
            play.Do("tap CardButton", "wait 1");
            // Leaving the map for the cards removes the left-hand border from the menu.
            Assert.DoesNotContain("LeftHandBorder", play.Do("show Menu"));
            play.Do("slide MusicSlider 0.5", "slide SfxSlider 0.25");
            // -6.02 and -12.04 dB are 20·log10 of 0.5 and 0.25. At 0 the mixer sits at the -80
            // floor instead of minus infinity.
            Assert.Equal(-6.02f, Mixer("MusicVolume"), 2);
            Assert.Equal(-12.04f, Mixer("SFXVolume"), 2);
            play.Do("slide SfxSlider 0");
            Assert.Equal(-80f, Mixer("SFXVolume"));
            Assert.Contains("font Medieval", play.Do("tap MedievalFontButton", "show MenuText0"));

            Assert.StartsWith("Menu (parent Canvas) at (-192.00", play.Do("tap MenuButton", "wait 1.5", "show Menu"));
            // BarsButton toggles LeftBar between x 240 and 432.
            Assert.StartsWith("LeftBar (parent Canvas) at (240.00", play.Do("tap BarsButton", "wait 1.5", "show LeftBar"));
            Assert.StartsWith("LeftBar (parent Canvas) at (432.00", play.Do("tap BarsButton", "wait 1.5", "show LeftBar"));
        }

        [Fact]
        public void PersianAndBackReloadTheTextsOverTheSameCardValues()
        {
            using Play play = new Play();
            play.Do(NewGame);
            string english = play.Do("swipe right", "wait 1", "show");
            Assert.Contains("Question: Sire, the knights need new armour before the winter campaign.", english);

            // Esc opens the menu, where the language is changed, and 3 s is given for the texts to
            // reload.
            string persian = play.Do("key esc", "wait 1.5", "tap LanguageButton", "tap PersianOption", "wait 3", "show");
            Assert.Contains("Question: قربان، شوالیه‌ها پیش از لشکرکشی زمستانی به زره تازه نیاز دارند.", persian);
            Assert.Contains("MenuText0: آمار", persian);
            Assert.Contains("MaxFpsTitle: حداکثر فریم", persian);
            // The party, year and statistics lines are equal before and after, so only the texts
            // changed.
            Assert.Equal(Values(english), Values(persian));
            // Persian texts are right-aligned in the Persian font, and English ones are
            // left-aligned.
            Assert.Contains("align Right font Persian", play.Do("show MenuText12"));
            Assert.Contains("align Right font Persian", play.Do("show VSyncTitle"));
            Assert.Contains("ارتش", play.Do("hover Party2", "show TooltipText"));

            // Leaving Party2 first closes its tooltip before switching back.
            string back = play.Do("leave Party2", "tap LanguageButton", "tap EnglishOption", "wait 3", "show");
            Assert.Contains("Question: Sire, the knights need new armour before the winter campaign.", back);
            Assert.Contains("MenuText0: Statistics", back);
            Assert.Equal(Values(english), Values(back));
            Assert.Contains("align Left font English", play.Do("show MenuText12"));
            Assert.Contains("align Left font English", play.Do("show VSyncTitle"));
        }

        [Fact]
        public void VSyncOffThenNextAndPreviousWalkTheMaxFpsAndARestartKeepsThem()
        {
            using Play play = new Play();
            play.Do("swipe up", "wait 2");
            // The default is 60 fps, shown with the note about other values.
            Assert.Contains("MaxFpsValue: 60", play.Do("show"));
            Assert.Contains("MaxFpsNote: Other values", play.Do("show"));

            // With vsync off the note goes away. Next from 60 gives 120, and two steps back give
            // 30.
            Assert.DoesNotContain("MaxFpsNote", play.Do("tap VSyncToggle", "show"));
            Assert.Contains("MaxFpsValue: 120", play.Do("tap MaxFpsNext", "show"));
            Assert.Contains("MaxFpsValue: 30", play.Do("tap MaxFpsPrev", "tap MaxFpsPrev", "show"));
            Assert.Equal(30, Application.targetFrameRate);

            // After a restart, the 30 fps choice and vsync off are both applied again.
            play.Restart();
            string screen = play.Do("swipe up", "wait 2", "show");
            Assert.Contains("MaxFpsValue: 30", screen);
            Assert.DoesNotContain("MaxFpsNote", screen);
            Assert.Equal((0, 30), (QualitySettings.vSyncCount, Application.targetFrameRate));
        }

        [Fact]
        public void HoveringATooltipItemShowsItsTextBesideItAndLeavingHidesIt()
        {
            using Play play = new Play();
            play.Do(NewGame);

            string slot = play.Do("hover InventorySlot0", "show TooltipPanel");
            // Each hover places the panel beside its item: (940, 40) for slot 0 and (760, 1010)
            // for the army gauge.
            Assert.StartsWith("TooltipPanel (parent Canvas) at (940.00, 40.00)", slot);
            Assert.Contains("\"An empty slot. Magical items you win are kept here.\"", slot);
            Assert.DoesNotContain("TooltipText", play.Do("leave InventorySlot0", "show"));

            string gauge = play.Do("hover Party2", "show TooltipPanel");
            Assert.StartsWith("TooltipPanel (parent Canvas) at (760.00, 1010.00)", gauge);
            Assert.Contains("\"The army: too weak", gauge);
            Assert.Contains("TooltipText: The church:", play.Do("leave Party2", "hover Party0", "show"));
            Assert.Contains("TooltipText: The treasury:", play.Do("leave Party0", "hover Party3", "show"));
            Assert.Contains("TooltipText: The years of your reign.", play.Do("leave Party3", "hover YearBox", "show"));
            play.Do("leave YearBox");

            // Activating the slot's first child fills it with an item, and the tooltip changes to
            // Excalibur.
            Example.Host.Find("InventorySlot3").transform.GetChild(0).gameObject.SetActive(true);
            Assert.Contains("TooltipText: Excalibur:", play.Do("hover InventorySlot3", "show"));
            Assert.Contains("TooltipText: An empty slot.", play.Do("leave InventorySlot3", "hover InventorySlot1", "show"));
        }

        [Fact]
        public void RatiosDivideWinsByLossesOrByOneWhileThereAreNone()
        {
            using Play play = new Play();
            play.Do("swipe up", "wait 2");
            MenuManager menu = MenuManager.instance;
            // Two hands started and 3 won give 3 / 1 = 3.0 while there are no losses; losing 0
            // leaves the ratio unchanged.
            menu.BlackJackStarted(2);
            menu.BlackJackWin(3);
            Assert.Contains("MenuNumber10: 3.0", play.Do("show"));
            menu.BlackJackLost(0);
            Assert.Contains("MenuNumber10: 3.0", play.Do("show"));
            // Two losses make 3 / 2 = 1.5. One jousting loss with no wins gives 0.0, and one cloud
            // win with no loss gives 1.0.
            menu.BlackJackLost(2);
            menu.JoustingLost();
            menu.ChaosCloudWin();
            string screen = play.Do("show");
            Assert.Contains("MenuNumber9: 2", screen);
            Assert.Contains("MenuNumber10: 1.5", screen);
            Assert.Contains("MenuNumber12: 0.0", screen);
            Assert.Contains("MenuNumber14: 1.0", screen);

            play.Restart();
            play.Do("swipe up", "wait 2");
            // Loaded statistics: 4 blackjack wins over no losses read 4.0, and 3 jousting wins
            // over 2 losses read 1.5. The longest reign of 5 years shows in MenuNumber5.
            PlayerData.DataMenuManager saved = new PlayerData.DataMenuManager { blackJackWins = 4, joustingWins = 3, jousitngLosts = 2, longestYearInPower = 5 };
            MenuManager.instance.SetupStatistics(saved);
            screen = play.Do("show");
            Assert.Contains("MenuNumber10: 4.0", screen);
            Assert.Contains("MenuNumber12: 1.5", screen);
            Assert.Contains("MenuNumber5: 5", screen);
        }

        [Fact]
        public void TheLanguageDropdownOpensAndEveryChoiceClosesIt()
        {
            using Play play = new Play();
            play.Do("swipe up", "wait 2");
            // The dropdown starts closed.
            Assert.DoesNotContain("EnglishOption", play.Do("show LanguageDropdown"));

            string open = play.Do("tap LanguageButton", "wait 0.5", "show LanguageDropdown");
            Assert.Contains("EnglishOption", open);
            Assert.Contains("colour RGBA(1.000, 1.000, 1.000, 1.000) sprite DropDownBackground", open);
            // The arrow turns to 180 degrees while the list is open and back to 0 (mod 360) when
            // it closes.
            Assert.Equal(180f, Example.Host.Find("DropDownArrow").transform.eulerAngles.z, 1);

            // Choosing Persian closes the list and switches the menu texts. Two taps on the button
            // then open and close it again.
            Assert.DoesNotContain("PersianOption", play.Do("tap PersianOption", "wait 1", "show LanguageDropdown"));
            Assert.Contains("MenuText0: آمار", play.Do("show"));
            Assert.Contains("PersianOption", play.Do("tap LanguageButton", "show LanguageDropdown"));
            Assert.DoesNotContain("PersianOption", play.Do("tap LanguageButton", "show LanguageDropdown"));
            Assert.Equal(0f, Example.Host.Find("DropDownArrow").transform.eulerAngles.z % 360f, 1);
        }

        [Fact]
        public void SwitchingInTheAfterlifeKeepsItsCardAndTheNextComesInTheNewLanguage()
        {
            using Play play = new Play();
            Directory.CreateDirectory(play.Folder);
            play.Do(NewGame);
            TutorialManager.instance.SetNextTutorialState(32);
            play.Do("wait 1");
            // Past the tutorial, the Party0 gauge is nearly emptied, and two left swipes then
            // reach the death card.
            Example.Host.Find("Party0Fill").GetComponent<Image>().fillAmount = 0.01f;
            Assert.Contains("Question: You have died, Your Majesty.", play.Do("swipe left", "wait 1", "swipe left", "wait 3", "show"));

            // Switching language here keeps the death card on screen and changes the menu without
            // showing the loading screen.
            string screen = play.Do("key esc", "wait 1.5", "tap LanguageButton", "tap PersianOption", "wait 2", "show");
            Assert.Contains("Question: You have died, Your Majesty.", screen);
            Assert.Contains("MenuText0: آمار", screen);
            Assert.False(LoadingScreen().activeSelf);
            // The next card arrives in Persian.
            Assert.Contains("CharacterName: بانوی دریاچه", play.Do("key esc", "wait 1.5", "swipe left", "wait 2", "show"));
            Assert.False(File.Exists(Path.Combine(play.Folder, "error_log.txt")));
        }

        /// <summary>
        /// Inactive objects are included because the loading screen is hidden when it is checked.
        /// </summary>
        private static GameObject LoadingScreen() => Object.FindObjectsByType<Transform>(FindObjectsInactive.Include).First(t => t.name == "LoadingScreen").gameObject;
    }
}
