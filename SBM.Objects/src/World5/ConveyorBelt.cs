/*
 * Drives a looping conveyor belt built from a skinned mesh and a child spline. In the editor,
 * ticking regenerateNow moves the right handle to match length, rebuilds the belt UVs by real
 * distance, refreshes both colliders and reshapes the spline into a closed loop. At runtime Awake
 * registers the belt in static lists and hooks its collider into Physics.ContactModifyEvent, so
 * contacts get a target velocity along the surface. Start samples the spline into a lookup table,
 * FixedUpdate uses that table to carry players' grab points around the loop, and LateUpdate
 * scrolls the texture and turns the cogs.
 */
using UnityEngine;
using SplineMesh;
using System.Collections.Generic;
using System.Linq;

namespace SBM.Objects.World5
{
    public class ConveyorBelt : MonoBehaviour
    {
        /// <summary>
        /// Cached shader property ID, so LateUpdate does not look the texture name up by string
        /// every frame.
        /// </summary>
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        [Header("Config")]
        [SerializeField] private float length = 3f;
        [SerializeField] private float speed = 1f;
        /// <summary>
        /// Converts speed into cog spin: LateUpdate turns each cog by -speed × this × deltaTime
        /// degrees around local Z.
        /// </summary>
        [SerializeField] private float cogRotationSpeedFactor;
        [SerializeField] private float textureScrollSpeedFactor = 1f;
        /// <summary>
        /// A grab on the belt is broken once the player's grab-joint force reaches this value
        /// (&gt;=), checked every FixedUpdate.
        /// </summary>
        [SerializeField] private float grabJointBreakForce;
        
        
        [Header("Debug")]
        [SerializeField] private bool debugDraw;
        
        [Header("Components")]
        [SerializeField] private Transform LeftHandle = null;
        [SerializeField] private Transform RightHandle = null;
        [SerializeField] private Transform LeftCog = null;
        [SerializeField] private Transform RightCog = null;
        [SerializeField] private SkinnedMeshRenderer meshRenderer = null;
        [SerializeField] private SkinnedMeshRenderer sideMeshRenderer = null;
        [SerializeField] private Mesh defaultMesh = null;
        [SerializeField] private MeshCollider meshCollider = null;
        [SerializeField] private MeshCollider sideMeshCollider = null;
        
        [Header("Regenerate")]
        [SerializeField] private bool regenerateNow = false;
        
        /// <summary>
        /// Instance ID of meshCollider, used to pick this belt's pairs out of the scene-wide
        /// contact callback and stored in conveyorBeltMeshColliderIDs.
        /// </summary>
        private int meshColliderID;
        /// <summary>
        /// The contact callback reads this cache instead of the transform; FixedUpdate refreshes it
        /// every step, so a moving belt stays current.
        /// </summary>
        private Vector3 tForward; //ccTransformForward
        
        /// <summary>
        /// One texture tile per 4 units of belt path along V; RegenerateMesh then rounds the tile
        /// count to the nearest half.
        /// </summary>
        private const float TextureTilePerBeltLength = 0.25f;
        /// <summary>
        /// FixedUpdate leaves grabs alone when they are farther than this from the nearest spline
        /// sample; this also sets the length of the debug normal ray.
        /// </summary>
        private const float grabPointMaxDistanceFromSpline = 0.1f;
        /// <summary>
        /// How far each node's direction handle sits ahead along X (top nodes) or behind along X
        /// (bottom nodes), which shapes the ends of the loop.
        /// </summary>
        private const float splineEccentricity = 0.66f;
        
        private Spline spline;
        /// <summary>
        /// World-space samples taken every 0.02 units along the spline in Start and searched
        /// linearly by GetSplineDataAtPointInSpace.
        /// </summary>
        private List<SplineData> splineData;
        
        /// <summary>
        /// Shared by all belts: Awake adds entries and OnDestroy removes them, and the static
        /// queries below read them.
        /// </summary>
        private static List<int> conveyorBeltMeshColliderIDs = new List<int>();
        private static List<ConveyorBelt> conveyorBeltsInScene = new List<ConveyorBelt>();
        
        public static int CountInScene => conveyorBeltsInScene.Count;
        
