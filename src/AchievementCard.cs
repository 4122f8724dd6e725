/*
 * Card text asset that adds an achievement string for each answer side.
 */
using UnityEngine;

[CreateAssetMenu]

public class AchievementCard : CardTextData
{
    public string rightAchievement;
    public string leftAchievement;
}
