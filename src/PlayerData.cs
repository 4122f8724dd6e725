/*
 * Captures the game's current state as one serializable object graph. Building a PlayerData builds
 * one nested record per area of the game. Each record's constructor copies values from its manager
 * singleton when that singleton exists, and otherwise keeps its field defaults. SaveSystem passes
 * the whole graph to BinaryFormatter. On load, the formatter fills the fields from the file
 * without running these constructors or field initializers, so the managers are not read again
 * then, and OptionalField fields that an older file lacks come back null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    /// <summary>
    /// Field names are the member names the formatter writes, so renaming a field here stops
    /// existing saves from restoring it under the new name.
    /// </summary>
    public DataCardManager dataCardManager;
    public DataAssetBundleManager dataAssetBundleManager;
    public DataWarsManager dataWarsManager;
    public DataMenuManager dataMenuManager;
    public DataOthers dataOthers;
    /// <summary>
    /// A field added once saves already exist needs OptionalField. Without it, files written before
    /// the field existed fail to deserialize, and LoadPlayer then returns null.
    /// </summary>
    [System.Runtime.Serialization.OptionalField] public DataMapEvents dataMapEvents;
    /// <summary>
    /// Creating a PlayerData is the moment the snapshot is taken: each of the six records reads its
    /// manager right here. The records do not depend on each other, so their order does not matter.
    /// </summary>
    public PlayerData()
    {
        dataCardManager = new DataCardManager();
        dataAssetBundleManager = new DataAssetBundleManager();
        dataWarsManager = new DataWarsManager();
        dataOthers = new DataOthers();
        dataMenuManager = new DataMenuManager();
        dataMapEvents = new DataMapEvents();

    }

    [System.Serializable]
    public class DataMapEvents
    {
        public List<short> triggeredStateIds = new List<short>();
        public List<int> pendingStartCardIds = new List<int>();
        public DataMapEvents()
        {
            // With no handler instance, both lists stay as the empty lists from their
            // initializers.
            if (MapEventsHandler.instance != null)
            {
                triggeredStateIds = MapEventsHandler.instance.GetTriggeredStateIds();
                pendingStartCardIds = MapEventsHandler.instance.GetPendingStartCardIds();
            }
        }
    }

    [System.Serializable]
    public class DataAssetBundleManager
    {
        public int currentBundleIndex;
        public int currentCardInABundleIndex;
        public int currentLanguageIndex;
        /// <summary>
        /// The bundle order that currentBundleIndex counts in; files saved without it load it as null.
        /// </summary>
        [System.Runtime.Serialization.OptionalField] public List<int> shuffledBundleIndices;
        public DataAssetBundleManager()
        {
            // Without an AssetBundleManager instance all three indexes save as 0 and the order as null.
            if (AssetBundleManager.instance != null)
            {
                currentBundleIndex = AssetBundleManager.instance.CurrentBundleIndex;
                currentCardInABundleIndex = AssetBundleManager.instance.CurrentCardInABundleIndex;
                currentLanguageIndex = AssetBundleManager.instance.CurrentLanguageIndex; 
                shuffledBundleIndices = AssetBundleManager.instance.ShuffledBundleIndices;
            }
        }
    }

    [System.Serializable]
    public class DataWarsManager
    {
        /// <summary>
        /// If WarsManager is missing, the fields that have initializers keep them, such as an empty
        /// list or a four-element zero array. The border and war-side lists below have no
        /// initializer and stay null.
        /// </summary>
        public List<byte> statesParentNumberList = new List<byte>();
        public bool magicalSaddle;
        public short numberOfOurStates;
        public bool isRightHand;
        public int conqueredStatesInThisKing;

        /// <summary>
        /// BinaryFormatter writes a Dictionary together with its key comparer, which is why the
        /// load binder in SaveSystem also admits EqualityComparer types.
        /// </summary>
        public Dictionary<byte, List<short>> soldierNumTOStateIDListDictionary = new Dictionary<byte, List<short>>();
        public short[] farthestStates = new short[4];

        /// <summary>
        /// These nested lists stay null when no WarsManager existed at save time.
        /// </summary>
        public List<List<List<short>>> enemyBorderStates;
        public List<List<List<short>>> enemyWarSides;
        public List<int> ourBorderStates;

        public bool tutorial;

        // ✅ دو دنباله جدا برای هر طرف جنگ
        public List<BattleHistoryEntry> ourBattleHistory = new List<BattleHistoryEntry>();
        public List<BattleHistoryEntry> enemyBattleHistory = new List<BattleHistoryEntry>();

        /// <summary>
        /// This class is nested one level deeper than the other records, so the load binder has a
        /// separate DeclaringType check for DataWarsManager to accept it.
        /// </summary>
        [System.Serializable]
        public class BattleHistoryEntry
        {
            public bool wasSuccessful;
            public short attackerStateId;
            public short targetStateId;

            /// <summary>
            /// Each color is kept as four separate floats. The load binder accepts only primitives,
            /// strings, the listed collections and these nested classes, so a UnityEngine.Color
            /// field here would make every load fail.
            /// </summary>
            public float previousOwnerColorR, previousOwnerColorG, previousOwnerColorB, previousOwnerColorA;
            public float previousOwnerLineColorR, previousOwnerLineColorG, previousOwnerLineColorB, previousOwnerLineColorA;
            public byte previousOwnerCountryIndex;
        }

        public DataWarsManager()
        {
            if (WarsManager.instance != null)
            {
                statesParentNumberList = WarsManager.instance.GetStatesParentNumber();
                conqueredStatesInThisKing = WarsManager.instance.ConqueredStatesInThisKing;
                farthestStates = WarsManager.instance.GetFarthestStatesID();
                magicalSaddle = WarsManager.instance.MagicalSaddle;
                isRightHand = WarsManager.instance.IsRightHand;
                numberOfOurStates = WarsManager.instance.NumberOfOurStates;
                soldierNumTOStateIDListDictionary = WarsManager.instance.GetSoldierNumTOStateIDListDictionary();
                enemyBorderStates = WarsManager.instance.GetEnemyBorderStates();
                ourBorderStates = WarsManager.instance.GetOurBorderStates();
                enemyWarSides = WarsManager.instance.GetEnemyWarSides();
                tutorial = WarsManager.instance.Tutorial;
                ourBattleHistory = WarsManager.instance.GetOurBattleHistory();
                enemyBattleHistory = WarsManager.instance.GetEnemyBattleHistory();
            }
        }
    }

    [System.Serializable]
    public class DataCardManager
    {
        public List<int> queueCardsID = new List<int>();
        public List<int> queueCardsYears = new List<int>();
        public int year;
        public int yearInPower;
        /// <summary>
        /// The array has four entries by default, and this default is kept only when CardManager is
        /// absent.
        /// </summary>
        public float[] partysValue = new float[4];
        public bool stoneOfTruth;
        public int numberOfDeaths;
        public short numberShowedCards;
        public int[] deathIndex = new int[16];
        public HashSet<ushort> cardsSeenHashSet = new HashSet<ushort>();
        public List<bool> charactersSeen = new List<bool>();
        public bool[] activeInventories = new bool[4];
        public int lastYearMapVisited;
        public DataCardManager()
        {
            if (CardManager.instance != null)
            {
                // The getters add one for display; the save keeps the values themselves.
                year = CardManager.instance.GetYear() - 1;
                yearInPower = CardManager.instance.GetYearInPower() - 1;
                partysValue = CardManager.instance.GetPartysValue();
                stoneOfTruth = CardManager.instance.StoneOfTruth;
                numberOfDeaths = CardManager.instance.NumberOfDeaths;
                queueCardsYears = CardManager.instance.InQueueCardsYears;
                queueCardsID = CardManager.instance.GetInQueueCardsID();
                deathIndex = CardManager.instance.DeathIndex;
                // HashSet<ushort> loads only because the binder accepts HashSet<> with a primitive
                // argument.
                cardsSeenHashSet = CardManager.instance.CardsSeenHashSet;
                charactersSeen = CardManager.instance.CharactersSeen;
                activeInventories = CardManager.instance.ActiveInventories;
                lastYearMapVisited = CardManager.instance.LastYearMapVisited;
            }
        }

    }

    [System.Serializable]
    public class DataMenuManager
    {
        public int blackJackPlayedCount;
        public int blackJackWins;
        public int blackJackLosts;
        public int joustingPlayedCount;
        public int joustingWins;
        public int jousitngLosts;
        public int choasCloudPlayedCount;
        public int chaosClousWin;
        public int chaosCloudLost;
        public int longestYearInPower;
        public int numberOfTrainedSoldier;

        public DataMenuManager()
        {
            if (MenuManager.instance != null)
            {
                // 🔒 مقدار همیشه از MenuManager خوانده می‌شود
                blackJackPlayedCount = MenuManager.instance.BlackJackPlayedCount;
                blackJackWins = MenuManager.instance.BlackJackWins;
                blackJackLosts = MenuManager.instance.BlackJackLosts;
                joustingPlayedCount = MenuManager.instance.JoustingPlayedCount;
                joustingWins = MenuManager.instance.JoustingWins;
                jousitngLosts = MenuManager.instance.JousitngLosts;
                choasCloudPlayedCount = MenuManager.instance.ChaosCloudPlayedCount;
                chaosClousWin = MenuManager.instance.ChaosCloudWins;
                chaosCloudLost = MenuManager.instance.ChaosCloudLosts;
                longestYearInPower = MenuManager.instance.LongestYearInPower;
                numberOfTrainedSoldier = MenuManager.instance.NumberOfTrainedSoldiers;
            }
        }
    }

    [System.Serializable]
    public class DataOthers
    {
        public int nextTutorialState;
        public int weatherState;
        public DataOthers()
        {
            // Each manager is checked on its own, so a missing TutorialManager leaves only
            // nextTutorialState at 0 and weatherState is still read.
            if (TutorialManager.instance != null)
            {
                nextTutorialState = TutorialManager.instance.NextTutorialState;
            }
            if (WeatherManager.instance != null)
            {
                weatherState = WeatherManager.instance.WeatherState;
            }
        }
    }


}
