/*
 * A menu camera that eases its position toward targetPos and slerps its rotation toward
 * targetLookAt, adding a sideways x sway timed by AudioSystem.Music. It also eases FOV and roll
 * toward their targets. On beat 1 it can pick new random FOV and roll targets. The music beat
 * handler is subscribed in Awake and the ambient-occlusion setting handler in Start; OnDestroy
 * removes both and clears Instance. SetTarget changes only the goals, while SetTargetImmediately
 * also snaps position and rotation.
 */
using Torviza.Settings;
using SBM.Shared.Audio;
using System;
using UnityEngine;

namespace SBM.Shared.Cameras
{
  public class MenuCamera : MonoBehaviour
  {
    [Header("Position")]
    [SerializeField] private Vector3 targetPos;
    [SerializeField] private bool posLerpEnabled;
    [SerializeField] private float posLerpRate;
    [SerializeField] private float posSwayAmplitude;
    /// <summary>
    /// Passed to AudioSystem.Music.GetAnim_T together with 0.25f and true to get the sway phase.
    /// </summary>
    [SerializeField] private float posSwayMusicBars;
    private Vector3 velocity;
    /// <summary>
    /// Rebuilt every frame as targetPos plus the current x sway offset.
    /// </summary>
    private Vector3 targetPosFinal;

    public float PosSwayAmplitude
    {
      get { return posSwayAmplitude; }
      set { posSwayAmplitude = value; }
    }

    [Header("Look-at")]
    [SerializeField] private Vector3 targetLookAt;
    [SerializeField] private bool lookAtEnabled;
    [SerializeField] private float lookAtRate;
    [SerializeField] private float lookAtSwayAmplitude;
    [SerializeField] private float lookAtSwayMusicBars;
    private Vector3 targetLookAtFinal;

    public bool LookAtEnabled
    {
      get { return lookAtEnabled; }
      set { lookAtEnabled = value; }
    }

    public float LookAtSwayAmplitude
    {
      get { return lookAtSwayAmplitude; }
      set { lookAtSwayAmplitude = value; }
    }

    [Header("FOV")]
    [SerializeField] private float targetFov;
    [SerializeField] private float fovRate;
    [SerializeField] private float minFov;
    [SerializeField] private float maxFov;
    [SerializeField] private bool randomFov;
    [SerializeField] private float minRandomFovChange;

    public float TargetFov
    {
      get { return targetFov; }
      set { targetFov = value; }
    }

    public bool RandomFov
    {
      get { return randomFov; }
      set { randomFov = value; }
    }

    [Header("Roll angle")]
    [SerializeField] private float targetRollAngle;
    [SerializeField] private float rollRate;
    [SerializeField] private float minRollAngle;
    [SerializeField] private float maxRollAngle;
    [SerializeField] private bool randomRoll;
    [SerializeField] private float minRandomRollChange;

    public float TargetRollAngle
    {
      get { return targetRollAngle; }
      set { targetRollAngle = value; }
    }

    public bool RandomRoll
    {
      get { return randomRoll; }
      set { randomRoll = value; }
    }

    private Camera cam;
    private AmplifyOcclusionEffect ao;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so the last camera to wake is the one exposed.
    /// </summary>
    public static MenuCamera Instance { get; private set; }

    void OnDrawGizmos()
    {
    }

    void Awake()
    {
      Instance = this;

      cam = GetComponent<Camera>();
      ao = GetComponent<AmplifyOcclusionEffect>();

      AudioSystem.Music.OnBeat += OnMusicBeat;
    }

    void OnDestroy()
    {
      Settings.Graphics.AmbientOcclusion.OnChanged -= OnAOSettingsChanged;
      AudioSystem.Music.OnBeat -= OnMusicBeat;
      Instance = null;
    }

    void Start()
    {
      // The AO subscription happens here, not in Awake. Unsubscribing in OnDestroy is harmless if
      // Start never ran, because removing an absent handler from a C# event does nothing.
      Settings.Graphics.AmbientOcclusion.OnChanged += OnAOSettingsChanged;
      var ao_enabled = Settings.Graphics.AmbientOcclusion.GetValue();
      // Applies the current setting once so that the AO component matches it from the first frame.
      OnAOSettingsChanged(ao_enabled);
    }

