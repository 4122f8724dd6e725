using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    private PlayerData _playerData;
    private string _slotName;

    public static GameManager instance;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }
        instance = this;
    }

    private void Start()
    {
        // Each map keeps its own save, named after its scene.
        _slotName = SceneManager.GetActiveScene().name;

        // Only a map scene has an AssetBundleManager; the main menu has nothing to load.
        if (AssetBundleManager.instance == null)
        {
            return;
        }

        _playerData = SaveSystem.LoadPlayer(_slotName);

        // Without a save the language panel stays up, and its choice starts the new game through
        // AssetBundleManager.SetUpGame.
        if (_playerData != null)
        {
            AssetBundleManager.instance.SaveFound(_playerData.dataAssetBundleManager);
        }
    }

    public void LoadMap(int sceneBuildIndex)
    {
        SceneManager.LoadScene(sceneBuildIndex);
    }

    // Called by AssetBundleManager once the first bundles are loaded.
    public void SetUpCardManager()
    {
        if (_playerData == null)
        {
            CardManager.instance.SaveNotFound();
            WarsManager.instance.SaveNotFound();
            return;
        }

        CardManager.instance.SaveFound(_playerData.dataCardManager);
        WarsManager.instance.SaveFound(_playerData.dataWarsManager);
        if (MapEventsHandler.instance != null)
        {
            MapEventsHandler.instance.SaveFound(_playerData.dataMapEvents);
        }
        MenuManager.instance.SetupStatistics(_playerData.dataMenuManager);
        // State 0 is a tutorial that has not started yet; SetNextTutorialState would step it back
        // to -1.
        if (_playerData.dataOthers.nextTutorialState > 0)
        {
            TutorialManager.instance.SetNextTutorialState(_playerData.dataOthers.nextTutorialState);
        }
        WeatherManager.instance.SetWeatherState(_playerData.dataOthers.weatherState);
    }

    public void SaveTheGame()
    {
        SaveSystem.SavePlayer(_slotName);
    }
}
