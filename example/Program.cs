using System;
using System.IO;

namespace Example
{
    /// <summary>Plays Unity's part: builds the scenes, runs the frames and turns typed commands into touches and clicks.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string saveFolder = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "save");
            Host host = new Host(saveFolder, true);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                try
                {
                    string output = host.Do(line);
                    if (output.Length > 0) Console.Write(output);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}
