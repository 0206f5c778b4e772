/*
 * Drives the character's face from its Expression field and two eye targets on every Update.
 * UpdateEyes can pick a shared random pupil target on a timer, clamps both targets into the eye
 * area, and then eases the eye material's packed pupil vector toward them. UpdateFace then slides
 * the face material's main texture to the cell for the current expression. The Scared case also
 * pins both eye targets to the centre, so it overrides any random target on the next frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SBM.Shared
{
	public class PlayerFace : MonoBehaviour
	{
		[Header("Face")]
		public SuperBunnyManExpression Expression;

		
		/// <summary>
		/// Pupil targets are kept within [0.2, 0.8] on both axes.
		/// </summary>
		private const float PupilEdgeBounds = 0.2f;
		[Header("Eyes")]
		[SerializeField] private Vector2 eyePos_L = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 eyePos_R = new Vector2(0.5f, 0.5f);
		
		private static readonly int ShaderPropEyePupilPos = Shader.PropertyToID("_PupilPos");
		private static readonly int ShaderPropMainTex = Shader.PropertyToID("_MainTex");
		
		private const float EyeMoveRate = 20f;
		
		[Header("Random eye movement")]
		[SerializeField] private bool randomEyeMovement;
		private const float TimeBetweenRandomEyeMoves = 0.8571429f;
		private float randomEyeMovement_Timer;
		
		private SkinnedMeshRenderer skinnedMeshRenderer;
		private Material mat_face;
		private Material mat_eye;
		
		private Coroutine cLerpEyeScale;

		private void Awake()
		{
			this.skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
			// Renderer.materials returns per-renderer material instances, so the edits below
			// affect only this face; the renderer needs at least five material slots.
			Material[] materials = this.skinnedMeshRenderer.materials;
			this.mat_face = materials[1];
			this.mat_eye = materials[4];
		}

		private void Update()
		{
			UpdateEyes();
			UpdateFace();
		}
		
		private void UpdateEyes()
		{
			if (this.randomEyeMovement)
			{
				this.randomEyeMovement_Timer += Time.deltaTime;
				if (this.randomEyeMovement_Timer >= TimeBetweenRandomEyeMoves)
				{
					// The modulo keeps the overshoot, so moves stay on a steady 0.857 s rhythm
					// instead of drifting later each time.
					this.randomEyeMovement_Timer %= TimeBetweenRandomEyeMoves;
					Vector2 newEyePos = new Vector2(Random.Range(PupilEdgeBounds, 1.0f - PupilEdgeBounds), Random.Range(PupilEdgeBounds, 1.0f - PupilEdgeBounds));
					this.eyePos_L = newEyePos;
					this.eyePos_R = newEyePos;
				}
			}
			this.eyePos_L = new Vector2(Mathf.Clamp(this.eyePos_L.x, PupilEdgeBounds, 1.0f - PupilEdgeBounds), Mathf.Clamp(this.eyePos_L.y, PupilEdgeBounds, 1.0f - PupilEdgeBounds));
			this.eyePos_R = new Vector2(Mathf.Clamp(this.eyePos_R.x, PupilEdgeBounds, 1.0f - PupilEdgeBounds), Mathf.Clamp(this.eyePos_R.y, PupilEdgeBounds, 1.0f - PupilEdgeBounds));
			// The shader vector packs the left pupil in xy and the right pupil in zw.
			Vector4 pupilPos = this.mat_eye.GetVector(ShaderPropEyePupilPos);
			Vector2 pupilPos_tgt = new Vector2(pupilPos.x, pupilPos.y);
			Vector2 pupilPos_cur = new Vector2(pupilPos.z, pupilPos.w);
			// Each frame closes a share of the remaining gap: at 60 fps t is about 0.33, so a
			// pupil 0.3 away moves 0.1; frame times over 0.05 s make Lerp clamp t to 1, and the
			// pupil snaps to its target.
			Vector2 pupilPos_lerp_tgt = Vector2.Lerp(pupilPos_tgt, this.eyePos_L, EyeMoveRate * Time.deltaTime);
			Vector2 pupilPos_lerp_cur = Vector2.Lerp(pupilPos_cur, this.eyePos_R, EyeMoveRate * Time.deltaTime);
			this.mat_eye.SetVector(ShaderPropEyePupilPos, new Vector4(pupilPos_lerp_tgt.x, pupilPos_lerp_tgt.y, pupilPos_lerp_cur.x, pupilPos_lerp_cur.y));
		}

		private void UpdateFace()
		{
			switch (Expression)
			{
				// Unlisted expressions leave the current texture offset unchanged.
				default:
				{
					break;
				}
				case SuperBunnyManExpression.Default:
				{
					this.mat_face.SetTextureOffset(ShaderPropMainTex, new Vector2(0.00f, 0.0f));
					break;
				}
				case SuperBunnyManExpression.Scared:
				{
					this.mat_face.SetTextureOffset(ShaderPropMainTex, new Vector2(0.25f, 0.0f));
					SetEyeScale(1.1f);
					this.eyePos_L = new Vector2(0.5f, 0.5f);
					this.eyePos_R = new Vector2(0.5f, 0.5f);
					break;
				}
				case SuperBunnyManExpression.WTF:
				{
					this.mat_face.SetTextureOffset(ShaderPropMainTex, new Vector2(0.50f, 0.00f));
					break;
				}
				case SuperBunnyManExpression.Dead:
				{
					this.mat_face.SetTextureOffset(ShaderPropMainTex, new Vector2(0.25f, 0.00f));
					break;
				}
				case SuperBunnyManExpression.Scream:
				{
					this.mat_face.SetTextureOffset(ShaderPropMainTex, new Vector2(0.75f, 0.0f));
					break;
				}
			}
		}

		internal static IEnumerator cLerpEyeScaleX(float s)
		{
			yield return null;
		}

		private void SetEyeScale(float newScale)
		{
			if (this.cLerpEyeScale != null)
			{
				StopCoroutine(this.cLerpEyeScale);
			}
			this.cLerpEyeScale = StartCoroutine(cLerpEyeScaleX(newScale));
		}
	}
}
