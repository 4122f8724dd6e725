using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component for individual state buttons on the world map.
/// Handles image highlighting and state metadata.
/// </summary>
public class StateButton : MonoBehaviour
{
    /// <summary>
    /// Filled from the sprite's first physics shape in Awake, in the sprite's local units.
    /// </summary>
    public List<Vector2> localPolygon;
    public List<StateButton> neighborStates;
    public Image stateImage;

    /// <summary>
    /// Last parent this StateButton was a child of. Lets us notify both
    /// the old and the new parent group when the state is re-parented.
    /// </summary>
    private Transform _lastKnownParent;

    private void Awake()
    {
        stateImage = GetComponent<Image>();

        /// <summary>
        /// Gets the physics shape from the attached image's sprite for polygon boundary definition.
        /// </summary>
        localPolygon = new List<Vector2>();
        // Requires a sprite on the Image; a sprite with no physics shape leaves the list empty.
        if (stateImage.sprite.GetPhysicsShapeCount() > 0) stateImage.sprite.GetPhysicsShape(0, localPolygon);

        /// <summary>
        /// Only the opaque part of the sprite reacts to clicks; the transparent margins around the state are ignored.
        /// </summary>
        stateImage.alphaHitTestMinimumThreshold = 0.5f;

        // Cached so OnTransformParentChanged can still name the parent the state just left.
        _lastKnownParent = transform.parent;
    }

    private void Start()
    {
        /// <summary>
        /// Mark this StateButton's parent group as dirty the first
        /// time the state appears in the hierarchy.
        /// </summary>
        if (PuzzleOutlineManager.Instance != null)
            PuzzleOutlineManager.Instance.MarkDirty(transform.parent);
    }

    /// <summary>
    /// Called by Unity whenever this GameObject is re-parented: both the old
    /// and the new parent need to redraw. Skipped while no manager instance exists.
    /// </summary>
    private void OnTransformParentChanged()
    {
        Transform newParent = transform.parent;

        if (PuzzleOutlineManager.Instance != null)
        {
            // The old parent must be marked before the cache is overwritten, or it would never
            // redraw.
            PuzzleOutlineManager.Instance.MarkDirty(_lastKnownParent);
            PuzzleOutlineManager.Instance.MarkDirty(newParent);
        }

        _lastKnownParent = newParent;
    }

    public bool isBorderState = false;
}
