/*
 * Parameterless wrappers that each play one fixed shared sound effect, so UnityEvents wired in the
 * inspector can trigger them without arguments.
 */
using UnityEngine;
using SBM.Shared.Audio;

namespace SBM.UI.Components
{
public class UISoundEffects : MonoBehaviour
{
	public void PlaySound_Submit() => AudioSystem.PlaySoundEffect(SoundEffect.Submit);
	public void PlaySound_Cancel() => AudioSystem.PlaySoundEffect(SoundEffect.Cancel);
	public void PlaySound_Invalid() => AudioSystem.PlaySoundEffect(SoundEffect.Invalid);
	public void PlaySound_Move() => AudioSystem.PlaySoundEffect(SoundEffect.Move);
	public void PlaySound_BadgeAward() => AudioSystem.PlaySoundEffect(SoundEffect.BadgeAward);
	public void PlaySound_SBMScream() => AudioSystem.PlaySoundEffect(SoundEffect.SBMScream);
}
}
