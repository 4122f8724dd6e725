/*
 * Checks SaveSystem against a temporary folder that belongs to one test: the constructor resets
 * Engine and points Application.persistentDataPath there, and Dispose deletes the folder. The
 * tests cover loading a missing, empty or foreign slot, and saving over and erasing a slot.
 * Parallel runs are turned off because the engine and this path are shared static state.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class SaveSystemTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public SaveSystemTests()
        {
            Engine.Reset();
            Application.persistentDataPath = _folder;
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The slot name "slot" maps to SaveData/slot.sav under the folder.
        /// </summary>
        private string SlotPath => Path.Combine(_folder, "SaveData", "slot.sav");

        [Fact]
        public void MissingEmptyAndForeignSavesLoadAsNothing()
        {
            Assert.Null(SaveSystem.LoadPlayer("slot"));

            Directory.CreateDirectory(Path.GetDirectoryName(SlotPath));
            File.WriteAllBytes(SlotPath, new byte[0]);
            Assert.Null(SaveSystem.LoadPlayer("slot"));
            // An empty file loads as null and is deleted.
            Assert.False(File.Exists(SlotPath));

            // A valid BinaryFormatter stream that holds a Version instead of the save type must
            // load as null and log the type's name.
            using (FileStream stream = File.Create(SlotPath)) new BinaryFormatter().Serialize(stream, new Version(1, 2));
            string error = "";
            Application.logMessageReceived += (condition, stackTrace, type) => error += condition;
            Assert.Null(SaveSystem.LoadPlayer("slot"));
            Assert.Contains("Unexpected type in save file: System.Version", error);
        }

        [Fact]
        public void ASaveReplacesThePreviousFileAndEraseDataRemovesTheSlot()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SlotPath));
            File.WriteAllText(SlotPath, "an older save");

            SaveSystem.SavePlayer("slot");
            Assert.NotNull(SaveSystem.LoadPlayer("slot"));
            // A single remaining file means the save replaced the old text file.
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(SlotPath)));

            SaveSystem.EraseData("slot");
            Assert.False(File.Exists(SlotPath));
            Assert.Null(SaveSystem.LoadPlayer("slot"));
        }
    }
}
