/*
 * Simulates a 2D body of water in the XY plane as a row of spring-driven surface points that bend
 * a mesh, and pushes rigidbodies that enter its trigger box with buoyancy, drag and lift forces.
 * Awake builds the points from width and height and caches the mesh vertices. Each FixedUpdate
 * then turns queued trigger events into a set of tracked colliders, lets falling bodies push the
 * surface, steps the springs, resizes the colliders, applies forces to each body and uploads the
 * vertices. In the editor, Regenerate builds the mesh whose vertex order the runtime updates rely
 * on. Static lookups let other code find the water that holds a collider or a point.
 */
using Torviza.Utilities;
using Torviza.Utilities.LayerHelper;
using Plugins.Torviza.Utilities;
using SBM.Shared.Audio;
using SBM.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AudioSystem = SBM.Shared.Audio.AudioSystem;

namespace SBM.Shared.Utilities.Water
{
	/// <summary>
	/// Needs on the same object a MeshFilter whose mesh Regenerate built, a MeshRenderer, a
	/// WaterConfig, and at least three BoxColliders, one of them a trigger. It also needs a
	/// ParticleSystem on itself or a child for splashes.
	/// </summary>
	public class Water : MonoBehaviour, IWorldResettable
	{
		[Header("Config")]
		[SerializeField]
		private WaterConfig config;
		[SerializeField]
		private bool resetOnEnable;

		/// <summary>
		/// Shared by every Water; Physics.OverlapBoxNonAlloc fills at most these 128 slots, so any
		/// further overlaps are not reported.
		/// </summary>
		private static Collider[] overlapBoxCols = new Collider[128];

		[Header("Water Dimensions")]
		[SerializeField]
		private float height;
		[SerializeField]
		private float width;
		[SerializeField]
		private bool RegenerateOnValidate;
		/// <summary>
		/// Height captured in Awake; ResetWater restores it after height animation has changed it.
		/// </summary>
		private float defaultHeight;

		/// <summary>
		/// World X of the water's two ends and Y of its bottom, taken from the transform position
		/// in Awake and Regenerate; nothing else refreshes them if the object moves.
		/// </summary>
		private float leftEdgeX;
		private float rightEdgeX;
		private float bottomEdgeY;

		/// <summary>
		/// Segment count is ceil(width × 4): a width of 2.3 gives ceil(9.2) = 10 segments of 0.23
		/// units and 11 water points.
		/// </summary>
		private int xSegments;
		private float xSegmentWidth;

		[Header("Water Height Change")]
		[SerializeField]
		private bool AnimateWaterHeight;
		[SerializeField]
		private AnimationCurve WaterHeightVsTime;
		private Transform waterHeightTransform;

		[Header("Runtime")]
		[SerializeField]
		private List<WaterPoint> waterPoints;
		[SerializeField]
		private Collider[] overlapSphereColliders;
		/// <summary>
		/// Colliders with rigidbodies tracked inside the trigger; each fixed step they make waves
		/// and receive buoyancy.
		/// </summary>
		private HashSet<Collider> collidersInsideTrigger;
		/// <summary>
		/// Tracked colliders whose bottom is below the nearest surface point this step; the _prev
		/// set holds last step's copy so that bodies leaving the water can be detected.
		/// </summary>
		private HashSet<Collider> submersedColliders;
		private HashSet<Collider> submersedColliders_prev;
		/// <summary>
		/// Highest surface Y from the last UpdateWaterPoints; GetWaterAtPoint uses it as the top of
		/// the water.
		/// </summary>
		private float highestWavePoint;

		private WorldTimer randomSplashTimer;
		private float elapsed_SplashSound;
		private float elapsed_timeSinceReset;

		#region Debug
		[Header("Debug")]
		[SerializeField]
		private bool showPolygons;
		[SerializeField]
		private bool showBuoyantForceDir;
		[SerializeField]
		private bool showVelocityDir;
		[SerializeField]
		private bool showLiftDir;
		[SerializeField]
		private bool showDragDir;
		[SerializeField]
		private bool showPolyEdgeNormals;
		[SerializeField]
		private bool showWaterPoints;
		#endregion

		/// <summary>
		/// Mesh edited every fixed step. In Awake it is the MeshFilter's shared mesh, so any other
		/// object using the same mesh sees the same edits.
		/// </summary>
		private Mesh waterMesh;
		/// <summary>
		/// Working copy of the local-space vertices; UpdateWaterPoints changes only Y values, and
		/// FixedUpdate uploads the list.
		/// </summary>
		private List<Vector3> waterMeshVertices;
		private List<Vector2> waterMeshUVs;

		private BoxCollider sideCollider_front;
		private BoxCollider sideCollider_rear;
		private BoxCollider triggerCollider;

		/// <summary>
		/// Trigger callbacks only queue colliders here; the queues are processed and cleared at the
		/// start of the next FixedUpdate.
		/// </summary>
		private List<Collider> triggerEnterers = new List<Collider>();
		private List<Collider> triggerExiters = new List<Collider>();

		private ParticleSystem ps_splash;

		/// <summary>
		/// Simulation constants. Some are reused past their names: velocityFilter (-1) is both the
		/// downward speed threshold for waves and the scalar that turns edges into normals, and
		/// spread also offsets the side colliders and lengthens capsule outlines.
		/// </summary>
		private const float springConstant = 0.01f;
		private const float damping = 0.01f;
		private const float spread = 0.1f;
		private const float collisionVelocityFactor = 0.0125f;
		private const float waveSpeed = 1f;
		private const float waterDensity = 0.5f;
		private const float dragCoefficient = 0.2f;
		private const float liftCoefficient = 0.9f;
		private const float maxDrag = 400f;
		private const float maxLift = 200f;
		private const float overlapSphereRadius = 0.05f;
		private const int polygonVertices = 4;
		private const float velocityFilter = -1f;
		private const float maxEdgeWaveHeight = 0;
		private const float interactionRegion = 1f;
		private const float pixelsPerUnit = 100;
		private const float segmentsPerUnit = 4;
		private const int ySegments = 1;
		private const float zSize = 1;
		private const float frontFaceOffset = 0.005f;
		private const float triggerHeightOffset = 1f;
		private const float sideColliderThickness = 0.2f;

		public static int CountInScene => WatersInScene.Count;
		/// <summary>
		/// Registry of live Water components, filled in Awake, emptied in OnDestroy and searched by
		/// the static queries.
		/// </summary>
		private static readonly List<Water> WatersInScene = new List<Water>();

		[NonSerialized]
		private MeshFilter _mf;
		/// <summary>
		/// Lazily caches the MeshFilter; the backing field is NonSerialized, so the cache is not
		/// stored with the component.
		/// </summary>
		private MeshFilter MeshFilter
		{
			get
			{
				if (_mf == null)
				{
					_mf = GetComponent<MeshFilter>();
				}
				return _mf;
			}
		}

