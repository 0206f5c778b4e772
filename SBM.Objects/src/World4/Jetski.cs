/*
 * Drives a jetski rigid body from the players who grab it. Each fixed step rebuilds the driver
 * list from every player whose arms grab the body, switches the engine and camera tracking, and
 * picks the normal or co-op push, which is applied only while the WaterSubmersionChecker reports
 * the hull submersed. Update reads the engine state and driver list that FixedUpdate left behind
 * to set the mixer group, pitch, spray and controller rumble. World reset and going out of bounds
 * both stop camera tracking.
 */
using Torviza.Utilities;
using SBM.Shared;
using SBM.Shared.Cameras;
using SBM.Shared.Interfaces;
using SBM.Shared.Utilities.Water;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace SBM.Objects.World4
{

    /// <summary>
    /// Controls the jetski's physics and particle system.
    /// </summary>
    public class Jetski : MonoBehaviour, IWorldResettable, IOutOfBoundsResponse
    {

        [SerializeField] Transform JetForceTransform;
        [SerializeField] Transform COM;

        [Header("Jetski Movement")]
        [SerializeField] float JetForce = 36f;
        [SerializeField] float JetForceCoop = 54f;

        [Header("Vehicular Manslaughter")]
        [SerializeField] float KillSpeed = 7;

        [SerializeField] CameraTarget CamTarget;

        WaterSubmersionChecker submersionChecker;

        //cached component
        Rigidbody rb;

        int driverCountPrev;

        [Header("Sound")]
        [SerializeField] AudioClip SE_Jetski_On;
        [SerializeField] AudioMixerGroup AMG_On_Air;
        [SerializeField] AudioMixerGroup AMG_On_Underwater;
        [SerializeField] AnimationCurve Speed_Vs_Pitch_On;
        AudioSource audioSource;

        [Header("Particles")]
        [SerializeField] ParticleSystem PS_JetSpray;
        [SerializeField] AnimationCurve Speed_Vs_JetSpray_StartSpeed;

        [Header("Runtime")]
        [SerializeField] bool engineOn;
        [SerializeField] bool coopRiders;
        [SerializeField] List<Player> drivers;
        [SerializeField] List<Player> riders;

        [Header("Debug")]
        [SerializeField] bool debugForceEngineOn;


        private void Awake()
        {
            submersionChecker = GetComponent<WaterSubmersionChecker>();
            audioSource = GetComponent<AudioSource>();

            audioSource.clip = SE_Jetski_On;

            drivers = new List<Player>();
            riders = new List<Player>();
            rb = GetComponent<Rigidbody>();
            // The offset is read in COM's parent space and used as the body's local centre of
            // mass, so it matches only when COM is a direct child of the jetski.
            rb.centerOfMass = COM.transform.localPosition;
        }

        private void FixedUpdate()
        {
            //Assemble player lists
            drivers.Clear();
            for (int i = 0; i < Player.Count; i++)
            {
                Player player = Player.GetByIndex(i);

                if (player.Arms.IsGrabbing(rb))
                {
                    drivers.Add(player);
                }
            }

            //Turn the engine on if the jetski is grabbed
            if (drivers.Count > 0)
            {
                engineOn = true;
                CamTarget.TrackingEnabled = true;
            }
            else
            {
                engineOn = false;
                if (driverCountPrev != 0)//Ignore the basic stop case
                {
                    // Tracking stops 1.5 seconds after the last driver lets go; when nobody was
                    // driving on the previous step either, nothing is called, so this runs once
                    // per release.
                    CamTarget.SetTrackingEnabledAfterTime(false, 1.5f);
                }
            }

            if (debugForceEngineOn) engineOn = true;

            //Determine coop status
            coopRiders = false;
            // Co-op push is chosen for two or more grabbing drivers, or for a single driver whose
            // hand at least one other player is holding.
            if (drivers.Count >= 2)
            {
                coopRiders = true;
            }
            else if (drivers.Count == 1)
            {
                Player driver = drivers[0];

                //Count the players holding the driver's hand
                int playersHoldingHand = 0;
                for (int i = 0; i < Player.Count; i++)
                {
                    Player player = Player.GetByIndex(i);
                    Player grabbedPlayer = player.Arms.GetGrabbedPlayer();
                    // Only players grabbing this lone driver count; a player holding any other
                    // player is ignored.
                    if (grabbedPlayer != null && grabbedPlayer == driver)
                    {
                        playersHoldingHand++;
                    }
                }
                coopRiders = playersHoldingHand > 0;
            }

            if (engineOn)
            {
                if (submersionChecker.IsSubmersed)
                {
                    // VelocityChange ignores mass, and scaling by fixedDeltaTime makes JetForce an
                    // acceleration: with a 0.02 s step, 36 adds 0.72 units/s per step along
                    // JetForceTransform.forward, applied at that point so an off-centre point also
                    // adds torque.
                    rb.AddForceAtPosition(JetForceTransform.forward * ((coopRiders ? JetForceCoop : JetForce) * Time.fixedDeltaTime), JetForceTransform.position, ForceMode.VelocityChange);
                }
            }

            // Stored after the checks so the next step can tell a release (previous count nonzero,
            // now zero) from a jetski that was already idle.
            driverCountPrev = drivers.Count;
        }

        private void Update()
        {
            // Speed drives both the engine pitch and the spray speed through their curves.
            float speed = rb.velocity.magnitude;

            if (engineOn)
            {
                if (submersionChecker.IsSubmersed)
                {
                    // The engine is routed to the underwater mixer group while the hull is
                    // submersed, and the spray runs only then.
                    audioSource.outputAudioMixerGroup = AMG_On_Underwater;
                    var main = PS_JetSpray.main;
                    main.startSpeed = Speed_Vs_JetSpray_StartSpeed.Evaluate(speed);

                    PS_JetSpray.Play();
                }
                else
                {
                    audioSource.outputAudioMixerGroup = AMG_On_Air;
                    PS_JetSpray.Stop();
                }

                audioSource.pitch = Speed_Vs_Pitch_On.Evaluate(speed);

                // Play is called only when stopped, so the clip is not restarted every frame while
                // the engine runs.
                if (!audioSource.isPlaying)
                {
                    audioSource.Play();
                }

                foreach (Player driver in drivers)
                {
                    // Every current driver gets a light rumble each frame the engine is on.
                    driver.VibrateController(0.025f, 0.1f);
                }
            }
            else
            {
                // With the engine off, both the sound and the spray stop at once.
                audioSource.Stop();
                PS_JetSpray.Stop();
            }
        }

        void IWorldResettable.OnWorldReset()
        {
            engineOn = false;
            CamTarget.TrackingEnabled = false;
            // Lists are cleared so Update sees no drivers until the next fixed step rebuilds them.
            riders.Clear();
            drivers.Clear();
        }

        public void OutOfBoundsResponse()
        {
            CamTarget.TrackingEnabled = false;
        }
    }
}
