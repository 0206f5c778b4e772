/*
 * A free-fly camera driven by the Rewired system player's axes and buttons. While enabled, it
 * turns off the scripts in overriddenScripts and locks the cursor. OnDisable undoes both and
 * resets the rotation. Each Update adds input times acceleration to the linear, angular and FOV
 * speeds, applies drag toward zero, clamps each speed, and then moves the transform and every
 * child camera's field of view using unscaled time. Start must have filled player and cameras
 * before Update runs, and Unity guarantees this order.
 */
using Rewired;
using UnityEngine;

namespace SBM.Shared.Cameras
{
  public class ManualCameraControl : MonoBehaviour
  {
    [Header("Misc")]
    public bool moveInLocalSpace = true;

    [Header("Movement limits")]
    public float maxMoveSpeed;
    public float maxPitchYawSpeed;
    public float maxRollSpeed;
    public float maxFovSpeed;

    [Header("Accelerations")]
    public float moveAcceleration;
    public float pitchYawAcceleration;
    public float rollAcceleration;
    public float fovAcceleration;

    [Header("Drags")]
    public float movementDrag;
    public float pitchYawDrag;
    public float rollDrag;
    public float fovDrag;

    /// <summary>
    /// Each entry is disabled in OnEnable and re-enabled in OnDisable.
    /// </summary>
    [SerializeField] private MonoBehaviour[] overriddenScripts;

    private Rewired.Player player;
    private Camera[] cameras;
    private Vector3 velocity;
    private Vector3 angularVelocity;
    private float fovSpeed;
    /// <summary>
    /// Holds the lock state captured in OnEnable so that OnDisable can restore it.
    /// </summary>
    private CursorLockMode defaultCursorLockMode;

    void OnEnable()
    {
      foreach (MonoBehaviour script in overriddenScripts)
        script.enabled = false;

      defaultCursorLockMode = Cursor.lockState;
      Cursor.lockState = CursorLockMode.Locked;
    }

    void OnDisable()
    {
      foreach (MonoBehaviour script in overriddenScripts)
        script.enabled = true;

      // Sets the world rotation to identity, so any pitch, yaw or roll built up while flying is
      // discarded when control is released.
      transform.rotation = Quaternion.identity;
      Cursor.lockState = defaultCursorLockMode;
    }

    void Start()
    {
      player = Rewired.ReInput.players.SystemPlayer;
      cameras = GetComponentsInChildren<Camera>();
    }

    void Update ()
    {
      var moveX = player.GetAxis("MoveX");
      var moveY = player.GetAxis("MoveY");
      var moveZ = player.GetAxis("MoveZ");
      var yaw = player.GetAxis("RotateYaw");
      var pitch = player.GetAxis("RotatePitch");
      var roll = player.GetAxis("RotateRoll");
      var fov = player.GetAxis("ChangeFOV");
      var resetRollAngle = player.GetButtonDown("Reset");

      // Normalizing gives diagonal input the same push as straight input, for example (1,1,0)
      // becomes (0.707,0.707,0). A half-tilted stick also pushes as hard as a full one. Zero input
      // stays zero.
      velocity += new Vector3(moveX, moveY, moveZ).normalized * moveAcceleration;
      angularVelocity += new Vector3(pitch*pitchYawAcceleration, yaw*pitchYawAcceleration, roll*rollAcceleration);
      fovSpeed += fov*fovAcceleration;

      // Acceleration and drag are amounts per frame and are not multiplied by delta time. For
      // example, a speed of 5 with drag 1 becomes 4.
      velocity = Vector3.MoveTowards(velocity, Vector3.zero, movementDrag);
      angularVelocity = new Vector3(Mathf.MoveTowards(angularVelocity.x, 0, pitchYawDrag), Mathf.MoveTowards(angularVelocity.y, 0, pitchYawDrag), Mathf.MoveTowards(angularVelocity.z, 0, rollDrag));
      fovSpeed = Mathf.MoveTowards(fovSpeed, 0, fovDrag);

      // Clamping is per axis, so combined diagonal speed can exceed maxMoveSpeed by up to a factor
      // of about 1.73.
      velocity = new Vector3(Mathf.Clamp(velocity.x, -maxMoveSpeed, maxMoveSpeed), Mathf.Clamp(velocity.y, -maxMoveSpeed, maxMoveSpeed), Mathf.Clamp(velocity.z, -maxMoveSpeed, maxMoveSpeed));
      angularVelocity = new Vector3(Mathf.Clamp(angularVelocity.x, -maxPitchYawSpeed, maxPitchYawSpeed), Mathf.Clamp(angularVelocity.y, -maxPitchYawSpeed, maxPitchYawSpeed), Mathf.Clamp(angularVelocity.z, -maxRollSpeed, maxRollSpeed));
      fovSpeed = Mathf.Clamp(fovSpeed, -maxFovSpeed, maxFovSpeed);

      var camTransform = transform;
      // Unscaled delta time keeps the camera flying when Time.timeScale is 0.
      camTransform.Translate(velocity * Time.unscaledDeltaTime, moveInLocalSpace ? Space.Self : Space.World);
      // The angular velocity components map x to pitch, y to yaw and z to roll in local Euler
      // angles.
      camTransform.localRotation = Quaternion.Euler(camTransform.localEulerAngles + angularVelocity * Time.unscaledDeltaTime);

      for (var i = 0; i < cameras.Length; i++)
      {
        // No FOV limit is applied here, so holding the input keeps changing the FOV until the
        // clamped speed decays.
        cameras[i].fieldOfView += fovSpeed*Time.unscaledDeltaTime;
      }

      // Reset zeroes only the roll angle and keeps pitch and yaw.
      if (resetRollAngle)
      {
        var localEulerAngles = camTransform.localEulerAngles;
        localEulerAngles = new Vector3(localEulerAngles.x, localEulerAngles.y, 0);
        camTransform.localEulerAngles = localEulerAngles;
      }
    }
  }
}
