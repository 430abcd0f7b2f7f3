// Stand-in for FluffyUnderware.Curvy's CurvyUISpline: a CurvySpline on its own new GameObject, for UI paths.
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvyUISpline : CurvySpline
    {
        public bool UsePooling = true;

        public static CurvyUISpline CreateUISpline() => new GameObject("Curvy UI Spline").AddComponent<CurvyUISpline>();
    }
}
