/*
 * Follows every tracking-enabled CameraTarget in FixedUpdate. It boxes their tracking positions,
 * centers the camera on the box in x and y, derives z from the box size, and smooths the move with
 * a SmoothDamp time taken from a curve of the fastest target speed. It eases the FOV of all child
 * cameras toward FOV_Death when no player is alive. The static ScheduleCenterOnTargets sets a flag
 * that the next FixedUpdate consumes to snap over the targets at DefaultStartingDistance. Only the
 * first instance to wake is kept.
 */
using Torviza.Settings;
using Torviza.Utilities;
using SBM.Shared.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace SBM.Shared.Cameras
{
  public class TrackingCamera : MonoBehaviour, IWorldResettable
  {
    [Header("Zoom Properties")]
    [SerializeField] private float ZoomMultiplier = 2.5f;
    /// <summary>
    /// The camera sits on negative z, so MinDistance (-2.5) is the closest position and MaxDistance
    /// (-16) the farthest.
    /// </summary>
    [SerializeField] private float MinDistance = -2.5f;
    [SerializeField] private float MaxDistance = -16f;
    [SerializeField] private float DefaultStartingDistance = -5f;
    [SerializeField] private AnimationCurve FastestTargetSpeedVsSmoothDampTime;

    [Header("FOV change on player death")]
    [SerializeField] private float FOV_Normal = 60;
    [SerializeField] private float FOV_Death = 50;
    [SerializeField] private float FOV_LerpSpeed = 1;

    [Header("Debug")]
    [SerializeField] private bool DebugDrawCamTargets;

    private Camera cam;
    private Camera[] allCameras;
    private Bounds trackingBounds;
    private Vector3 velocity;

    private float distance;
    private float fovCurrentTarget;
    /// <summary>
    /// Static so that ScheduleCenterOnTargets can set it without an instance reference.
    /// </summary>
    private static bool centerOnTargetsPending;

    /// <summary>
    /// Cleared and refilled each time centering runs.
    /// </summary>
    private List<CameraTarget> trackables;

    private static TrackingCamera instance;

    private const float MaxCameraRange = 1000;

    void OnDrawGizmosSelected()
    {
      if (DebugDrawCamTargets == false)
        return;

      Gizmos.color = Color.blue;
      Gizmos.DrawWireCube(trackingBounds.center, new Vector3(trackingBounds.size.x, trackingBounds.size.y, 0.1f));

      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere(trackingBounds.center, 0.2f);
    }

    private void Awake()
    {
      if (instance != null)
      {
        // A later instance removes only this component, not its GameObject.
        DestroyImmediate(this);
        return;
      }
      
      instance = this;
      trackables = new List<CameraTarget>();
      allCameras = GetComponentsInChildren<Camera>();
    }

    private void Start()
    {
      cam = GetComponent<Camera>();
      fovCurrentTarget = FOV_Normal;

      var allAos = GetComponentsInChildren<AmplifyOcclusionEffect>();
      foreach (var ao in allAos)
        ao.enabled = Torviza.Settings.Settings.Graphics.AmbientOcclusion.GetValue();
    }

    private void FixedUpdate()
    {
      if (CameraTarget.All.Count > 0)
      {
        // Starts as a zero-size box at the camera. If no target is tracking-enabled, the camera
        // stays aimed at its own x and y.
        trackingBounds = new Bounds(transform.position, Vector3.zero);
        var boundsInitialized = false;
        foreach (var trackable in CameraTarget.All)
        {
          if (trackable.TrackingEnabled == false)
            continue;

          var trackingPoint = trackable.GetTrackingPosition();
          if (boundsInitialized)
            trackingBounds.Encapsulate(trackingPoint);
          else
          {
            trackingBounds = new Bounds(trackingPoint, Vector3.zero);
            boundsInitialized = true;
          }
        }

        //All players are positioned inside a box with X and Y dimensions. The camera only moves along
        //the Z-axis and to get it to where it needs to be, we need to get the distance it needs to
        //track to get both X and Y at the lowest.

        // Screenpoint of extents, using X = 0 and Y = 0, gives is a clear view of how needed width/height uses up the screen.
        var topLeft = cam.WorldToViewportPoint(trackingBounds.max);
        // Uses whichever axis of the box's max corner sits farther out in the viewport. For
        // example, a width of 8 at aspect 16/9 gives -2.5 × (8 / 1.78 / 2) ≈ -5.6, and a height of
        // 4 gives -2.5 × 2 = -5.
        if (topLeft.x >= topLeft.y)
          distance = -ZoomMultiplier * (Mathf.Abs(trackingBounds.size.x) / cam.aspect / 2);
        else
          distance = -ZoomMultiplier * (Mathf.Abs(trackingBounds.size.y) / 2);

        // Keeps the distance between -16 and -2.5, so -20 becomes -16 and -1 becomes -2.5.
        distance = Mathf.Clamp(distance, MaxDistance, MinDistance);
        var trackingPos = new Vector3(trackingBounds.center.x, trackingBounds.center.y, distance);

        var fastestTargetSpeed = 0f;
        foreach (var t in CameraTarget.All)
        {
          if (t.TrackingEnabled == false)
            continue;
          if (t.Velocity.magnitude > fastestTargetSpeed)
            fastestTargetSpeed = t.Velocity.magnitude;
        }
        // Inside FixedUpdate, SmoothDamp's default delta is the fixed time step.
        transform.position = Vector3.SmoothDamp(transform.position, trackingPos, ref velocity, FastestTargetSpeedVsSmoothDampTime.Evaluate(fastestTargetSpeed));

        //Safety to avoid excessive camera range towards infinity.
        if (transform.position.magnitude >= MaxCameraRange)
          transform.position = trackingPos;
      }

      // This target is recomputed every step from the living player count.
      if (Player.LivingPlayerCount == 0)
        fovCurrentTarget = FOV_Death;
      else
        fovCurrentTarget = FOV_Normal;

      for (var i = 0; i < allCameras.Length; i++)
      {
        var camera = allCameras[i];
        camera.fieldOfView = Mathfx.Hermite(camera.fieldOfView, fovCurrentTarget, FOV_LerpSpeed * Time.deltaTime);
      }

      // Snaps to the targets' transform positions, not their tracking positions, at a fixed z. It
      // overrides the smoothed move this step but keeps the SmoothDamp velocity.
      if (centerOnTargetsPending)
      {
        centerOnTargetsPending = false;

        if (CameraTarget.All.Count > 0)
        {
          trackables.Clear();
          foreach (var target in CameraTarget.All)
            if (target.TrackingEnabled)
              trackables.Add(target);

          if (trackables.Count > 0)
          {
            for (var i = 0; i < trackables.Count; i++)
            {
              var trackable = trackables[i];
              if (i == 0)
              {
                var pos = trackable.transform.position;
                // Setting min and max to the same point collapses the box onto the first target.
                trackingBounds.min = pos;
                trackingBounds.max = pos;
              }
              else
                trackingBounds.Encapsulate(trackable.transform.position);
            }

            transform.position = new Vector3(trackingBounds.center.x, trackingBounds.center.y, DefaultStartingDistance);
          }
        }
      }

      var pos2 = transform.position;
      // Bounds each axis to ±1000, whatever branch ran above.
      pos2 = new Vector3(Mathf.Clamp(pos2.x, -MaxCameraRange, MaxCameraRange), Mathf.Clamp(pos2.y, -MaxCameraRange, MaxCameraRange), Mathf.Clamp(pos2.z, -MaxCameraRange, MaxCameraRange));
      transform.position = pos2;
    }

    #region IResettable
    void IWorldResettable.OnWorldReset()
    {
      // Resets only the FOV target, and FixedUpdate reassigns it from the living player count.
      fovCurrentTarget = FOV_Normal;
    }
    #endregion

    public static void ScheduleCenterOnTargets()
    {
      centerOnTargetsPending = true;
    }
  }
}
