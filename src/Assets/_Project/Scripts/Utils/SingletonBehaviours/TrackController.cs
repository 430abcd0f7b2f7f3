/*
 * Configures a race track scene for a chosen direction and race mode, then answers track-width
 * queries along its Curvy spline. Setup does several things. It switches on either the forward or
 * backward element group. It takes that group's spline, intro camera director and camera offset.
 * It starts a coroutine that waits for the spline to initialise and finds the single start-line
 * segment. It also caches per-control-point widths. GetWidthsAt and GetWidthsBetween read those
 * cached lists, so Setup must run before either is called. PlayIntroCameras plays the current
 * director and calls back when it nears its end or InterruptIntroCamera stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

class TrackController : SingletonBehaviour<TrackController>
{
    [SerializeField]
    private GameObject _forwardElements = null;

    [SerializeField]
    private GameObject _backwardsElements = null;
    
    [SerializeField]
    private GameObject _nonArElements = null;
    
    [SerializeField]
    private GameObject _arOnlyElements = null;

    [SerializeField]
    private float _trackWidth;

    [SerializeField]
    private float _trackHeight;

    [SerializeField]
    private Vector3 _vehicleCameraOffsetForwards;
    
    [SerializeField]
    private Vector3 _vehicleCameraOffsetBackwards;

    [SerializeField]
    private PlayableDirector _introCameraDirectorForward = null;

    [SerializeField]
    private PlayableDirector _introCameraDirectorBackward = null;

    private PlayableDirector _currentIntroCameraDirector = null;
    
    private GameObject _currentDirectionBasedElements = null;
    
    public CurvySpline Spline { get; private set; }

    public bool IsSplineLoaded { get; set; }

    public float StartLineTf { get; set; }

    private List<float> _tfLeftWidth;
    private List<float> _tfRightWidth;
    private List<float> _tfRacingLine;

    private bool _isIntroStopped;

    public Bounds TrackBounds { get; private set; }



    public Vector3 VehicleCameraOffset { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        if (_introCameraDirectorForward != null)
        {
            _introCameraDirectorForward.gameObject.SetActive(false);
        }
        
        if (_introCameraDirectorBackward != null)
        {
            _introCameraDirectorBackward.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// If an AIOptimiser instance exists, nothing is loaded. Otherwise the "Main" scene is loaded
    /// additively, but only when no RaceController exists yet.
    /// </summary>
    void Start()
    {
        if (SingletonBehaviour<AIOptimiser>.Instance != null)
            return;

        if (SingletonBehaviour<RaceController>.Instance == null)
            SceneManager.LoadScene("Main", LoadSceneMode.Additive);
    }

    /// <summary>
    /// Polls once per frame until the spline reports it is initialised. Only then is the start line
    /// searched and IsSplineLoaded set, so that flag tells callers StartLineTf is valid.
    /// </summary>
    IEnumerator WaitForSplineToLoad()
    {
        while (!Spline.IsInitialized)
            yield return null;

        FindStartLine();
        IsSplineLoaded = true;
    }

    void FindStartLine()
    {
        // -1 means "not found yet". The first marked segment replaces it with its TF, so a second
        // marked segment shows up as StartLineTf already being non-negative.
        StartLineTf = -1.0f;

        foreach (CurvySplineSegment p in Spline.Segments)
        {
            var metadata = p.GetMetadata<RacingSplinePointMetadata>();

            if (!metadata.DataValue._isStartLine)
                continue;

            if (StartLineTf < 0.0f)
                StartLineTf = p.TF;
            else
                throw new InvalidOperationException("Multiple points on the spline are marked as the startline");
        }

        // Exactly one segment must be marked. With zero or several marked, an exception ends the
        // coroutine before IsSplineLoaded is set.
        if (StartLineTf < 0.0f)
            throw new InvalidOperationException("No points on the spline are marked as the startline");
        
        Debug.Log("Start line is at " + StartLineTf);
    }

    /// <summary>
    /// Walks every MeshRenderer under this object, inactive ones included, and edits their shared
    /// material assets. Any shader whose name contains "Standard" becomes Legacy Diffuse, and
    /// Legacy Reflective/Diffuse becomes Mobile/Diffuse. The count covers material slots changed.
    /// </summary>
    void SwapOutAllShaders()
    {
        int nSwapped = 0;
        Shader diffuse = Shader.Find("Legacy Shaders/Diffuse");
        Shader mobileDiffuse = Shader.Find("Mobile/Diffuse");

        var rens = GetComponentsInChildren<MeshRenderer>(true);

        foreach (var ren in rens)
        {
            var mats = ren.sharedMaterials;
            foreach (var mat in mats)
            {
                if (mat == null || mat.shader == null)
                    continue;

                if (mat.shader.name.Contains("Standard"))
                {
                    mat.shader = diffuse;
                    ++nSwapped;
                }

                if (mat.shader.name == "Legacy Shaders/Reflective/Diffuse")
                {
                    mat.shader = mobileDiffuse;
                    ++nSwapped;
                }
            }
        }

        Debug.Log("Changed materials on " + nSwapped + " materials");
    }

    /// <summary>
    /// Any RaceDirection other than Forwards or Backwards throws. Both direction groups and both
    /// AR-related objects must be assigned, or the SetActive calls fail.
    /// </summary>
    public void Setup(RaceEventConfig raceEventConfig, GameController.RaceMode raceMode)
    {
        Light light;
        switch (raceEventConfig.RaceDirection)
        {
            case RaceDirection.Forwards:
            {
                _forwardElements.gameObject.SetActive(true);
                _backwardsElements.gameObject.SetActive(false);
                _currentIntroCameraDirector = _introCameraDirectorForward;
                _currentDirectionBasedElements = _forwardElements;
                VehicleCameraOffset = _vehicleCameraOffsetForwards;
                
                light = _forwardElements.GetComponentInChildren<Light>();
                break;
            }
            case RaceDirection.Backwards:
            {
                _forwardElements.gameObject.SetActive(false);
                _backwardsElements.gameObject.SetActive(true);
                _currentIntroCameraDirector = _introCameraDirectorBackward;
                _currentDirectionBasedElements = _backwardsElements;
                VehicleCameraOffset = _vehicleCameraOffsetBackwards;
                
                light = _backwardsElements.GetComponentInChildren<Light>();
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
        _nonArElements.SetActive(raceMode == GameController.RaceMode.Normal);
        _arOnlyElements.SetActive(raceMode == GameController.RaceMode.AR);
        
        
        // The spline comes from the active direction group, so every TF and width below refers to
        // that direction's spline.
        Spline = _currentDirectionBasedElements.GetComponentInChildren<CurvySpline>();
        StartCoroutine(WaitForSplineToLoad());

        // This runs straight away rather than after the spline initialises, because it reads only
        // control-point metadata.
        LoadTrackWidths();

        // The low-end fallback applies only when a benchmark has run and scored under 30. It turns
        // off the direction light's shadows and, outside the editor, swaps shaders.
        if (SingletonBehaviour<QualityManager>.Instance.HasRunBenchmark)
        {
            if (SingletonBehaviour<QualityManager>.Instance.BenchmarkScore < 30)
            {
                if (light != null)
                {
                    light.shadows = LightShadows.None;
                }

                if (!Application.isEditor)
                {
                    SwapOutAllShaders();   
                }
            }
        }
        
        // The bounds are centred on this transform with zero vertical size. For example, a width
        // of 100 and a height of 60 give extents of 50 and 30.
        TrackBounds = new Bounds(transform.position, new Vector3(_trackWidth, 0, _trackHeight));
    }

    private void OnEnable()
    {
        // HACK: Not sure why we get to this state for a single frame on APK builds, but wait for spline AGAIN if we have been disabled
        if (!IsSplineLoaded && Spline != null)
        {
            // Deactivating a GameObject stops its coroutines, so a wait cut short that way is
            // started again here. Spline is null before Setup, which stops this from running on
            // the first enable.
            StartCoroutine(WaitForSplineToLoad());
        }
    }

    /// <summary>
    /// Fills three lists indexed in control-point order, which GetWidthsAt indexes by segment. Left
    /// widths are stored negated, so both sides become signed offsets from the centre line: left is
    /// negative and right is positive.
    /// </summary>
    private void LoadTrackWidths()
    {
        _tfLeftWidth = new List<float>();
        _tfRightWidth = new List<float>();
        _tfRacingLine = new List<float>();

        foreach (CurvySplineSegment p in Spline.ControlPoints)
        {
            var config = p.GetMetadata<RacingSplinePointMetadata>();
            
            _tfLeftWidth.Add(-config.DataValue._leftWidth);
            _tfRightWidth.Add(config.DataValue._rightWidth);
            _tfRacingLine.Add(config.DataValue._racingLine);
        }
    }

    /// <summary>
    /// Converts tf to a segment and a local t, looping past the end, then lerps from that segment's
    /// control point to the next, with Mod wrapping the last back to 0. The margin pulls both edges
    /// inward. Example: stored lefts -6 and -2 at t 0.25 give -5, and a margin of 2.4 makes it
    /// -2.6.
    /// </summary>
    public void GetWidthsAt(float tf, out float left, out float right, out float racingLine, float margin)
    {
        float controlPointT;
        CurvySplineSegment control = Spline.TFToSegment(tf, out controlPointT, CurvyClamping.Loop);
        int from = control.SegmentIndex;
        int to = MathUtils.Mod(from + 1, Spline.Count);

        left = Mathf.Lerp(_tfLeftWidth[from], _tfLeftWidth[to], controlPointT) + margin;
        right = Mathf.Lerp(_tfRightWidth[from], _tfRightWidth[to], controlPointT) - margin;
        racingLine = Mathf.Lerp(_tfRacingLine[from], _tfRacingLine[to], controlPointT);
    }

    /// <summary>
    /// Appends to the caller's lists without clearing them. The order is: the interpolated values
    /// at minTf, then at maxTf, then the raw control-point values for each segment strictly
    /// between, so the results are not in TF order. A maxTf in an earlier segment counts as
    /// wrapping past the end. Example: with Count 10, min in segment 8 and max in segment 1,
    /// maxFrom becomes 11 and indices 9 and 0 are added.
    /// </summary>
    public void GetWidthsBetween(
        float minTf,
        float maxTf,
        List<float> leftWidths,
        List<float> rightWidths,
        List<float> racingLineWidths,
        float margin)
    {
        float controlPointT;
        CurvySplineSegment minControl = Spline.TFToSegment(minTf, out controlPointT, CurvyClamping.Loop);
        int minFrom = minControl.SegmentIndex;

        CurvySplineSegment maxControl = Spline.TFToSegment(maxTf, out controlPointT, CurvyClamping.Loop);
        int maxFrom = maxControl.SegmentIndex < minFrom ? maxControl.SegmentIndex + Spline.Count : maxControl.SegmentIndex;

        GetWidthsAt(minTf, out float left, out float right, out float racingLine, margin);
        leftWidths.Add(left);
        rightWidths.Add(right);
        racingLineWidths.Add(racingLine);

        GetWidthsAt(maxTf, out left, out right, out racingLine, margin);
        leftWidths.Add(left);
        rightWidths.Add(right);
        racingLineWidths.Add(racingLine);

        for (int m = minFrom + 1; m < maxFrom; ++m)
        {
            int index = MathUtils.Mod(m, Spline.Count);
            leftWidths.Add(_tfLeftWidth[index] + margin);
            rightWidths.Add(_tfRightWidth[index] - margin);
            racingLineWidths.Add(_tfRacingLine[index]);
        }
    }
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position, transform.TransformDirection(new Vector3(_trackWidth, 0, _trackHeight)));
    }

    /// <summary>
    /// With no director for the current direction, the callback runs at once and the vignette is
    /// left untouched.
    /// </summary>
    public void PlayIntroCameras(Action onComplete)
    {
        if (_currentIntroCameraDirector == null)
        {
            onComplete.Invoke();
            return;
        }

        SingletonBehaviour<Vignette>.Instance.FadeIn(0.0f);
        
        _currentIntroCameraDirector.gameObject.SetActive(true);
        _currentIntroCameraDirector.Play();
        StartCoroutine(WaitForIntroCamerasToComplete(onComplete));
    }

    public void InterruptIntroCamera()
    {
        _currentIntroCameraDirector.Stop();
        _isIntroStopped = true;
    }

    private IEnumerator WaitForIntroCamerasToComplete(Action onComplete)
    {
        // Exits 0.1 s before the director's duration ends (for example at 7.9 of 8), or as soon as
        // InterruptIntroCamera sets the flag. The director is then hidden and the vignette faded
        // out before the callback runs.
        while (_currentIntroCameraDirector.time < _currentIntroCameraDirector.duration - 0.1f && !_isIntroStopped)
        {
            yield return null;
        }
        
        _currentIntroCameraDirector.gameObject.SetActive(false);
        SingletonBehaviour<Vignette>.Instance.FadeOut();

        onComplete.Invoke();
    }
}
