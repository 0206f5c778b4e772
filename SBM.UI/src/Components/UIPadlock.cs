/*
 * Animates a UI element tied to a world's badge unlock requirement. Update keeps it swinging
 * around z on a sine wave and moves its drop shadow in step. DoBulgeAnim plays a one-shot scale
 * pulse with an error sound. SetupForWorldIndex writes the requirement into the child Text and
 * decides whether the co-op player icon is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared.Audio;
using SBM.Shared.Save;
using SBM.Shared.Level;
using SBM.Shared.Networking;
using SBM.UI.Scaler;
using Torviza.Utilities;
using SBM.UI.Components.PlayerIcon;

namespace SBM.UI.Components
{
public class UIPadlock : MonoBehaviour
{
    [SerializeField] private float RotationSpeed = 4f;
    [SerializeField] private float RotationMaxAngle = 35f;
    [SerializeField] private float ShadowDistance = 4f;
    /// <summary>
    /// Scale multiplier over time, applied to the starting scale by BulgeAnimRoutine; it starts and
    /// ends at 1, so the element returns to its original size.
    /// </summary>
    [SerializeField]
    private AnimationCurve BulgeAnim = new AnimationCurve(
        new Keyframe(0f, 1f, 0f, 0f, 0.333333343f, 0.333333343f),
        new Keyframe(0.0538958460f, 0.977329969f, -1.49965286f, -1.49965286f, 0.333333343f, 0.333333343f),
        new Keyframe(0.099999994f, 0.899997353f, 0f, 0f, 0.333333343f, 0.333333343f),
        new Keyframe(0.203596041f, 1.07402909f, 4.56285334f, 4.56285334f, 0.333333343f, 0.333333343f),
        new Keyframe(0.29999998f, 1.30000567f, 0.00880693551f, 0.00880693551f, 0.333333343f, 0.333333343f),
        new Keyframe(0.38401324f, 1.08674097f, -2.21133232f, -2.21133232f, 0.333333343f, 0.333333343f),
        new Keyframe(0.5f, 1f, 0f, 0f, 0.333333343f, 0.333333343f));

    private RectTransform rt;
    private Shadow shadow;
    private UIScaleAnim uiScaleAnim;
    private UIPlayerIcon remotePlayerIcon;
    private Coroutine cBulgeAnim;
    private float rotAnimElapsed;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        shadow = GetComponent<Shadow>();
        uiScaleAnim = GetComponent<UIScaleAnim>();
    }

    private void Update()
    {
        // Unscaled time keeps the swing going while Time.timeScale is zero.
        rotAnimElapsed += Time.unscaledDeltaTime;
        // The angle swings between -RotationMaxAngle and +RotationMaxAngle; at the default speed
        // of 4, one full cycle takes 2π/4 ≈ 1.57 seconds.
        rt.localEulerAngles = new Vector3(0f, 0f, RotationMaxAngle * Mathf.Sin(rotAnimElapsed * RotationSpeed));
        // The shadow's x offset follows the same sine so it tracks the tilt, while y stays fixed
        // at -ShadowDistance.
        shadow.effectDistance = new Vector2(ShadowDistance * Mathf.Sin(rotAnimElapsed * RotationSpeed), -ShadowDistance);
    }

    public void DoBulgeAnim()
    {
        // Calls made while a pulse is running are ignored rather than restarting it.
        if (cBulgeAnim != null)
            return;

        cBulgeAnim = StartCoroutine(BulgeAnimRoutine());
    }

    IEnumerator BulgeAnimRoutine()
    {
        Vector3 startScale = rt.localScale;
        // UIScaleAnim is switched off while the curve drives localScale, and switched back on
        // afterwards.
        uiScaleAnim.enabled = false;
        AudioSystem.PlaySoundEffect(SoundEffect.Invalid);

        float elapsed = 0f;
        float duration = BulgeAnim.Duration();
        // The do-while applies at least one sample even if the curve's duration is zero.
        do
        {
            elapsed += Time.unscaledDeltaTime;
            rt.localScale = startScale * BulgeAnim.Evaluate(elapsed);

            yield return new WaitForEndOfFrame();

        } while (elapsed < duration);
        uiScaleAnim.enabled = true;

        cBulgeAnim = null;
    }

    public void SetupForWorldIndex(int index)
    {
        World world = LevelSystem.GetWorld(index);
        var text = GetComponentInChildren<Text>();
        text.text = world.BadgeUnlockRequirement.ToString();
        var uiPlayerIcon = GetComponentInChildren<UIPlayerIcon>(true);

        bool localIsLocked = SaveSystem.Story.Badges.WorldIsLocked(world);
        bool remoteIsLocked = false;
        if (NetworkSystem.IsReadyForCoop)
        {
            var remoteBadges = NetworkSystem.GetUserBadges(NetworkSystem.GetRemoteUserId(0));
            remoteIsLocked = remoteBadges != null && remoteBadges.WorldIsLocked(world);
            uiPlayerIcon.PlayerNumber = NetworkSystem.IsHost ? 2 : 1;
        }

        // The icon shows only when the world is open locally but locked for the remote player;
        // outside co-op, or with no remote badge data, remoteIsLocked stays false and the icon is
        // hidden.
        bool visible = !localIsLocked && remoteIsLocked;
        uiPlayerIcon.gameObject.SetActive(visible);
    }
}
}