        /// <summary>
        /// Lays out the render mesh UVs so the texture follows the belt's real, deformed length,
        /// then refreshes both colliders from baked meshes. It pairs vertices into rows by sorting
        /// their original UVs and advances V between rows by world distance. The totals are then
        /// normalised and scaled to a tile count rounded to the nearest half.
        /// </summary>
        private void RegenerateMesh()
        {
            //Set mesh to BeltBase
            Mesh mesh = Instantiate(defaultMesh);
            // A fresh copy for each regeneration keeps edits off the defaultMesh asset; the UTC
            // file-time suffix gives each copy a distinct name.
            mesh.name = $"{meshRenderer.name} ({System.DateTime.UtcNow.ToFileTimeUtc()})";
            meshRenderer.sharedMesh = mesh;

            //Reset mesh local bounds to prevent culling after regeneration
            meshRenderer.ResetLocalBounds();

            //Bake mesh to generate vertices
            Mesh bakedMesh = new Mesh() { name = $"{meshRenderer.name} ({System.DateTime.UtcNow.ToFileTimeUtc()})" };
            // Baking snapshots the current skinned pose, so the positions read below are the
            // deformed ones. The baked vertex order matches sharedMesh, which lets UVs be written
            // back to it by index.
            meshRenderer.BakeMesh(bakedMesh);

            //Get UVs
            List<Vector2> UVs = new List<Vector2>();
            bakedMesh.GetUVs(0, UVs);

            //Round all UVs
            List<VertUVData> vertUVs = new List<VertUVData>();
            for (int i = 0; i < UVs.Count; i++)
            {
                Vector2 UV = UVs[i];
                // Rounding to four decimals makes UVs that differ only by float noise equal
                // (0.49999 and 0.5 both become 0.5), so the following sort by V, then U groups
                // each row cleanly.
                UV.x = Mathf.Round(UV.x * 10000f) * 0.0001f;
                UV.y = Mathf.Round(UV.y * 10000f) * 0.0001f;
                vertUVs.Add(new VertUVData() { index = i, uv = UV });
            }

            //Order UVs
            vertUVs = vertUVs.OrderBy(vd => vd.uv.y).ThenBy(vd => vd.uv.x).ToList();

            //Evaluate UV offsets
            float offsetX = 0;
            float offsetY = 0;
            // Steps one row (two vertices) at a time and reads the next row through i+2 and i+3.
            // Each quad gets a rectangle of UVs in world units: width is the distance from vertex
            // 1 to vertex 2, height is the distance from vertex 1 to vertex 3. offsetY
            // accumulates, so V grows with distance along the belt, while offsetX stays 0.
            for (int i = 0; i + 2 < vertUVs.Count; i += 2)
            {
                VertUVData vertUV1 = vertUVs[i];
                VertUVData vertUV2 = vertUVs[i + 1];
                VertUVData vertUV3 = vertUVs[i + 2];
                VertUVData vertUV4 = vertUVs[i + 3];

                Vector3 vertPos1o = bakedMesh.vertices[vertUV1.index];
                Vector3 vertPos2o = bakedMesh.vertices[vertUV2.index];
                Vector3 vertPos3o = bakedMesh.vertices[vertUV3.index];
                Vector3 vertPos4o = bakedMesh.vertices[vertUV4.index];

                float hypo = Vector3.Distance(vertPos1o, vertPos3o);
                float dist = Vector3.Distance(vertPos1o, vertPos2o);

                vertUV1.uv = new Vector2(offsetX, offsetY);
                vertUV2.uv = new Vector2(offsetX + dist, offsetY);
                vertUV3.uv = new Vector2(offsetX, offsetY + hypo);
                vertUV4.uv = new Vector2(offsetX + dist, offsetY + hypo);
                
                vertUVs[i] = vertUV1;
                vertUVs[i + 1] = vertUV2;
                vertUVs[i + 2] = vertUV3;
                vertUVs[i + 3] = vertUV4;

                offsetY += hypo;
            }


            //Calculate UV scale
            float scaleY = (float)System.Math.Round((double)(offsetY * TextureTilePerBeltLength * 2f), System.MidpointRounding.AwayFromZero) / 2f;
            // scaleY rounds the tile count to the nearest half. For example, offsetY 7.3 gives 7.3
            // × 0.25 × 2 = 3.65, which rounds to 4 and halves to 2 tiles. Dividing by these maxima
            // below maps U and V into 0..1 before that scale is applied.
            float maxX = vertUVs.Max(vd => vd.uv.x);
            float maxY = vertUVs.Max(vd => vd.uv.y);

            //Scale UVs
            for (int i = 0; i < vertUVs.Count; i++)
            {
                VertUVData vertUV = vertUVs[i];
                vertUV.uv.x /= maxX;
                vertUV.uv.y /= maxY;

                // A reversed belt flips V, because LateUpdate always scrolls the same way in UV
                // space; this flip is what makes the texture appear to run backwards.
                if (speed < 0) {
                    vertUV.uv.y = 1 - vertUV.uv.y;
                } 

                vertUV.uv.y *= scaleY;

                vertUVs[i] = vertUV;
            }

            //set vertex UVs in original order
            for (int i = 0; i < vertUVs.Count; i++)
            {
                VertUVData vertUV = vertUVs[i];
                // VertUVData.index puts each UV back in its vertex's original slot, undoing the
                // sort.
                UVs[vertUV.index] = vertUV.uv;
            }
            // The UVs go on the instantiated render mesh; bakedMesh is only used for the collider.
            meshRenderer.sharedMesh.SetUVs(0, UVs);

            //Update collision
            meshCollider.sharedMesh = null;
            // Collision uses the baked pose, so the collider matches the rendered belt shape.
            meshCollider.sharedMesh = bakedMesh;
            
            //Generate Side Mesh
            Mesh sideBakedMesh = new Mesh() { name = $"{sideMeshRenderer.name} ({System.DateTime.UtcNow.ToFileTimeUtc()})" };
            // The side mesh keeps its UVs and is baked only to give its collider the current
            // shape.
            sideMeshRenderer.BakeMesh(sideBakedMesh);
            
            sideMeshCollider.sharedMesh = null;
            sideMeshCollider.sharedMesh = sideBakedMesh;
        }

