using UnityEngine;

// Marks a conquest button as the first conquest of its map: on first entry the map bundle
// chooses which card the sequence starts with. Cards come from the map bundle and are read
// by id (Excel column B - not from the file name).
[RequireComponent(typeof(StateButton))]
public class FirstConquestCards : MonoBehaviour
{
    // The id (Excel column B of the map bundle's Cards.csv) of the MAIN card (first two
    // digits even) the sequence starts with - e.g. Excalibur is 10031.
    [Tooltip("id (Excel column B, not the file name) of the map-bundle MAIN card (first two digits even) the sequence starts with - e.g. 10031 for Excalibur. 0 = nothing.")]
    [SerializeField] private int _startCardId;

    /// <summary>
    /// Read-only to other scripts; the value is set in the Inspector.
    /// </summary>
    public int StartCardId { get => _startCardId; }
}