		#region Getters & Setters
		public float Width { get => width; set => width = value; }
		public float Height { get => height; set => height = value; }
		#endregion

		/// <summary>
		/// Draws both edge limits at the rest surface level, which is the highest the end points
		/// may rise because maxEdgeWaveHeight is 0. With showWaterPoints on, it also links the
		/// points. Before Awake, the edges come from the last Regenerate call.
		/// </summary>
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Vector3 center = this.transform.position;
			Gizmos.DrawLine(new Vector3(leftEdgeX, center.y + height + maxEdgeWaveHeight, -0.5f), new Vector3(leftEdgeX, center.y + height + maxEdgeWaveHeight, 0.5f));
			Gizmos.DrawLine(new Vector3(rightEdgeX, center.y + height + maxEdgeWaveHeight, -0.5f), new Vector3(rightEdgeX, center.y + height + maxEdgeWaveHeight, 0.5f));

			if (showWaterPoints)
			{
				Gizmos.color = Color.blue;
				for (int i = 0; i < waterPoints.Count; i++)
				{
					var wPt = waterPoints[i];
					Gizmos.DrawWireSphere(wPt.Position, overlapSphereRadius);

					if (i + 1 < waterPoints.Count)
					{
						var wPtNext = waterPoints[i + 1];
						Gizmos.DrawLine(wPt.Position, wPtNext.Position);
					}
				}
			}
		}

		/// <summary>
		/// Runs on every inspector change. Regenerate always refreshes the edge coordinates but
		/// rebuilds the mesh only in edit mode with RegenerateOnValidate set.
		/// </summary>
		private void OnValidate()
		{
			this.Regenerate();
		}

		private void Awake()
		{
			WatersInScene.AddDistinct(this);

			Vector3 center = this.transform.position;
			leftEdgeX = center.x;
			rightEdgeX = center.x + width;
			bottomEdgeY = center.y;

			// Must give the same segment count Regenerate used for the mesh, since both derive it
			// from width. If width changed after the mesh was built, the vertex offsets used in
			// UpdateWaterPoints would no longer match the mesh.
			xSegments = (int)Mathf.Ceil(width * segmentsPerUnit);
			xSegmentWidth = width / xSegments;
			int xPointCount = xSegments + 1;

			waterPoints = new List<WaterPoint>();
			collidersInsideTrigger = new HashSet<Collider>();
			submersedColliders = new HashSet<Collider>();
			submersedColliders_prev = new HashSet<Collider>();

			overlapSphereColliders = new Collider[xPointCount];

			// Vertices and UVs are copied into lists once; later steps edit the lists and push
			// them back with SetVertices and SetUVs.
			waterMesh = GetComponent<MeshFilter>().sharedMesh;
			waterMeshVertices = waterMesh.vertices.ToList();
			waterMeshUVs = waterMesh.uv.ToList();

			var cols = GetComponents<Collider>();

			// Registers each of this object's colliders so GetWaterFromCollider can map them back;
			// Dictionary.Add throws if a collider is already registered.
			foreach (var col in cols)
			{
				colliderWaterLookup.Add(col, this);
			}

			defaultHeight = height;

			// Points start flat at rest height above the transform, xSegmentWidth apart.
			for (int i = 0; i < xPointCount; i++)
			{
				Vector3 wPointPos = transform.position + new Vector3(i * xSegmentWidth, height, 0);
				waterPoints.Add(new WaterPoint()
				{
					Position = wPointPos
				});
			}

			// This first call also finds and caches the trigger and the two side BoxColliders.
			UpdateColliders();

			ps_splash = GetComponentInChildren<ParticleSystem>();
			if (AnimateWaterHeight)
			{
				waterHeightTransform = new GameObject().transform;
				waterHeightTransform.name = "WaterHeightTransform";
				waterHeightTransform.parent = this.transform;
				waterHeightTransform.position = Vector3.zero;
			}
			// Rollover adds a random wave; Update refreshes the timer's duration from config.
			randomSplashTimer = new WorldTimer();
			randomSplashTimer.OnRollover += RandomWave;
		}

		private void OnEnable()
		{
			// OnEnable runs after Awake, so the sets and lists that ResetWater clears already
			// exist.
			if (resetOnEnable)
			{
				ResetWater();
			}
		}

		private void OnDestroy()
		{
			WatersInScene.Remove(this);

			// Unregisters the same colliders Awake registered, so the static lookup keeps no
			// entries for destroyed water.
			var cols = GetComponents<Collider>();
			foreach (var col in cols)
			{
				colliderWaterLookup.Remove(col);
			}
		}

		private void Update()
		{
			elapsed_SplashSound += Time.deltaTime;
			elapsed_timeSinceReset += Time.deltaTime;

			// Copied every frame, so config changes take effect without restarting the timer.
			randomSplashTimer.Duration = config.TimeBetweenRandomWaves;
			randomSplashTimer.Update();
		}

		private void FixedUpdate()
		{
			// Order matters. Tracked colliders update first. Collider-driven velocities are set
			// before the spring step, so they move the surface in the same step. Colliders are
			// resized to the new height, buoyancy reads the updated points, and vertices upload
			// last.
			UpdateCollidersInsideTrigger();

			if (AnimateWaterHeight)
			{
				// Height loops over the curve using world time when a GameManager exists and time
				// since the last reset otherwise. The points then spring toward the new rest level
				// instead of jumping to it.
				height = WaterHeightVsTime.EvaluateLooped(GameManager.Exists ? GameManager.Instance.WorldTime : elapsed_timeSinceReset);
			}

			foreach (var col in collidersInsideTrigger)
			{
				GenerateColliderMovementWaves(col);
			}

			UpdateWaterPoints();

			UpdateColliders();

			foreach (var col in collidersInsideTrigger)
			{
				UpdateBuoyancy(col);
			}

			waterMesh.SetVertices(waterMeshVertices);
			waterMesh.SetUVs(0, waterMeshUVs);
			waterMesh.RecalculateNormals();
			waterMesh.RecalculateBounds();

			// Snapshot taken after all buoyancy checks, so next step's UpdateBuoyancy can tell
			// which colliders were already submerged.
			submersedColliders_prev.Clear();
			submersedColliders_prev.UnionWith(submersedColliders);
		}

