/*
 * Asset linking a card id to its next card, event byte, queue year byte and four effect values for
 * each answer side.
 */
using UnityEngine;
[CreateAssetMenu]
public class CardNumberData : ScriptableObject
{
    public ushort id;
    public CardNumberData RightNextCard;
    public CardNumberData LeftNextCard;
    public byte rightEventCard;
    public byte leftEventCard;
    public byte RightInQueueCardYear;
    public byte LeftInQueueCardYear;
    public short[] rightEffects = new short[4];
    public short[] leftEffects = new short[4];
}
