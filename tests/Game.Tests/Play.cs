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
