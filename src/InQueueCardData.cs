/*
 * Card text asset that adds a short count of years in queue.
 */
using UnityEngine;
[CreateAssetMenu]

public class InQueueCardData : CardTextData
{
    public short inQueueYears;
}
