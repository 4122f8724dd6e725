/*
 * Asset describing one map: its sprite, name, introduction text and ownership flag.
 */
using UnityEngine;

[CreateAssetMenu]
public class MapCardData : ScriptableObject
{
    public Sprite mapSprite;
    public string mapName;
    public string mapIntroduction;
    public bool isOwned;
}
