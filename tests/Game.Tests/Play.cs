using System;
using System.IO;
using Example;

namespace Game.Tests
{
    /// <summary>A fresh save folder and a host started on the main menu, as `dotnet run --project example` does.</summary>
    public sealed class Play : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        public Host Host;

        public Play(bool paceToWallClock = false)
        {
            Host = new Host(Folder, paceToWallClock);
        }

        /// <summary>A new English game on the first map, as J2 starts it.</summary>
        public static Play NewGame()
        {
            Play play = new Play();
            play.Do("swipe up", "wait 2", "tap English", "wait 5");
            return play;
        }

        /// <summary>A new game whose tutorial is over, as a restored save resumes it (SetNextTutorialState(32) runs the last step).</summary>
        public static Play AfterTutorial()
        {
            Play play = NewGame();
            TutorialManager.instance.SetNextTutorialState(32);
            return play;
        }

        public string Do(params string[] commands)
        {
            string output = "";
            foreach (string command in commands) output = Host.Do(command);
            return output;
        }

        public void Restart() => Host = new Host(Folder, false);

        public void Dispose()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
