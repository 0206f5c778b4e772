/*
 * Launches whatever lands on the trap platform. The first collision while idle applies an impulse
 * along the trap's forward axis and starts a release. For ReleaseDuration, the platform is offset
 * on local Y by a curve and the spring's local Z scale follows that curve; then the trap returns
 * to idle and can fire again. Collisions during a release are ignored.
 */
using UnityEngine;
using SBM.Shared;

namespace SBM.Objects.Common.SpringTrap
{
    public class SpringTrap : MonoBehaviour
    {
        [SerializeField] private float ReleaseDuration = 2;
        [SerializeField] private float SpringReleaseForce = 100;
        [SerializeField] private float SpringScaleFactor = 1f;
        [SerializeField] private float SpringIdleScale = 0.1f;
        [SerializeField] private float Volume = 0.8f;
        [SerializeField] private AnimationCurve PlatformHeightVsTime;
        [SerializeField] private GameObject Spring;

        [Header("Player Collision")]
        [SerializeField] private float NeckBreakInvincibilityTime = 0.5f;

        [Header("Audio")]
        [SerializeField] private AudioClip SE_Spring;
        private bool springReleased;
        private float releaseElapsed;
        private AudioSource audioSource;
        /// <summary>
        /// Local position captured in Awake; every release offset is added to it.
        /// </summary>
        private Vector3 platformRestPos;

        private void Awake()
        {
            audioSource = GetComponent<AudioSource>();
            platformRestPos = transform.localPosition;
        }

        private void Update()
        {
            Vector3 springScale = Spring.transform.localScale;

            if (springReleased)
            {
                // Elapsed time is advanced after the curve is evaluated, so the first released
                // frame uses the curve's value at 0.
                transform.localPosition = platformRestPos + new Vector3(0, PlatformHeightVsTime.Evaluate(releaseElapsed), 0);

                // The Z scale is the curve value times SpringScaleFactor, never below the idle
                // scale. A curve value of 0.05 with factor 1 and idle 0.1 gives 0.1.
                springScale = new(springScale.x, springScale.y, Mathf.Clamp(PlatformHeightVsTime.Evaluate(releaseElapsed) * SpringScaleFactor, SpringIdleScale, float.MaxValue));
                Spring.transform.localScale = springScale;

                releaseElapsed += Time.deltaTime;
                if (releaseElapsed >= ReleaseDuration)
                {
                    // The platform keeps its last evaluated offset, so it is back at rest only if
                    // the curve reaches zero near its end.
                    releaseElapsed = 0;
                    springReleased = false;
                }
            }
            else
            {
                springScale = new(springScale.x, springScale.y, SpringIdleScale);
                Spring.transform.localScale = springScale;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!springReleased)
            {
                if (collision.collider.GetComponent<IgnoreSpringTrap>() != null)
                    return;

                Vector3 forceVector = transform.forward * SpringReleaseForce;
                if(collision.collider.TryGetComponent<SpringTrapForceModifier>(out var fM) )
                {
                    // The modifier on the colliding collider multiplies the impulse.
                    forceVector *= fM.Modifier;
                }

                springReleased = true;

                Rigidbody targetRB = collision.rigidbody;
                // Any object whose hierarchy root has a Player counts. The impulse then goes to
                // the chest rigidbody instead of the part that hit.
                Player player = collision.transform.root.GetComponent<Player>();
                if (player != null)
                {
                    targetRB = player.Chest.Rigidbody;
                    player.PlayerHead.SetNeckInvincibleForTime(NeckBreakInvincibilityTime);
                    player.VibrateController(0.1f, 0.2f);
                }
                // The impulse is applied at the first contact point, so an off-centre hit also
                // adds spin.
                targetRB.AddForceAtPosition(forceVector, collision.contacts[0].point, ForceMode.Impulse);
                audioSource.PlayOneShot(SE_Spring, Volume);
            }
        }
    }
}
