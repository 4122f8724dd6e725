/*
 * Checks the map picker: left and right swipes move between Logres and Lyonesse, and a swipe past
 * either end leaves the shown map as it is. A swipe up loads the chosen map's scene.
 */
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests
    {
        [Fact]
        public void SwipesBrowseTheMapsSpringBackAtTheEndsAndSwipeUpPlaysTheMap()
        {
            using Play play = new Play();
            Assert.Contains("MapName: Logres", play.Do("show"));

            Assert.Contains("MapName: Lyonesse", play.Do("swipe left", "show"));
            Assert.Contains("MapIntroduction: A coastal realm", play.Do("show"));
            Assert.Contains("MapName: Lyonesse", play.Do("swipe left", "show"));
            Assert.Contains("MapName: Logres", play.Do("swipe right", "show"));
            Assert.Contains("MapName: Logres", play.Do("swipe right", "show"));

            // Half a second after the swipe up, the Logres scene is active and shows the language
            // choice.
            Assert.Contains("EnglishLabel: English", play.Do("swipe up", "wait 0.5", "show"));
            Assert.Equal("Logres", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }
}
