/*
 * Keeps one static instance and forwards a map-load request with its scene build index to
 * GameManager's instance.
 */
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    short _mapCardIndex;

    public static MainMenuManager instance; // Instance of the class
    
    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }
        instance = this;
    }

    public void LoadMap(int sceneBuildIndex)
    {
        GameManager.instance.LoadMap(sceneBuildIndex);
    }
}
