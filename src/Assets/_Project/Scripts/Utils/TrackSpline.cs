/*
 * Draws a debug view of this spline's track surface when it is selected in the editor. It steps
 * along the curve one length unit at a time. For each pair of consecutive samples it fills a
 * translucent green quad spanning the metadata's left and right widths, and draws a red
 * racing-line segment. Both are raised 0.3 above the curve.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class TrackSpline : MonoBehaviour
{
    /// <summary>
    /// Used here as the thickness of the drawn racing line.
    /// </summary>
    public const float TrackMargin = 2.4f;

    public void OnDrawGizmosSelected()
    {
        CurvySpline spline = GetComponent<CurvySpline>();
        
        using (StatefulDebugRenderer debugDraw = new StatefulDebugRenderer(true))
        {
            Vector3 offset = new Vector3(0.0f, 0.3f, 0.0f);
            float dt = 1.0f;

            float from = 0.0f;
            float previousFrom = 0.0f;
            int forwards = 1;
            
            do
            {
                previousFrom = from;

                RacingSplinePointMetadata.Data controlLeft = spline.InterpolateMetadata<RacingSplinePointMetadata, RacingSplinePointMetadata.Data>(from);
                
                // Stops drawing if a sample has no racing metadata.
                if (controlLeft == null)
                    break;
                
                Vector3 lerpLeft = spline.transform.TransformPoint(spline.InterpolateFast(from));
                Vector3 right = SplineUtils.GetRightWorldSpace(spline, from);
                
                // Advances by one length unit, looping. Passing the end makes TF smaller, so it is
                // forced to 0. The last quad then closes onto the start, and the while condition
                // ends the loop after drawing it.
                spline.MoveByLengthFast(ref from, ref forwards, dt, CurvyClamping.Loop);

                if (from < previousFrom)
                    from = 0.0f;

                RacingSplinePointMetadata.Data controlRight = spline.InterpolateMetadata<RacingSplinePointMetadata, RacingSplinePointMetadata.Data>(from);
                
                if (controlRight == null)
                    break;
                
                Vector3 lerpRight = spline.transform.TransformPoint(spline.InterpolateFast(from));
                Vector3 nextRight = SplineUtils.GetRightWorldSpace(spline, from);

                // Right widths go along the sample's right vector and left widths against it,
                // matching the signed convention TrackController uses.
                Vector3 topLeft = lerpLeft + offset + right * controlLeft._rightWidth;
                Vector3 bottomLeft = lerpLeft + offset - right * controlLeft._leftWidth;
                Vector3 topRight = lerpRight + offset - nextRight * controlRight._leftWidth;
                Vector3 bottomRight = lerpRight + offset + nextRight * controlRight._rightWidth;

                debugDraw.DrawPolygon(topLeft, bottomLeft, topRight, bottomRight, new Color(0,1,0,0.3f), StatefulDebugRenderer.FillMode.FILLED);
                debugDraw.DrawThickLine(new Vector3[] {lerpLeft + offset + right * controlLeft._racingLine, lerpRight + offset + nextRight * controlRight._racingLine}, Vector3.up, TrackMargin, Color.red);
            }
            while (from > previousFrom);
        }
    }
}
