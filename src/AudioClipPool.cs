/*
 * Picks a random clip from the array and never repeats the previous index while more than one clip
 * exists.
 */
using UnityEngine;

[System.Serializable]
public class AudioClipPool
{
    public AudioClip[] clips;

    private int _lastIndex = -1;

    public AudioClip PickRandom()
    {
        if (clips == null || clips.Length == 0) return null;
        if (clips.Length == 1) return clips[0];

        int index;
        do { index = Random.Range(0, clips.Length); }
        while (index == _lastIndex);

        _lastIndex = index;
        return clips[index];
    }
}