    void Update()
    {
      Vector3 euler;
      float roll;

      if (posLerpEnabled)
      {
        targetPosFinal = targetPos;
        // If GetAnim_T returns t in 0..1, sinParam spans -1..1 and the offset spans ±amplitude/2.
        // For example, t = 0.75 gives sinParam 0.5, sin(π/4) ≈ 0.707, and an offset of about 0.354
        // × amplitude.
        var sinParam = 2*AudioSystem.Music.GetAnim_T(posSwayMusicBars, 0.25f, true)-1;
        var swayOffset = posSwayAmplitude * 0.5f * Mathf.Sin(Mathf.PI * (sinParam / 2));
        targetPosFinal += new Vector3(swayOffset, 0, 0);
        // The smooth time is 1/posLerpRate, so a rate of 2 reaches the target in about 0.5 s.
        // SmoothDamp's default delta is the scaled Time.deltaTime, unlike the unscaled time used
        // below.
        transform.position = Vector3.SmoothDamp(transform.position, targetPosFinal, ref velocity, 1/posLerpRate);
      }
      if (lookAtEnabled)
      {
        targetLookAtFinal = targetLookAt;
        var sinParam = 2 * AudioSystem.Music.GetAnim_T(lookAtSwayMusicBars, 0.25f, true) - 1;
        var swayOffset = lookAtSwayAmplitude * 0.5f * Mathf.Sin(Mathf.PI * (sinParam / 2));
        targetLookAtFinal += new Vector3(swayOffset, 0, 0);
        var lookRot = GetLookRot(targetLookAtFinal);
        // Slerp with a factor of rate × dt moves a fixed fraction of the remaining angle each
        // frame. Slerp clamps the factor at 1.
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, lookAtRate*Time.unscaledDeltaTime);
      }

      cam.fieldOfView = Torviza.Utilities.Mathfx.Hermite(cam.fieldOfView, targetFov, fovRate * Time.unscaledDeltaTime);

      euler = transform.localEulerAngles;
      // LerpAngle takes the short way round, so easing from 350 toward 10 passes through 0 rather
      // than back through 180.
      roll = Mathf.LerpAngle(euler.z, targetRollAngle, rollRate * Time.unscaledDeltaTime);
      transform.localEulerAngles = new Vector3(euler.x, euler.y, roll);
    }

    private Quaternion GetLookRot(Vector3 lookAt)
    {
      var t = transform;
      // Passing the current up vector keeps the look rotation near the existing roll, which the
      // roll step in Update then eases separately.
      return Quaternion.LookRotation((lookAt - t.position).normalized, t.up);
    }

    private void OnAOSettingsChanged(bool ao_enabled, string context = null)
    {
      ao.enabled = ao_enabled;
    }

    private void OnMusicBeat(int beatNumber)
    {
      if (randomFov && beatNumber == 1)
      {
        var currFov = cam.fieldOfView;
        // The new target lands on the far side of the midpoint, at least minRandomFovChange away.
        // With range 40..80 (midpoint 60), a current value of 50 and a change of 5, the pick comes
        // from 55..80. A value exactly at the midpoint uses the full range, and the clamp keeps
        // the result inside minFov..maxFov.
        var fovRange = maxFov - minFov;
        var midFov = minFov + fovRange/2f;
        var min = minFov;
        var max = maxFov;
        if (currFov < midFov)
        {
          min = currFov + minRandomFovChange;
        }
        if (currFov > midFov)
        {
          max = currFov - minRandomFovChange;
        }

        targetFov = UnityEngine.Random.Range(min, max);
        targetFov = Mathf.Clamp(targetFov, minFov, maxFov);
      }

      if (randomRoll && beatNumber == 1)
      {
        // DeltaAngle maps the 0..360 Euler z onto -180..180 so it compares correctly with signed
        // limits, for example 350 becomes -10.
        var currRollAngle = Mathf.DeltaAngle(0f, cam.transform.localEulerAngles.z);
        var angleRange = maxRollAngle - minRollAngle;
        var midAngle = minRollAngle + angleRange/2;
        var min = minRollAngle;
        var max = maxRollAngle;
        if (currRollAngle < midAngle)
        {
          min = currRollAngle + minRandomRollChange;
        }
        if (currRollAngle > midAngle)
        {
          max = currRollAngle - minRandomRollChange;
        }

        targetRollAngle = UnityEngine.Random.Range(min, max);
        targetRollAngle = Mathf.Clamp(targetRollAngle, minRollAngle, maxRollAngle);
      }
    }

    public void SetTarget(MenuCameraTarget target)
    {
      targetPos = target.PosTarget;
      targetLookAt = target.LookAtTarget;
    }

    /// <summary>
    /// Position and rotation snap immediately, but FOV and roll still ease toward their targets in
    /// Update.
    /// </summary>
    public void SetTargetImmediately(MenuCameraTarget target)
    {
      SetTarget(target);
      transform.position = target.PosTarget;
      transform.rotation = GetLookRot(target.LookAtTarget);
    }

    public void MaximizeTargetFov()
    {
      targetFov = maxFov;
    }
  }
}