		#region IWorldResettable
		/// <summary>
		/// Only queues the collider; UpdateCollidersInsideTrigger does the filtering.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			triggerEnterers.Add(other);
		}

		private void OnTriggerExit(Collider other)
		{
			triggerExiters.Add(other);
		}

		void IWorldResettable.OnWorldReset()
		{
			ResetWater();
		}
		#endregion

		private void ResetWater()
		{
			// Clears all tracking and disables the trigger; UpdateColliders re-enables it in the
			// next FixedUpdate. The cleared sets refill only from new trigger events.
			triggerEnterers.Clear();
			triggerExiters.Clear();
			collidersInsideTrigger.Clear();
			submersedColliders.Clear();
			submersedColliders_prev.Clear();
			triggerCollider.enabled = false;

			height = defaultHeight;
			// Points keep their X but return to rest height at the transform's Z, with no motion.
			// Only the front surface vertex row is reset here; the other two surface rows follow
			// at the next UpdateWaterPoints.
			for (int i = 0; i < waterPoints.Count; i++)
			{
				var center = this.transform.position;
				waterPoints[i].Position = new Vector3(waterPoints[i].Position.x, center.y + defaultHeight, center.z);
				waterPoints[i].Velocity = 0;
				waterPoints[i].LeftDelta = 0;
				waterPoints[i].RightDelta = 0;
			}

			for (int i = 0; i < waterPoints.Count; i++)
			{
				waterMeshVertices[waterPoints.Count + i] = new Vector3(waterMeshVertices[waterPoints.Count + i].x, height, waterMeshVertices[waterPoints.Count + i].z);
			}

			randomSplashTimer.Reset();
			elapsed_timeSinceReset = 0;
		}

		private void Regenerate()
		{
			// Edge coordinates refresh on every call, even in play mode, so an inspector change
			// while playing updates them.
			Vector3 center = this.transform.position;
			leftEdgeX = center.x;
			rightEdgeX = center.x + width;
			bottomEdgeY = center.y;

			// The mesh is rebuilt only in the editor, outside play mode, and only when
			// RegenerateOnValidate is ticked.
			if (!RegenerateOnValidate || !Application.isEditor || Application.isPlaying)
			{
				return;
			}

			var mr = GetComponent<MeshRenderer>();
			var mesh = new WaterMesh();

			// Setup mesh renderer with a second material for sinking objects
			if (mr.sharedMaterials.Length < 2)
			{
				// When fewer than two slots exist, both slots get the current material.
				var mat = mr.sharedMaterial;
				mr.sharedMaterials = new Material[] { mat, mat };
			}

			Vector2 dim = Vector2.one;
			Vector2 dimSink = Vector2.one;

			if (mr.sharedMaterial == null)
			{
				return;
			}

			// Texture size in world units at 100 pixels per unit. A 256-pixel texture spans 2.56
			// units, so U = worldX / 2.56 and the texture tiles by world position across separate
			// waters. With no texture, 512 is used.
			if (mr.sharedMaterial.mainTexture != null)
			{
				var mat = mr.sharedMaterial;
				dim.x = mat.mainTexture.width / pixelsPerUnit;
				dim.y = mat.mainTexture.height / pixelsPerUnit;
			}
			else
			{
				dim.x = 512f;
				dim.y = 512f;
			}

			xSegments = (int)Mathf.Ceil(width * segmentsPerUnit);
			xSegmentWidth = width / xSegments;
			int xPointCount = xSegments + 1;

			// Builds two rows of xPointCount front-face vertices: row 0 at Y 0 and row 1 at the
			// surface. The bottom V is 1 - height/dim.y, so the texture's top edge stays at the
			// surface.
			for (int i = 0; i < ySegments + 1; i++)
			{
				for (int z = 0; z < xSegments + 1; z++)
				{
					Vector3 wPointPos;
					Vector3 UV;

					if (i == 0)
					{
						// The last column uses width itself rather than z × xSegmentWidth, so the
						// right edge lands exactly on width despite rounding.
						wPointPos = new Vector3((z < xPointCount - 1 ? z * xSegmentWidth : width), 0, -0.5f + frontFaceOffset);
						UV = (new Vector2((wPointPos.x + transform.position.x) / dim.x, 1f - (height / dim.y)));
					}
					else
					{
						wPointPos = new Vector3((z < xPointCount - 1 ? z * xSegmentWidth : width), height, -0.5f + frontFaceOffset);
						UV = (new Vector2((wPointPos.x + transform.position.x) / dim.x, 1f));
					}

					mesh.AddVertex(wPointPos, UV);
				}
			}
			// Vertices are added in four blocks of n = xPointCount: bottom front (0..n-1), surface
			// front (n..2n-1), then a surface strip at the front (2n..3n-1) and back (3n..4n-1).
			// UpdateWaterPoints addresses the last three blocks by these offsets.
			mesh.GenerateTriangles(xSegments, ySegments, xPointCount, true);

			// Triangles of the water's surface
			int[] tris = mesh.GetCurrentTriangleList();

			// The second strip is scaled by the second material's texture size, falling back to
			// 512.
			var mat2 = mr.sharedMaterials[1];
			if (mat2 != null && mat2.mainTexture != null)
			{
				dimSink.x = mat2.mainTexture.width / pixelsPerUnit;
				dimSink.y = mat2.mainTexture.height / pixelsPerUnit;
			}
			else
			{
				dimSink.x = 512f;
				dimSink.y = 512f;
			}

			for (int i = 0; i < xPointCount; i++)
			{
				Vector3 wPointPos = new Vector3((i < xPointCount - 1 ? i * xSegmentWidth : width), height, -0.5f + frontFaceOffset);
				// V spans one world unit of texture below the top: 1 - 1/dimSink.y.
				Vector3 UV = new Vector2((wPointPos.x + transform.position.x) / dimSink.x, 1f - (1f / dimSink.y));

				mesh.AddVertex(wPointPos, UV);
			}
			for (int i = 0; i < xPointCount; i++)
			{
				Vector3 wPointPos = new Vector3((i < xPointCount - 1 ? i * xSegmentWidth : width), height, 0.5f);
				Vector3 UV = new Vector2((wPointPos.x + transform.position.x) / dimSink.x, 1f);

				mesh.AddVertex(wPointPos, UV);
			}

			mesh.GenerateTriangles(xSegments, ySegments, xPointCount, false);

			// Triangles of the water's edges
			int[] triangles_sinkArea = mesh.GetCurrentTriangleList(tris.Length);

			// Each object gets a new mesh named with its instance ID, so each Water edits its own
			// mesh.
			waterMesh = new Mesh
			{
				name = $"{gameObject.name}{gameObject.GetInstanceID()}-Mesh",
			};

			MeshFilter.sharedMesh = waterMesh;
			mesh.Build(ref waterMesh);
			// Submesh 0 takes the first triangle set and submesh 1 the second, matching the two
			// material slots.
			waterMesh.subMeshCount = 2;
			waterMesh.SetTriangles(tris, 0);
			waterMesh.SetTriangles(triangles_sinkArea, 1);

			UpdateColliders();
		}

		private void GetTriggerEnterersViaOverlapBox()
		{
			// Queues every non-trigger collider on the default mask that overlaps the trigger box,
			// as if each had sent an enter event. OverlapBoxNonAlloc takes half extents, hence
			// size × 0.5, and the box is not rotated.
			var worldPos = transform.TransformPoint(triggerCollider.center);
			var boxSize = triggerCollider.size * 0.5f;
			int colliderCount = Physics.OverlapBoxNonAlloc(worldPos, boxSize, overlapBoxCols,
				Quaternion.identity, LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);

			for (int i = 0; i < colliderCount; i++)
			{
				triggerEnterers.Add(overlapBoxCols[i]);
			}
		}

		private void GenerateSplash(Vector3 splashPoint, Vector3 splashVelocity)
		{
			// Every amount comes from config curves evaluated at impact speed. A count curve
			// giving 0 at low speed emits nothing and also skips the sound.
			float splashImpact = splashVelocity.magnitude;
			int splashCount = (int)config.ImpactSpeedVsParticleEmissionCount.Evaluate(splashImpact);
			if (splashCount <= 0)
			{
				return;
			}

			var emitParams = new ParticleSystem.EmitParams
			{
				position = splashPoint + (Vector3.up * config.SplashParticlesVerticalOffset),
				applyShapeToPosition = true,
			};

			// Points the particle system along the body's velocity with Y made non-negative, so a
			// falling body sprays upward rather than down.
			var euler = ps_splash.transform;
			var normVel = splashVelocity.normalized;
			normVel.y = Mathf.Abs(normVel.y);
			euler.forward = normVel;

			var psMain = ps_splash.main;
			psMain.startSpeed = new ParticleSystem.MinMaxCurve(
				config.ImpactSpeedVsParticleEmissionSpeedMin.Evaluate(splashImpact),
				config.ImpactSpeedVsParticleEmissionSpeedMax.Evaluate(splashImpact));
			psMain.startSize = new ParticleSystem.MinMaxCurve(
				config.ImpactSpeedVsParticleEmissionSizeMin.Evaluate(splashImpact),
				config.ImpactSpeedVsParticleEmissionSizeMax.Evaluate(splashImpact));
			ps_splash.Emit(emitParams, splashCount);

			// A sound plays only when enough time has passed since the last one and the vertical
			// speed is high enough; the timer resets only when a sound plays.
			if (elapsed_SplashSound > config.MinTimeBetweenSplashImpactSounds &&
				Mathf.Abs(splashVelocity.y) >= config.MinVerticalSpeedForSplashImpactSound)
			{
				elapsed_SplashSound = 0;
				AudioSystem.PlayClipAtPosition(
						config.SE_SplashImpact,
						splashPoint,
						config.ImpactSpeedVsVolume.Evaluate(splashImpact),
						config.ImpactSpeedVsPitch.Evaluate(splashImpact),
						true
					);
			}
		}

		private void RandomWave()
		{
			// Integer Random.Range excludes the maximum, so any point, both ends included, can be
			// picked. Neighbours get a scaled share of the velocity, which widens the bump.
			int i = UnityEngine.Random.Range(0, waterPoints.Count);
			var velocity = UnityEngine.Random.Range(config.MinVelocity, config.MaxVelocity);
			waterPoints[i].Velocity += velocity;

			if (i > 0)
			{
				waterPoints[i - 1].Velocity += velocity * config.NeighbourVertVelocityScale;
			}
			if (i < waterPoints.Count - 1)
			{
				waterPoints[i + 1].Velocity += velocity * config.NeighbourVertVelocityScale;
			}
		}

		private void UpdateCollidersInsideTrigger()
		{
			// Skips nulls, triggers, MeshColliders, bodies without a rigidbody, and colliders with
			// WaterIgnoreBuoyancy. GetColliderPolygonPoints builds outlines only for box, sphere
			// and capsule colliders.
			for (int i = 0; i < triggerEnterers.Count; i++)
			{
				var col = triggerEnterers[i];
				if (col == null || col.isTrigger || col is MeshCollider || col.attachedRigidbody == null || col.TryGetComponent<WaterIgnoreBuoyancy>(out var ignoreBuoyancy))
				{
					continue;
				}

				collidersInsideTrigger.Add(col);
			}

			// An exit is ignored when the same collider also entered during this step, so a quick
			// exit and re-entry keeps it tracked.
			for (int i = 0; i < triggerExiters.Count; i++)
			{
				var col = triggerExiters[i];
				if (!triggerEnterers.Contains(col))
				{
					collidersInsideTrigger.Remove(col);
				}
			}

			triggerEnterers.Clear();
			triggerExiters.Clear();

			// Drops destroyed colliders, which compare equal to null in Unity.
			collidersInsideTrigger.RemoveWhere(c => c == null);
		}

		/// <summary>
		/// Updates the water's vertices positions.
		/// </summary>
		private void UpdateWaterPoints()
		{
			// Spring step per point: acceleration = -0.01 × offset from rest - 0.01 × velocity,
			// with velocity in units per fixed step. A still point 0.2 above rest gains -0.002
			// velocity, then moves by its new velocity.
			highestWavePoint = float.MinValue;
			for (int i = 0; i < waterPoints.Count; i++)
			{
				var wPt = waterPoints[i];
				float relativeY = wPt.Position.y - height - transform.position.y;
				float acceleration = -springConstant * relativeY - wPt.Velocity * damping;
				wPt.Velocity += acceleration;
				wPt.Position += new Vector3(0, wPt.Velocity, 0);
			}

			// Each point nudges both neighbours' velocities by 0.1 × its height difference to
			// them, so a raised point lifts its neighbours. This pass reads positions but never
			// changes them, so visiting order does not change the result.
			for (int i = 0; i < waterPoints.Count; i++)
			{
				if (i > 0)
				{
					float y1 = waterPoints[i].Position.y;
					float y2 = waterPoints[i - 1].Position.y;
					waterPoints[i].LeftDelta = spread * (y1 - y2);
					waterPoints[i - 1].Velocity += waterPoints[i].LeftDelta * waveSpeed;
				}
				if (i < waterPoints.Count - 1)
				{
					float y1 = waterPoints[i].Position.y;
					float y2 = waterPoints[i + 1].Position.y;
					waterPoints[i].RightDelta = spread * (y1 - y2);
					waterPoints[i + 1].Velocity += waterPoints[i].RightDelta * waveSpeed;
				}
			}

			for (int i = 0; i < waterPoints.Count; i++)
			{
				// No point may drop below the transform's Y, the water's bottom.
				waterPoints[i].Position.y = Mathf.Clamp(waterPoints[i].Position.y, transform.position.y, float.MaxValue);
			}

			// Bug #192
			var leftEdge = waterPoints[0];
			var rightEdge = waterPoints[waterPoints.Count - 1];
			// End points stay between the bottom and the rest surface, because maxEdgeWaveHeight
			// is 0, so waves never rise at the water's ends.
			float max = bottomEdgeY + height + maxEdgeWaveHeight;
			leftEdge.Position.y = Mathf.Clamp(leftEdge.Position.y, bottomEdgeY, max);
			rightEdge.Position.y = Mathf.Clamp(rightEdge.Position.y, bottomEdgeY, max);

			for (int i = 0; i < waterPoints.Count; i++)
			{
				// Converts each point to local space and writes its Y into vertices Count + i,
				// 2·Count + i and 3·Count + i, the three surface rows Regenerate built. The bottom
				// row 0..Count-1 stays put. The highest point is tracked on the way.
				float waterPointHeight = transform.InverseTransformPoint(waterPoints[i].Position).y;
				int index = waterPoints.Count + i;
				var vert = waterMeshVertices[index];
				vert.y = waterPointHeight;
				waterMeshVertices[index] = vert;

				// Bug #192
				index += waterPoints.Count;
				vert = waterMeshVertices[index];
				vert.y = waterPointHeight;
				waterMeshVertices[index] = vert;

				index += waterPoints.Count;
				vert = waterMeshVertices[index];
				vert.y = waterPointHeight;
				waterMeshVertices[index] = vert;

				if (waterPoints[i].Position.y > highestWavePoint)
				{
					highestWavePoint = waterPoints[i].Position.y;
				}
			}
		}

		private void GenerateColliderMovementWaves(Collider col)
		{
			// Clamps the collider's horizontal extent to the water, so both point indices are
			// valid.
			float left = Mathf.Clamp(col.bounds.min.x, leftEdgeX, rightEdgeX);
			float right = Mathf.Clamp(col.bounds.max.x, leftEdgeX, rightEdgeX);

			int colliderWaterPointIndex1 = GetClosestWaterPointIndex(left);
			int colliderWaterPointIndex2 = GetClosestWaterPointIndex(right);
			for (int i = colliderWaterPointIndex1; i <= colliderWaterPointIndex2; i++)
			{
				// Each point in range probes a sphere of radius 0.05. It counts only rigidbodies
				// whose centre is at or above the point and whose overlap depth (half height minus
				// centre distance) is at most min(height, 1). Falling faster than 1 unit/s sets
				// the point's velocity rather than adding to it: vy -8 gives -0.1 per step.
				int colCount = Physics.OverlapSphereNonAlloc(waterPoints[i].Position, overlapSphereRadius, overlapSphereColliders,
							LayerHelper.DefaultMask, QueryTriggerInteraction.Ignore);
				for (int j = 0; j < colCount; j++)
				{
					var otherCol = overlapSphereColliders[j];

					if (otherCol.attachedRigidbody == null)
					{
						continue;
					}

					if (otherCol.bounds.center.y < waterPoints[i].Position.y)
					{
						continue;
					}

					var otherColBounds = otherCol.bounds;
					Vector2 otherColSize = otherColBounds.size;
					float overlapDistance = (otherColSize.y / 2f) - Mathf.Abs(waterPoints[i].Position.y - otherColBounds.center.y);
					if (overlapDistance > (otherColSize.y < interactionRegion ? otherColSize.y : interactionRegion))
					{
						continue;
					}

					var otherColVelocity = otherCol.attachedRigidbody.velocity;
					bool shouldAffectWater = otherColVelocity.y < velocityFilter;
					if (shouldAffectWater)
					{
						waterPoints[i].Velocity = otherColVelocity.y * collisionVelocityFactor;
					}
				}
			}
		}

		private void UpdateColliders()
		{
			// Found once: the first trigger BoxCollider becomes the trigger, and the next two
			// remaining BoxColliders the front and rear walls. First throws if no trigger box
			// exists.
			if (triggerCollider == null || sideCollider_front == null || sideCollider_rear == null)
			{
				var cols = GetComponents<BoxCollider>().ToList();
				triggerCollider = cols.First(c => c.isTrigger);
				cols.Remove(triggerCollider);
				sideCollider_front = cols[0];
				sideCollider_rear = cols[1];
			}

			triggerCollider.enabled = true;
			triggerCollider.isTrigger = true;

			var mesh = MeshFilter.sharedMesh;
			// The trigger spans the full width and reaches one unit above rest height. With height
			// 2 the box is 3 tall and centred 1.5 up, so bodies are caught before they touch the
			// surface.
			triggerCollider.size = new Vector3(width, height + triggerHeightOffset, mesh.bounds.size.z);
			triggerCollider.center = new Vector3(width / 2f, height / 2f + triggerHeightOffset / 2f, 0);

			// Side Colliders
			var bounds = mesh.bounds;
			var sideColSize = new Vector3(bounds.size.x, bounds.size.y, sideColliderThickness);
			// Walls are 0.2 thick and pushed out along Z by half the mesh depth, plus spread,
			// minus twice the front offset. For a depth of 1 that is 0.5 + 0.1 - 0.01 = 0.59 on
			// each side.
			var sideCollPosOffset = new Vector3(0, 0, (bounds.size.z / 2f) + spread - frontFaceOffset * 2f);

			sideCollider_front.size = sideColSize;
			sideCollider_front.center = bounds.center + sideCollPosOffset;

			sideCollider_rear.center = bounds.center - sideCollPosOffset;
			sideCollider_rear.size = sideColSize;
		}

		/// <summary>
		/// Adds buoyant and drag forces to the colliders inside the triggered area.
		/// </summary>
		private void UpdateBuoyancy(Collider col)
		{
			// Kinematic bodies are skipped because added forces do not move them.
			if (col.attachedRigidbody == null || col.attachedRigidbody.isKinematic)
			{
				return;
			}

			// Submersion is judged against the single point nearest the collider's centre X. The
			// clipping line is drawn flat at that point's height across the whole water.
			int closestPointIndex = GetClosestWaterPointIndex(col.bounds.center.x);
			var closestWaterPoint = waterPoints[closestPointIndex];

			var colBounds = col.bounds;
			bool colliderIsBelowSurfaceLevel = colBounds.min.y < closestWaterPoint.Position.y;
			bool colliderJustEnteredWater = false;

			if (colliderIsBelowSurfaceLevel)
			{
				if (!submersedColliders.Contains(col))
				{
					submersedColliders.Add(col);
					colliderJustEnteredWater = true;
				}

				Vector2 left = new Vector2(leftEdgeX, closestWaterPoint.Position.y);
				Vector2 right = new Vector2(rightEdgeX, closestWaterPoint.Position.y);

				var polygonVerts = GetColliderPolygonPoints(col, out int count);

				var intersectionPolygonPoints = WaterPolygonClipping.GetIntersectedPolygon(
					polygonVerts,
					count,
					left,
					right,
					out int intersectionPolygonPointsCount);

				if (intersectionPolygonPointsCount > 0)
				{
					ApplyBuoyancyForces(col, intersectionPolygonPoints, intersectionPolygonPointsCount);

					// When the clipped outline has fewer vertices than the collider's outline, a
					// splash is requested on every step this holds, not only at first contact.
					if (intersectionPolygonPointsCount < count)
					{
						colliderJustEnteredWater = true;
					}
				}
			}
			else
			{
				// A body now above the surface that was submerged last step counts as leaving,
				// which also requests a splash.
				submersedColliders.Remove(col);
				if (submersedColliders_prev.Contains(col))
				{
					colliderJustEnteredWater = true;
				}
			}

			// Detect colliders that just exited the water
			// and force a "splash" to make it look more natural

			if (colliderJustEnteredWater && !WaterIgnoreSplash.ColliderIgnoresSplashes(col))
			{
				// The splash sits at the bottom centre of the bounds and is scaled by the body's
				// velocity.
				GenerateSplash(new Vector3(colBounds.center.x, colBounds.min.y, colBounds.center.z), col.attachedRigidbody.velocity);
			}
		}

		private void ApplyBuoyancyForces(Collider col, Vector2[] intersectionPolygonPoints, int intersectionPolygonPointsCount)
		{
			#region Apply Buoyancy
			var rb = col.attachedRigidbody;
			if (rb == null)
			{
				return;
			}

			// Area and centroid come from the shoelace formula over the submerged outline;
			// displaced mass is area × 0.5.
			var centroid = GetPolygonAreaAndCentroid(intersectionPolygonPoints, intersectionPolygonPointsCount, out float area);
			float displacedMass = area * waterDensity;

			// Apply gravity multipliers
			float buoyancyMultiplier = 1;
			float dragMultiplier = 1;
			float liftMultiplier = 1;
			var modifier = WaterBuoyancyModifier.GetByCollider(col);
			if (modifier != null)
			{
				buoyancyMultiplier = modifier.BuoyantForceMultiplier;
				dragMultiplier = modifier.DragForceMultiplier;
				liftMultiplier = modifier.LiftForceMultiplier;
			}

			// To be perfectly accurate the buoyantForce would be negative gravity multiplied by the mass
			// of the liquid that the object has displaced so the line below is what it should be:
			// Vector3 buoyantForce = displaceMass * -1 * UnityEngine.Physics.gravity;
			// However the mass of the liquid displaced was usually much greater than the objects mass
			// reulting in objects being launched out of the water so we dramaticly reduced it
			// by effectively removing the normal "mass * gravity" part of the force so objects will only have
			// buoyant force when they are physically under/in the water.
			Vector3 buoyantForce = displacedMass * buoyancyMultiplier * -Physics.gravity;

			// The upward force is displaced mass times gravity: area 0.4 gives mass 0.2 and about
			// 1.96 up with gravity -9.81. It acts at the centroid, so an off-centre submerged part
			// also turns the body.
			if (!centroid.ContainsNaN())
			{
				rb.AddForceAtPosition(buoyantForce, centroid);
			}

			if (showBuoyantForceDir)
			{
				Debug.DrawRay(centroid, buoyantForce.normalized, Color.green);
			}
			#endregion

			#region Apply Drag and Lift forces
			// Each edge of the submerged outline gets drag and lift from the rigidbody's velocity
			// at the edge midpoint. Vector2 values convert to Vector3 with Z 0.
			for (int i = 0; i < intersectionPolygonPointsCount; i++)
			{
				Vector2 p1 = intersectionPolygonPoints[i];
				Vector2 p2 = intersectionPolygonPoints[(i + 1) % intersectionPolygonPointsCount];
				Vector2 edgeMidPoint = 0.5f * (p1 + p2);

				Vector3 velocity = rb.GetPointVelocity(edgeMidPoint);

				float vMag = velocity.magnitude;
				velocity.Normalize();

				Vector2 edgeVector = (p2 - p1);
				float edgeLength = edgeVector.magnitude;
				edgeVector.Normalize();

				// Cross(-1, e) gives (-e.y, e.x), the edge turned 90° counter-clockwise. Edges
				// whose normal points along the motion (positive dot) are skipped, so only edges
				// facing into the flow contribute.
				Vector2 normal = Cross(velocityFilter, edgeVector);
				float normalVelDot = Vector2.Dot(normal, velocity);
				if (normalVelDot > 0)
				{
					continue;
				}

				// The dot is at most 0 here, so dragMag is at most 0 and pushes against the
				// motion. Dot -1, edge 0.5 and speed 2 give -1 × 0.2 × 0.5 × 0.5 × 4 = -0.2. Max
				// limits the size to 400.
				float dragMag = normalVelDot * dragCoefficient * edgeLength * waterDensity * vMag * vMag;
				dragMag = Mathf.Max(dragMag, -maxDrag);
				Vector2 dragForce = velocity * dragMag * dragMultiplier;

				if (!edgeMidPoint.ContainsNaN())
				{
					rb.AddForceAtPosition(dragForce, edgeMidPoint);
				}

				float liftVelDot = Vector2.Dot(edgeVector, velocity);
				// Lift grows with both how head-on and how tangential the flow is to the edge, is
				// capped at 200, and acts along (v.y, -v.x), at right angles to the motion.
				float liftMag = normalVelDot * liftVelDot * liftCoefficient * edgeLength * waterDensity * vMag * vMag;
				liftMag = Mathf.Min(liftMag, maxLift);
				Vector2 dir = Cross(1, velocity);
				Vector2 liftForce = dir * liftMag * liftMultiplier;

				if (!edgeMidPoint.ContainsNaN())
				{
					rb.AddForceAtPosition(liftForce, edgeMidPoint);
				}

				if (showVelocityDir)
				{
					Debug.DrawRay(edgeMidPoint, velocity, Color.magenta);
				}

				if (showLiftDir)
				{
					Debug.DrawRay(edgeMidPoint, dir, Color.yellow);
				}

				if (showDragDir)
				{
					Debug.DrawRay(edgeMidPoint, -velocity, Color.red);
				}

				if (showPolyEdgeNormals)
				{
					Debug.DrawRay(edgeMidPoint, normal, Color.cyan);
				}
			}
			#endregion

			#region Debug
			// Drawing the outline needs at least three vertices.
			if (showPolygons && intersectionPolygonPointsCount > 2)
			{
				for (int i = 0; i < intersectionPolygonPointsCount; i++)
				{
					if (i < intersectionPolygonPointsCount - 1)
					{
						Debug.DrawLine(intersectionPolygonPoints[i], intersectionPolygonPoints[i + 1], Color.blue);
					}
					else
					{
						Debug.DrawLine(intersectionPolygonPoints[i], intersectionPolygonPoints[0], Color.blue);
					}
				}
			}
			#endregion
		}

		private Vector2 Cross(float a, Vector2 b)
		{
			// 2D cross product of a scalar with a vector: (a·b.y, -a·b.x).
			return new Vector2(a * b.y, -a * b.x);
		}

		/// <summary>
		/// Static buffer reused for every collider, so each call overwrites the array the last call
		/// returned; 7 slots hold the 6-vertex capsule outline.
		/// </summary>
		private static readonly Vector2[] colliderPolygonPoints = new Vector2[7];
		/// <summary>
		/// Extracts the vertex array from specific types of Colliders.
		/// </summary>
		private Vector2[] GetColliderPolygonPoints(Collider col, out int count)
		{
			// Builds a 2D outline in world XY: 4 points for box and sphere colliders, 6 for
			// capsules. Any other collider type leaves count at 0.
			count = 0;
			var colTransform = col.transform;
			var euler = colTransform.eulerAngles;
			var localScale = colTransform.localScale;
			var colBounds = col.bounds;

			if (col is BoxCollider bc)
			{
				var ang = euler.z;
				float zAngle = euler.z * Mathf.Deg2Rad;

				// When the Z rotation is a multiple of 90 degrees, the world bounds coincide with
				// the box, so their corners are used directly.
				if (Mathf.Approximately(ang % 90, 0))
				{
					colliderPolygonPoints[0] = new Vector2(colBounds.min.x, colBounds.center.y + colBounds.extents.y);
					colliderPolygonPoints[1] = new Vector2(colBounds.min.x, colBounds.center.y - colBounds.extents.y);
					colliderPolygonPoints[2] = new Vector2(colBounds.max.x, colBounds.center.y - colBounds.extents.y);
					colliderPolygonPoints[3] = new Vector2(colBounds.max.x, colBounds.center.y + colBounds.extents.y);
				}
				else
				{
					// Otherwise a rectangle of the scaled box size is built around the bounds
					// centre and rotated by the Z angle about that centre.
					var bcSize = bc.size;
					var halfWidth = bcSize.x * localScale.x / 2f;
					var halfHeight = bcSize.y * localScale.y / 2f;
					colliderPolygonPoints[0] = new Vector2(colBounds.center.x - halfWidth, colBounds.center.y + halfHeight);
					colliderPolygonPoints[1] = new Vector2(colBounds.center.x - halfWidth, colBounds.center.y - halfHeight);
					colliderPolygonPoints[2] = new Vector2(colBounds.center.x + halfWidth, colBounds.center.y - halfHeight);
					colliderPolygonPoints[3] = new Vector2(colBounds.center.x + halfWidth, colBounds.center.y + halfHeight);

					for (int i = 0; i < polygonVertices; i++)
					{
						colliderPolygonPoints[i] = new Vector2(
							(colliderPolygonPoints[i].x - colBounds.center.x) * FastTrig.Cos(zAngle) - (colliderPolygonPoints[i].y - colBounds.center.y) * FastTrig.Sin(zAngle) + colBounds.center.x,
							(colliderPolygonPoints[i].x - colBounds.center.x) * FastTrig.Sin(zAngle) + (colliderPolygonPoints[i].y - colBounds.center.y) * FastTrig.Cos(zAngle) + colBounds.center.y);
					}
				}

				count = 4;
			}

			if (col is SphereCollider sc)
			{
				float radius = 0.125f + (sc.radius * localScale.x); // 0.125f = magic number to compensate for inaccurate colliders in ducks
				if (localScale.y > localScale.x && localScale.y > localScale.z)
				{
					radius = 0.125f + (sc.radius * localScale.y);
				}
				if (localScale.z > localScale.x && localScale.z > localScale.y)
				{
					radius = 0.125f + (sc.radius * localScale.z);
				}

				// Places four points at 0, 90, 180 and 270 degrees at the padded radius, then
				// rotates them by the object's Z angle. The radius uses the X scale unless Y or Z
				// is strictly the largest.
				for (int i = 0; i < polygonVertices; i++)
				{
					float angle = 90 * i * Mathf.Deg2Rad;
					Vector2 point = new Vector2(colBounds.center.x + radius * FastTrig.Cos(angle), colBounds.center.y + radius * FastTrig.Sin(angle));

					angle = (sc.transform.eulerAngles.z) * Mathf.Deg2Rad;
					point = new Vector2(
						(point.x - colBounds.center.x) * FastTrig.Cos(angle) - (point.y - colBounds.center.y) * FastTrig.Sin(angle) + colBounds.center.x,
						(point.x - colBounds.center.x) * FastTrig.Sin(angle) + (point.y - colBounds.center.y) * FastTrig.Cos(angle) + colBounds.center.y);

					colliderPolygonPoints[i] = point;

					count++;
				}
			}

			if (col is CapsuleCollider cc)
			{
				float radius = 0.125f + (cc.radius * localScale.x); // 0.125f = magic number to compensate for inaccurate colliders in ducks
				if (localScale.y > localScale.x && localScale.y > localScale.z)
				{
					radius = 0.125f + (cc.radius * localScale.y);
				}
				if (localScale.z > localScale.x && localScale.z > localScale.y)
				{
					radius = 0.125f + (cc.radius * localScale.z);
				}

				int dir = cc.direction;
				// Six vertices: the first three, at 30, 90 and 150 degrees, shift up by offset and
				// the last three, at 210, 270 and 330, shift down, giving a hexagon stretched to
				// the capsule's length.
				int vertsPerSide = 6; // even number
				if (vertsPerSide % 2 != 0)
				{
					vertsPerSide++;
				}

				int halfSides = vertsPerSide / 2;

				// Half the straight section, (height × scale.y - 2 × radius) / 2, plus spread
				// (0.1). Height 2, scale 1 and radius 0.625 give 0.375 + 0.1 = 0.475.
				float offset = ((cc.height * localScale.y) - (2 * radius)) / 2f + spread;
				float angleIncrement = 360f / vertsPerSide;
				for (int i = 0; i < vertsPerSide; i++)
				{
					float angle = (360f / vertsPerSide * i + angleIncrement / 2f) * Mathf.Deg2Rad;
					Vector2 point = new Vector2(colBounds.center.x + (radius * FastTrig.Cos(angle)), colBounds.center.y + (i < halfSides ? offset : -offset) + radius * FastTrig.Sin(angle));

					// The outline is built along Y. Direction 1 is the Y axis, so it turns only by
					// the Z angle; other directions add 90 degrees.
					if (dir == 1)
					{
						angle = euler.z * Mathf.Deg2Rad;
					}
					else
					{
						angle = (euler.z + 90) * Mathf.Deg2Rad;
					}

					point = new Vector2(
						(point.x - colBounds.center.x) * FastTrig.Cos(angle) - (point.y - colBounds.center.y) * FastTrig.Sin(angle) + colBounds.center.x,
						(point.x - colBounds.center.x) * FastTrig.Sin(angle) + (point.y - colBounds.center.y) * FastTrig.Cos(angle) + colBounds.center.y);

					colliderPolygonPoints[i] = point;

					count++;
				}
			}

			return colliderPolygonPoints;
		}

		/// <summary>
		/// Calculates the surface area and centroid of an arbitrary simple (non-convex & non self-intersecting)
		/// 2D polygon defined by an array of vectors.
		/// https://stackoverflow.com/questions/9815699/how-to-calculate-centroid
		/// </summary>
		/// <param name="polygonVerts">Vertices of the polygon.</param>
		/// <param name="polygonArea">The area of the polygon defined by the provided vertices. Will have a negative value if the polygon is not counter-clockwise.</param>
		/// <returns></returns>
		private Vector2 GetPolygonAreaAndCentroid(Vector2[] polygonVerts, int polygonVerticesCount, out float polygonArea)
		{
			// Shoelace sums: the area is half the sum of the cross terms, and the centroid is
			// their weighted vertex sum over 6·area. The area's sign cancels in the centroid, so
			// either winding gives the right point. The area is then floored at 0, so a clockwise
			// outline yields no buoyancy. A zero area divides by zero; ApplyBuoyancyForces skips a
			// NaN centroid.
			Vector2 ret = new Vector2(0, 0);
			polygonArea = 0;
			for (int i = 0; i < polygonVerticesCount; i++)
			{
				Vector2 V1 = polygonVerts[i];
				Vector2 V2 = i + 1 < polygonVerticesCount ? polygonVerts[i + 1] : polygonVerts[0];

				float S = V1.x * V2.y - V1.y * V2.x;
				float area = 0.5f * S;
				polygonArea += area;

				float tmpX = (V1.x + V2.x) * S;
				float tmpY = (V1.y + V2.y) * S;
				ret += new Vector2(tmpX, tmpY);
			}
			ret *= 1f / (6f * polygonArea);

			// If the polygon is not ccw the area will be negative, which might be used to identify that it is not ccw
			// Setting area to 0 however is easier for calculations at the cost of potentially needing to know the
			// correct winding for other calculations
			if (polygonArea < 0) polygonArea = 0;

			return ret;
		}

		/// <summary>
		/// Rounds the distance from the left edge in segment widths: with the left edge at 0 and
		/// segments of 0.25, x 1.1 gives 4.4, which rounds to 4. The clamp keeps results in
		/// 0..xSegments.
		/// </summary>
		private int GetClosestWaterPointIndex(float xPos)
		{
			// If xPos is left of the left edge, returns 0
			// If xPos is right of the right edge, returns xSegments
			return Mathf.RoundToInt(Mathf.Clamp(xPos - leftEdgeX, 0f, width) / xSegmentWidth);
		}

		/// <summary>
		/// Calculates the depth of a point below the surface of the water body.
		/// </summary>
		public float GetDepthAtPoint(Vector3 point)
		{
			// Positive above the surface and negative below: a point 0.3 under the surface returns
			// -0.3.
			float y = GetSurfaceYAtXCoordinate(point.x);
			return point.y - y;
		}

		/// <summary>
		/// Calculates the Y coordinate at the surface of the water for a specific point on the X coordinate.
		/// </summary>
		public float GetSurfaceYAtXCoordinate(float x)
		{
			// Takes the neighbour on the other side of x from the nearest point and interpolates
			// linearly. At an end with no such neighbour, it returns the end point's height.
			// Points (1.0, 0.5) and (1.25, 0.6) with x 1.1 give slope 0.4, b 0.1 and y 0.54.
			int closestWaterPointIndex = GetClosestWaterPointIndex(x);
			var closestWaterPoint = waterPoints[Mathf.Clamp(closestWaterPointIndex, 0, waterPoints.Count - 1)];

			// Check if the point is left, right or equals than the closest water point
			WaterPoint wp1;
			WaterPoint wp2;
			if (closestWaterPoint.Position.x < x)
			{
				wp1 = closestWaterPoint;
				wp2 = closestWaterPointIndex + 1 < waterPoints.Count ? waterPoints[closestWaterPointIndex + 1] : wp1;
			}
			else if (closestWaterPoint.Position.x > x)
			{
				wp2 = closestWaterPoint;
				wp1 = closestWaterPointIndex - 1 >= 0 ? waterPoints[closestWaterPointIndex - 1] : wp2;
			}
			else
			{
				wp1 = closestWaterPoint;
				wp2 = closestWaterPoint;
			}

			float y;
			if (wp1 == wp2)
			{
				y = closestWaterPoint.Position.y;
			}
			else
			{
				// solve for an equation (the surface is composed of lines so y=mx+b in this case)

				float slope = (wp2.Position.y - wp1.Position.y) / (wp2.Position.x - wp1.Position.x);
				float b = closestWaterPoint.Position.y - (slope * closestWaterPoint.Position.x);
				y = (slope * x) + b;
			}

			return y;
		}

		/// <summary>
		/// Returns the first registered water whose submerged set, as of its last fixed step, holds
		/// the collider.
		/// </summary>
		public static bool ColliderIsInWater(Collider col, out Water water)
		{
			for (int i = 0; i < WatersInScene.Count; i++)
			{
				var c = WatersInScene[i];
				if (c.submersedColliders.Contains(col))
				{
					water = c;
					return true;
				}
			}

			water = null;
			return false;
		}

		/// <summary>
		/// Tests strictly against each water's edges, bottom and highest wave point; the first
		/// match in registry order wins, and null means no match.
		/// </summary>
		public static Water GetWaterAtPoint(Vector3 point)
		{
			for (int i = 0; i < WatersInScene.Count; i++)
			{
				var wtr = WatersInScene[i];
				if (point.x > wtr.leftEdgeX && point.x < wtr.rightEdgeX &&
					point.y < wtr.highestWavePoint && point.y > wtr.bottomEdgeY)
				{
					return wtr;
				}
			}
			return null;
		}

		/// <summary>
		/// Maps each Water's own colliders, its trigger and walls, back to it; filled in Awake and
		/// cleared in OnDestroy.
		/// </summary>
		private static Dictionary<Collider, Water> colliderWaterLookup = new Dictionary<Collider, Water>();
		public static Water GetWaterFromCollider(Collider c)
		{
			if (!colliderWaterLookup.ContainsKey(c))
			{
				return null;
			}

			return colliderWaterLookup[c];
		}
	}
}
