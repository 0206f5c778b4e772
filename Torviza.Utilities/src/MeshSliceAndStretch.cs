/*
 * Makes a stretchable copy of a source mesh: vertices in a slab at each end of every axis move
 * outward together while the middle stays put, so only the middle lengthens. Regenerate does the
 * work and is reached from the Size setter, the context menu or the regenerateNow toggle; it
 * replaces the previous clone and feeds it to the MeshFilter and optionally a MeshCollider.
 * GetSliceVolume builds the slabs for both Regenerate and the gizmos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Utilities
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class MeshSliceAndStretch : MonoBehaviour
	{
		/// <summary>
		/// Setting it regenerates at once, and Regenerate may clamp the stored value, so reading
		/// Size back can differ from what was set.
		/// </summary>
		public Vector3 Size
        {
			get { return stretchedSize; }
			set
            {
				stretchedSize = value;
				Regenerate();
            }
        }

		[Header("Mesh")]
		[SerializeField]
		private Mesh sourceMesh;

		/// <summary>
		/// Offset of the X slice planes from the bounds faces; negative moves both inward, so -0.1
		/// cuts 0.1 in from each face.
		/// </summary>
		[Header("Slices")]
		[SerializeField]
		private float slicePlaneX = -0.1f;
		[SerializeField]
		private float slicePlaneY = -0.1f;
		[SerializeField]
		private float slicePlaneZ = -0.1f;
		/// <summary>
		/// Pads the slabs on their outer sides so vertices on the mesh's bounding faces still count
		/// as inside.
		/// </summary>
		[SerializeField]
		[Range(0, 0.1f)]
		private float sliceVolumeExtra = 0.05f;
		[SerializeField]
		private bool drawSliceX = true;
		[SerializeField]
		private bool drawSliceY = true;
		[SerializeField]
		private bool drawSliceZ = true;

		/// <summary>
		/// When off, Regenerate still clones, clamps Size and assigns the clone but moves no
		/// vertices.
		/// </summary>
		[Header("Stretching")]
		[SerializeField]
		private bool applyStretch = true;
		/// <summary>
		/// When off, X is left unmoved and stretchedSize.x is set to 0 on the next Regenerate.
		/// </summary>
		[SerializeField]
		private bool applyStretchX = true;
		[SerializeField]
		private bool applyStretchY = true;
		[SerializeField]
		private bool applyStretchZ = true;
		[SerializeField]
		private Vector3 stretchedSize = Vector3.one;

		[Header("Mesh collider")]
		[SerializeField]
		private MeshCollider updateMeshCollider;

		// Internal

		[SerializeField]
		[HideInInspector]
		private Mesh sourceMeshClone;
		[SerializeField]
		[HideInInspector]
		private Bounds sv_x_pos;
		[SerializeField]
		[HideInInspector]
		private Bounds sv_x_neg;
		[SerializeField]
		[HideInInspector]
		private Bounds sv_y_pos;
		[SerializeField]
		[HideInInspector]
		private Bounds sv_y_neg;
		[SerializeField]
		[HideInInspector]
		private Bounds sv_z_pos;
		[SerializeField]
		[HideInInspector]
		private Bounds sv_z_neg;

		[SerializeField]
		[HideInInspector]
		private List<Vector3> meshVerts;

		/// <summary>
		/// Works as an inspector button: ticking it triggers one Regenerate from OnValidate, which
		/// clears it first.
		/// </summary>
		[Header("Regenerate")]
		[SerializeField]
		private bool regenerateNow;
		private const float SplicePlaneGizmoThickness = 0.001f;
        private enum SlicePlaneAxis
        {
            X,
            Y,
            Z
        }

        /// <summary>
        /// Draws each enabled axis's two slice planes as thin boxes and a cyan box of the padded
        /// bounds. It reads the clone's current bounds, so after a stretch the planes sit relative
        /// to the stretched mesh, not the source.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (sourceMeshClone == null)
            {
                return;
            }

            var gizmoMatrix = Gizmos.matrix;
            // Lets mesh-space bounds be drawn in the object's local space; the saved matrix is
            // restored at the end.
            Gizmos.matrix = transform.localToWorldMatrix;

            var meshVolume = sourceMeshClone.bounds;

            if (drawSliceX)
            {
                var splicePlane_pos = GetSliceVolume(meshVolume, SlicePlaneAxis.X, true, slicePlaneX);
                var splicePlane_neg = GetSliceVolume(meshVolume, SlicePlaneAxis.X, false, slicePlaneX);

                Gizmos.color = Color.red;
                // Each plane is drawn at the inner face of its slab: the positive slab's min, the
                // negative slab's max.
                Gizmos.DrawCube(new Vector3(splicePlane_pos.min.x, splicePlane_pos.center.y, splicePlane_pos.center.z), new Vector3(SplicePlaneGizmoThickness, splicePlane_pos.size.y, splicePlane_pos.size.z));
                Gizmos.DrawCube(new Vector3(splicePlane_neg.max.x, splicePlane_neg.center.y, splicePlane_neg.center.z), new Vector3(SplicePlaneGizmoThickness, splicePlane_neg.size.y, splicePlane_neg.size.z));
            }

            if (drawSliceY)
            {
                var splicePlane_pos = GetSliceVolume(meshVolume, SlicePlaneAxis.Y, true, slicePlaneY);
                var splicePlane_neg = GetSliceVolume(meshVolume, SlicePlaneAxis.Y, false, slicePlaneY);

                Gizmos.color = Color.green;
                Gizmos.DrawCube(new Vector3(splicePlane_pos.center.x, splicePlane_pos.min.y, splicePlane_pos.center.z), new Vector3(splicePlane_pos.size.x, SplicePlaneGizmoThickness, splicePlane_pos.size.z));
                Gizmos.DrawCube(new Vector3(splicePlane_neg.center.x, splicePlane_neg.max.y, splicePlane_neg.center.z), new Vector3(splicePlane_neg.size.x, SplicePlaneGizmoThickness, splicePlane_neg.size.z));
            }

            if (drawSliceZ)
            {
                var splicePlane_pos = GetSliceVolume(meshVolume, SlicePlaneAxis.Z, true, slicePlaneZ);
                var splicePlane_neg = GetSliceVolume(meshVolume, SlicePlaneAxis.Z, false, slicePlaneZ);

                Gizmos.color = Color.blue;
                Gizmos.DrawCube(new Vector3(splicePlane_pos.center.x, splicePlane_pos.center.y, splicePlane_pos.min.z), new Vector3(splicePlane_pos.size.x, splicePlane_pos.size.y, SplicePlaneGizmoThickness));
                Gizmos.DrawCube(new Vector3(splicePlane_neg.center.x, splicePlane_neg.center.y, splicePlane_neg.max.z), new Vector3(splicePlane_pos.size.x, splicePlane_pos.size.y, SplicePlaneGizmoThickness));
            }

            if (drawSliceX || drawSliceY || drawSliceZ)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireCube(meshVolume.center, meshVolume.size + 2 * sliceVolumeExtra * Vector3.one);
            }

            Gizmos.matrix = gizmoMatrix;
        }

        /// <summary>
        /// This function is called when the script is loaded or a value is changed in the inspector (Called in the editor only).
        /// </summary>
        void OnValidate()
        {
            if (!regenerateNow)
            {
                return;
            }

            regenerateNow = false;
            Regenerate();
        }

        /// <summary>
        /// Returns the slab between one slice plane and the outer face of meshVolume, padded by
        /// sliceVolumeExtra everywhere but the plane. On X with bounds -0.5 to 0.5, offset -0.1 and
        /// padding 0.05, the positive slab spans 0.4 to 0.55 and the negative -0.55 to -0.4.
        /// </summary>
        private Bounds GetSliceVolume(Bounds meshVolume, SlicePlaneAxis axis, bool positiveAxis, float planeOffset)
        {
            var slice = new Bounds();

            switch (axis)
            {
                case SlicePlaneAxis.X:
                    {
                        if (positiveAxis)
                        {
                            slice.min = new Vector3(meshVolume.max.x + planeOffset, meshVolume.min.y - sliceVolumeExtra, meshVolume.min.z - sliceVolumeExtra);
                            slice.max = meshVolume.max + sliceVolumeExtra * Vector3.one;
                        }
                        else
                        {
                            slice.min = meshVolume.min - sliceVolumeExtra * Vector3.one;
                            slice.max = new Vector3(meshVolume.min.x - planeOffset, meshVolume.max.y + sliceVolumeExtra, meshVolume.max.z + sliceVolumeExtra);
                        }
                    }
                    break;
                case SlicePlaneAxis.Y:
                    {
                        if (positiveAxis)
                        {
                            slice.min = new Vector3(meshVolume.min.x - sliceVolumeExtra, meshVolume.max.y + planeOffset, meshVolume.min.z - sliceVolumeExtra);
                            slice.max = meshVolume.max + sliceVolumeExtra * Vector3.one;
                        }
                        else
                        {
                            slice.min = meshVolume.min - sliceVolumeExtra * Vector3.one;
                            slice.max = new Vector3(meshVolume.max.x + sliceVolumeExtra, meshVolume.min.y - planeOffset, meshVolume.max.z + sliceVolumeExtra);
                        }
                    }
                    break;
                case SlicePlaneAxis.Z:
                    {
                        if (positiveAxis)
                        {
                            slice.min = new Vector3(meshVolume.min.x - sliceVolumeExtra, meshVolume.min.y - sliceVolumeExtra, meshVolume.max.z + planeOffset);
                            slice.max = meshVolume.max + sliceVolumeExtra * Vector3.one;
                        }
                        else
                        {
                            slice.min = meshVolume.min - sliceVolumeExtra * Vector3.one;
                            slice.max = new Vector3(meshVolume.max.x + sliceVolumeExtra, meshVolume.max.y + sliceVolumeExtra, meshVolume.min.z - planeOffset);
                        }
                    }
                    break;
            }

            return slice;
        }

		/// <summary>
		/// The clamp runs before the null check, so Size is adjusted even without a source mesh.
		/// </summary>
		[ContextMenu("Regenerate")]
		private void Regenerate()
        {
			// Enabled axes are held at no less than twice the offset's magnitude. With slicePlaneX
			// -0.1 the floor is 0.2, which brings both moved X planes to the centre (0.5 * 0.2 -
			// 0.1 = 0) for bounds centred on the origin, so the end slabs meet rather than cross.
			stretchedSize = new Vector3(
				applyStretchX ? Math.Clamp(stretchedSize.x, 2 * Mathf.Abs(slicePlaneX), float.MaxValue) : 0,
				applyStretchY ? Math.Clamp(stretchedSize.y, 2 * Mathf.Abs(slicePlaneY), float.MaxValue) : 0,
				applyStretchZ ? Math.Clamp(stretchedSize.z, 2 * Mathf.Abs(slicePlaneZ), float.MaxValue) : 0
			);

			if (sourceMesh == null)
			{
				return;
			}

			var mf = GetComponent<MeshFilter>();

			// The old clone is destroyed before being replaced; Destroy is only allowed in play
			// mode, so edit mode uses DestroyImmediate.
			if (sourceMeshClone != null)
			{
				if (Application.isPlaying)
				{
					Destroy(sourceMeshClone);
				}
				else
				{
					DestroyImmediate(sourceMeshClone);
				}
			}

			sourceMeshClone = Mesh.Instantiate(sourceMesh);
			// Source name, this type's name and the current UTC file time give each clone a
			// distinct name.
			sourceMeshClone.name = string.Format("{0} ({1} - {2})", sourceMesh.name, nameof(MeshSliceAndStretch), DateTime.UtcNow.ToFileTimeUtc());

			if (applyStretch)
			{
				// Bounds of the fresh unstretched copy, so each regeneration measures the source
				// shape, not the previous result.
				var meshBounds = sourceMeshClone.bounds;

				sv_x_pos = GetSliceVolume(meshBounds, SlicePlaneAxis.X, true, slicePlaneX);
				sv_x_neg = GetSliceVolume(meshBounds, SlicePlaneAxis.X, false, slicePlaneX);
				sv_y_pos = GetSliceVolume(meshBounds, SlicePlaneAxis.Y, true, slicePlaneY);
				sv_y_neg = GetSliceVolume(meshBounds, SlicePlaneAxis.Y, false, slicePlaneY);
				sv_z_pos = GetSliceVolume(meshBounds, SlicePlaneAxis.Z, true, slicePlaneZ);
				sv_z_neg = GetSliceVolume(meshBounds, SlicePlaneAxis.Z, false, slicePlaneZ);

				meshVerts = new List<Vector3>();
				sourceMeshClone.GetVertices(meshVerts);

				// Distance from the bounds centre to each plane: extent 0.5 with offset -0.1 gives
				// 0.4.
				Vector3 meshExtents = new Vector3(meshBounds.extents.x + slicePlaneX, meshBounds.extents.y + slicePlaneY, meshBounds.extents.z + slicePlaneZ);
				for (int vert = 0; vert < meshVerts.Count; vert++)
				{
					var meshVert = meshVerts[vert];
					var newMeshVert = meshVert;

					if (applyStretchX)
					{
						// The net move is 0.5 * stretchedSize.x - extents.x: extent 0.5 and size 2
						// shift both ends 0.5 outward, width 1 becoming 2. Tests use the original
						// vertex, so a corner moves on every axis, and one inside both X slabs
						// gets opposite shifts that cancel.
						if (sv_x_pos.Contains(meshVert))
						{
							newMeshVert.x -= meshExtents.x;
							newMeshVert.x += 0.5f * stretchedSize.x + slicePlaneX;
						}
						if (sv_x_neg.Contains(meshVert))
						{
							newMeshVert.x += meshExtents.x;
							newMeshVert.x -= 0.5f * stretchedSize.x + slicePlaneX ;
						}
					}

					if (applyStretchY)
					{
						if (sv_y_pos.Contains(meshVert))
						{
							newMeshVert.y -= meshExtents.y;
							newMeshVert.y += 0.5f * stretchedSize.y + slicePlaneY;
						}
						if (sv_y_neg.Contains(meshVert))
						{
							newMeshVert.y += meshExtents.y;
							newMeshVert.y -= 0.5f * stretchedSize.y + slicePlaneY;
						}
					}

					if (applyStretchZ)
					{
						if (sv_z_pos.Contains(meshVert))
						{
							newMeshVert.z -= meshExtents.z;
							newMeshVert.z += 0.5f * stretchedSize.z + slicePlaneZ;
						}
						if (sv_z_neg.Contains(meshVert))
						{
							newMeshVert.z += meshExtents.z;
							newMeshVert.z -= 0.5f * stretchedSize.z + slicePlaneZ;
						}
					}

					meshVerts[vert] = newMeshVert;
				}

				// Starts from the first vertex so the origin is not forced into the box; this
				// needs at least one vertex.
				var vertBounds = new Bounds(meshVerts[0], Vector3.zero);
				for(int vert = 0; vert < meshVerts.Count; vert++)
                {
					vertBounds.Encapsulate(meshVerts[vert]);
				}

				// The world round trip yields minus the bounds centre in local space, so the loop
				// moves the stretched mesh's centre onto the pivot.
				var offsetInWorld = transform.position - transform.TransformPoint(vertBounds.center);
				var offsetInLocal = transform.InverseTransformVector(offsetInWorld);
				for (int vert = 0; vert < meshVerts.Count; vert++)
				{
					meshVerts[vert] += offsetInLocal;
				}

				sourceMeshClone.SetVertices(meshVerts);
			}

			// Runs whether or not stretching happened, so the assigned mesh's bounds match its
			// vertices.
			sourceMeshClone.RecalculateBounds();
			mf.sharedMesh = sourceMeshClone;

			if (updateMeshCollider != null)
			{
				updateMeshCollider.sharedMesh = mf.sharedMesh;
			}
		}
	}
}
