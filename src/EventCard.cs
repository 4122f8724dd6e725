/*
 * Asset holding aString, aShort and an event number; PlayEvent branches on that number.
 */
using UnityEngine;

[CreateAssetMenu]
public class EventCard : ScriptableObject
{
    public string aString;
    public short aShort;
    public short eventNum;

    public void PlayEvent()
    {

        switch (eventNum)
        {
            case 0:
                break;
            case 1:
                break;
        }

    }
}