        /// <summary>
        /// Works as an inspector button: the flag is cleared at once, so each tick runs one
        /// regeneration. RightHandle is placed length units along local X from LeftHandle before
        /// baking, and the spline is then reshaped to the same length.
        /// </summary>
        private void OnValidate()
        {
            if (!regenerateNow) { return; }
            regenerateNow = false;

            RightHandle.localPosition = LeftHandle.localPosition + new Vector3(length, 0, 0);

            RegenerateMesh();
            RecalculateSplinePoints();
        }

        private void Awake()
        {
            conveyorBeltsInScene.Add(this);
            
            // Debug rays are drawn only in the editor.
            if (!Application.isEditor)
            {
                debugDraw = false;
            }
            
            spline = GetComponentInChildren<Spline>();
            meshColliderID = meshCollider.GetInstanceID();
            tForward = transform.forward;

            conveyorBeltMeshColliderIDs.Add(meshColliderID);
            // Without this flag, the collider's contacts would not be passed to
            // Physics.ContactModifyEvent.
            meshCollider.hasModifiableContacts = true;

            // This runs before Start samples the spline, so splineData reflects the rebuilt loop.
            RecalculateSplinePoints();
            // The event is global: every belt's handler sees every modifiable contact in the scene
            // and filters by its own collider ID.
            Physics.ContactModifyEvent += OnPhysicsContactModifyEvent;
        }

        private void OnDestroy()
        {
            // Undoes each registration made in Awake, so the static lists and the event keep no
            // destroyed belt.
            conveyorBeltMeshColliderIDs.Remove(meshColliderID);
            Physics.ContactModifyEvent -= OnPhysicsContactModifyEvent;
            conveyorBeltsInScene.Remove(this);
        }

        private void Start()
        {
            splineData = new List<SplineData>();
            // Samples every 0.02 units; a spline 4.2 long yields about 210 entries. This spacing
            // limits how precisely a point in space can be located on the spline.
            for (float distance = 0; distance < spline.Length; distance += 0.02f)
            {
                SplineData newSplineData = GetSplineDataAtPointAlongSpline(distance);
                splineData.Add(newSplineData);
            }
        }

