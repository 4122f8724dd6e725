/*
 * Batches outline refreshes for puzzle shapes so that each marked shape is rebuilt at most once
 * per frame. MarkDirty records a shape's transform in a set, which drops repeated marks.
 * LateUpdate drains the set, adds a PuzzleShapeOutline where one is missing, and calls
 * RefreshOutline on each shape.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzleOutlineManager : MonoBehaviour
{
    public static PuzzleOutlineManager Instance { get; private set; }
    
    private readonly HashSet<Transform> _dirtyShapes = new HashSet<Transform>();
    private readonly List<Transform> _processingBuffer = new List<Transform>();
    
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else Instance = this;
    }
    
    public void MarkDirty(Transform shapeParent)
    {
        if (shapeParent == null) return;
        _dirtyShapes.Add(shapeParent);
    }

    private void LateUpdate()
    {
        if (_dirtyShapes.Count == 0) return;

        // Copying and clearing the set before the loop lets refreshes mark shapes again without
        // changing the collection being read; those marks wait for the next frame.
        _processingBuffer.Clear();
        _processingBuffer.AddRange(_dirtyShapes);
        _dirtyShapes.Clear();

        for (int i = 0; i < _processingBuffer.Count; i++)
        {
            Transform shape = _processingBuffer[i];
            // Destroyed Unity objects compare equal to null, so shapes removed after being marked
            // are skipped.
            if (shape == null) continue;

            var outline = shape.GetComponent<PuzzleShapeOutline>();

            if (outline == null)
            {
                // Shapes without children never get an outline component added.
                if(shape.childCount == 0) continue;
                outline = shape.gameObject.AddComponent<PuzzleShapeOutline>();
            }
            outline.RefreshOutline();
        }
    }
}
