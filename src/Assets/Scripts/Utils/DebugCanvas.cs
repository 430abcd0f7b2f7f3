using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Records debug shapes during the frame, to replay them to a renderer when the frame is drawn.
class DebugCanvas
{
    private readonly List<Action<StatefulDebugRenderer>> _shapes = new List<Action<StatefulDebugRenderer>>();

    public void Clear()
    {
        _shapes.Clear();
    }

    public void DrawThickLine(IEnumerable<Vector3> points, Vector3 normal, float width, Color color)
    {
        var pointArray = points.ToArray();
        _shapes.Add(renderer => renderer.DrawThickLine(pointArray, normal, width, color));
    }

    public void Draw(StatefulDebugRenderer renderer)
    {
        foreach (var shape in _shapes)
        {
            shape(renderer);
        }
    }
}