        private void FixedUpdate()
        {
            tForward = transform.forward;
            
            // Every belt checks every player; the distance test below stops a belt from moving
            // grabs that are on something else.
            int playerCount = SBM.Shared.Player.Count;
            for (int i = 0; i < playerCount; i++)
            {
                SBM.Shared.Player player = SBM.Shared.Player.GetByIndex(i);

                Rigidbody grabbedRigidbody;
                // Runs only when the player is grabbing and GetGrabbedRigidbody reports no
                // rigidbody.
                if (player.Arms.IsGrabbingAnything() && !player.Arms.GetGrabbedRigidbody(out grabbedRigidbody))
                {
                    Vector3 grabPoint = player.Arms.GetGrabPoint();

                    //Check if grab is too far from spline
                    SplineData grabPointSplineData = GetSplineDataAtPointInSpace(grabPoint);
                    if (Vector3.Distance(grabPoint, grabPointSplineData.Point) > grabPointMaxDistanceFromSpline) { continue; }

                    //Check if grabbed object broke the spring
                    if (player.Arms.ForceOnGrabJoint >= grabJointBreakForce)
                    {
                        // A grab whose joint force has reached grabJointBreakForce is dropped
                        // before any move, instead of being dragged further.
                        player.Arms.BreakGrab("Conveyor belt grabJoint break-force exceeded!");
                        continue;
                    }

                    //Slide grabPoint along spline, with spline rotation
                    float distance = Mathf.Repeat(grabPointSplineData.Distance + speed * Time.fixedDeltaTime, spline.Length);
                    // Mathf.Repeat wraps the distance around the closed loop. For example, 4.19 +
                    // 1 × 0.02 on a loop 4.2 long gives 0.01; with negative speed, -0.01 wraps to
                    // 4.19.
                    SplineData newSplineData = GetSplineDataAtPointAlongSpline(distance);
                    player.Arms.SetGrabPoint(newSplineData.Point);
                }
            }
        }

        private void LateUpdate()
        {
            //Animate
            Vector2 textureOffset = meshRenderer.material.GetTextureOffset(MainTex);
            Vector2 rotationOffset = new Vector2(0, -speed * textureScrollSpeedFactor * Time.deltaTime);
            
            // This flip makes the V step -|speed| × factor × deltaTime in every case; speed -1
            // gives +dt, then -dt. The visible reversal comes from the V flip in RegenerateMesh.
            if (speed < 0) { rotationOffset.y *= -1; }
            
            meshRenderer.material.SetTextureOffset(MainTex, textureOffset + rotationOffset);

            // Unlike the texture scroll, the cog spin reverses with the sign of speed.
            float cogRotation = -speed * cogRotationSpeedFactor * Time.deltaTime;
            LeftCog.transform.localEulerAngles += new Vector3(0, 0, cogRotation);
            RightCog.transform.localEulerAngles += new Vector3(0, 0, cogRotation);
        }

