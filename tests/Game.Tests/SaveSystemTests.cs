using System;
using System.IO;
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

        [Fact]
        public void SaveTakenWhileNothingRunsLoadsBackWithTheDefaults()
        {
            SaveSystem.SavePlayer("slot");

            PlayerData data = SaveSystem.LoadPlayer("slot");

            Assert.NotNull(data);
            Assert.Equal(0, data.dataCardManager.year);
            Assert.Equal(16, data.dataCardManager.deathIndex.Length);
            Assert.Empty(data.dataCardManager.cardsSeenHashSet);
            Assert.Empty(data.dataWarsManager.soldierNumTOStateIDListDictionary);
            Assert.Empty(data.dataMapEvents.pendingStartCardIds);
        }
    }
}
