using System;
using UnityEngine;

// Draws debug shapes in the scene until disposed; nothing is drawn here.
class StatefulDebugRenderer : IDisposable
{
    public enum FillMode
    {
        OUTLINE,
        FILLED
    }

    public StatefulDebugRenderer(bool depthTest)
    {
    }

    public void DrawThickLine(Vector3[] points, Vector3 normal, float width, Color color)
    {
    }

    public void DrawPolygon(Vector3 topLeft, Vector3 bottomLeft, Vector3 topRight, Vector3 bottomRight, Color color, FillMode fillMode)
    {
    }

    public void Dispose()
    {
    }
}