        /// <summary>
        /// Gives every contact on this belt's collider a target velocity along the surface, so the
        /// solver moves touching bodies as if the belt were running.
        /// </summary>
        private void OnPhysicsContactModifyEvent(PhysicsScene physicsScene, Unity.Collections.NativeArray<ModifiableContactPair> contactPairs)
        {
            for (int i = 0; i < contactPairs.Length; i++)
            {
                ModifiableContactPair contactPair = contactPairs[i];
                if (contactPair.colliderInstanceID == meshColliderID || contactPair.otherColliderInstanceID == meshColliderID)
                {
                    for (int j = 0; j < contactPair.contactCount; j++)
                    {
                        Vector3 contactPoint = contactPair.GetPoint(j);
                        Vector3 contactNormal = contactPair.GetNormal(j);
                        Vector3 contactTargetVelocity = contactPair.GetTargetVelocity(j);

                        // The cross product of the forward axis and the contact normal lies along
                        // the surface. Forward (0,0,1) with normal (0,1,0) gives (-1,0,0), so
                        // (speed,0,0) is added; a downward normal gives the opposite direction,
                        // matching the return run.
                        Vector3 curveNormal = Vector3.Cross(tForward, contactNormal);
                        contactTargetVelocity += curveNormal * -speed;
                        contactPair.SetTargetVelocity(j, contactTargetVelocity);

                        if (debugDraw)
                        {
                            Debug.DrawRay(contactPoint, contactNormal * grabPointMaxDistanceFromSpline, Color.magenta, 5);
                            // The target-velocity ray is scaled by 0.01 to keep it short; both
                            // rays stay visible for 5 seconds.
                            Debug.DrawRay(contactPoint, contactTargetVelocity * 0.01f, Color.cyan, 5);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces the child spline into a closed loop of five nodes and lays out the first four at
        /// heights ±0.5. With length 3, the top runs from x 0.5 to 2.5 at y 0.5 and the bottom
        /// returns from 2.5 to 0.5 at y -0.5. The method fetches the spline itself because
        /// OnValidate can call it before Awake has cached one.
        /// </summary>
        private void RecalculateSplinePoints()
        {
            spline = GetComponentInChildren<Spline>();
            spline.IsLoop = true;
            List<SplineNode> nodes = spline.nodes;
            
            // Missing nodes are added at the origin and surplus ones are removed from the end.
            while (nodes.Count < 5) { spline.AddNode(new SplineNode(Vector3.zero, Vector3.zero)); }
            while (nodes.Count > 5) { spline.RemoveNode(nodes.Last()); }
            
            //Top-first
            nodes[0].Position = new Vector3(0.5f, 0.5f, 0);
            nodes[0].Direction = new Vector3(nodes[0].Position.x + splineEccentricity, 0.5f, 0);
            nodes[0].Up = Vector3.up;
            nodes[0].Scale = Vector2.one;
            nodes[0].Roll = 0;
            
            //Top
            nodes[1].Position = new Vector3(length - 0.5f, 0.5f, 0);
            nodes[1].Direction = new Vector3(nodes[1].Position.x + splineEccentricity, 0.5f, 0);
            nodes[1].Up = Vector3.up;
            nodes[1].Scale = Vector2.one;
            nodes[1].Roll = 0;
            
            //Bottom-first
            nodes[2].Position = new Vector3(length - 0.5f, -0.5f, 0);
            // Bottom nodes flip Up and place their handles toward -X, following the return
            // direction.
            nodes[2].Direction = new Vector3(nodes[2].Position.x - splineEccentricity, -0.5f, 0);
            nodes[2].Up = Vector3.down;
            nodes[2].Scale = Vector2.one;
            nodes[2].Roll = 0;
            
            //Bottom
            nodes[3].Position = new Vector3(0.5f, -0.5f, 0);
            nodes[3].Direction = new Vector3(nodes[3].Position.x - splineEccentricity, -0.5f, 0);
            nodes[3].Up = Vector3.down;
            nodes[3].Scale = Vector2.one;
            nodes[3].Roll = 0;
        }

        /// <summary>
        /// Samples at a path distance and converts the location and tangent to world space; the
        /// normal is kept as sampled. The distance is stored so FixedUpdate can advance from it.
        /// </summary>
        private SplineData GetSplineDataAtPointAlongSpline(float distance)
        {
            CurveSample sample = spline.GetSampleAtDistance(distance);
            return new SplineData()
            {
                Point = transform.TransformPoint(sample.location),
                Tangent = transform.TransformDirection(sample.tangent),
                Normal = sample.normal,
                Distance = distance
            };
        }

        /// <summary>
        /// Linear nearest-sample search over the table built in Start; ties keep the earlier
        /// sample, and the table must already be filled.
        /// </summary>
        private SplineData GetSplineDataAtPointInSpace(Vector3 point)
        {
            SplineData closestSplineData = splineData[0];
            float closestSplineDataDistance = float.MaxValue;

            for (int i = 0; i < splineData.Count; i++)
            {
                float dist = Vector3.Distance(point, splineData[i].Point);
                if (dist >= closestSplineDataDistance) { continue; }
                closestSplineDataDistance = dist;
                closestSplineData = splineData[i];
            }

            return closestSplineData;
        }

        /// <summary>
        /// Returns the world tangent at the nearest sample times speed; tangent (1,0,0) with speed
        /// 2 gives (2,0,0).
        /// </summary>
        public Vector3 GetBeltVelocityAtPoint(Vector3 point)
        {
            SplineData closestSplineData = GetSplineDataAtPointInSpace(point);
            return closestSplineData.Tangent * speed;
        }

        /// <summary>
        /// Lets other code recognise a collider instance ID, for example one taken from contact
        /// data, as a belt surface.
        /// </summary>
        public static bool InstanceIDBelongsToConveyorBelt(int id)
        {
            return conveyorBeltMeshColliderIDs.Contains(id);
        }

        /// <summary>
        /// Returns the first registered belt whose collider's world AABB overlaps bounds. This is
        /// an axis-aligned box test, not an exact shape test.
        /// </summary>
        public static bool ExistsWithinBounds(Bounds bounds, out ConveyorBelt conveyorBelt)
        {
            for (int i = 0; i < conveyorBeltsInScene.Count; i++)
            {
                ConveyorBelt itCb = conveyorBeltsInScene[i];
                if (itCb.meshCollider.bounds.Intersects(bounds))
                {
                    conveyorBelt = itCb;
                    return true;
                }
            }
            conveyorBelt = null;
            return false;
        }

        private struct SplineData
        {
            public Vector3 Point;
            public Vector3 Tangent;
            public Vector3 Normal;
            public float Distance;
        }

        /// <summary>
        /// index holds each vertex's original slot, so RegenerateMesh can write the sorted UVs
        /// back.
        /// </summary>
        [System.Serializable]
        public struct VertUVData
        {
            public int index;
            public Vector2 uv;
        }
    }
}
