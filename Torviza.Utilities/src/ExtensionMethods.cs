/*
 * Stateless helpers for vectors, transforms, lists, components, rigidbodies, animation curves,
 * colours and renderers, mostly as extension methods. The list range and removal overloads loop
 * through AddDistinct or List.Remove. The renderer setters share the cached list refilled by
 * GetMaterials, so a list it returns must be used before the next renderer call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Torviza.Utilities
{
    public static class ExtensionMethods
    {
        #region Shader Property Names

        /// <summary>
        /// Shader property set by SetGlossiness, turned into a property ID on each call.
        /// </summary>
        private const string Glossiness = "_Glossiness";

        #endregion Shader Property Names

        #region Vector2/Vector3

        public static bool ContainsNaN(this Vector3 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
        }

        public static bool ContainsNaN(this Vector2 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y);
        }

        /// <summary>
        /// Clamps each axis in place through the ref receiver. Max is tested before min, so if min
        /// exceeds max the min wins: x = 5 with min 4 and max 2 becomes 2, then 4.
        /// </summary>
        public static void Clamp(this ref Vector3 thisVector3, Vector3 min, Vector3 max)
        {
            if (thisVector3.x > max.x) thisVector3 = new Vector3(max.x, thisVector3.y, thisVector3.z);
            if (thisVector3.x < min.x) thisVector3 = new Vector3(min.x, thisVector3.y, thisVector3.z);
            if (thisVector3.y > max.y) thisVector3 = new Vector3(thisVector3.x, max.y, thisVector3.z);
            if (thisVector3.y < min.y) thisVector3 = new Vector3(thisVector3.x, min.y, thisVector3.z);
            if (thisVector3.z > max.z) thisVector3 = new Vector3(thisVector3.x, thisVector3.y, max.z);
            if (thisVector3.z < min.z) thisVector3 = new Vector3(thisVector3.x, thisVector3.y, min.z);
        }

        #endregion Vector2/Vector3

        #region Transform

        /// <summary>
        /// Zeroes the world position but resets rotation and scale locally, so a child lands at the
        /// world origin rather than at its parent's.
        /// </summary>
        public static void ResetTransformation(this Transform trans)
        {
            trans.position = Vector3.zero;
            trans.localRotation = Quaternion.identity;
            trans.localScale = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// Copies world position and rotation but local scale, so the world scales match only under
        /// equally scaled parents.
        /// </summary>
        public static void CopyTo(this Transform copyFrom, Transform copyTo)
        {
            copyTo.position = copyFrom.position;
            copyTo.rotation = copyFrom.rotation;
            copyTo.localScale = copyFrom.localScale;
        }

        #endregion Transform

        #region Array/List/Dictionary

        /// <summary>
        /// Array.Copy throws if startIndex + length runs past the end of the source.
        /// </summary>
        public static T[] RangeSubset<T>(this T[] array, int startIndex, int length)
        {
            T[] subset = new T[length];
            Array.Copy(array, startIndex, subset, 0, length);
            return subset;
        }

        /// <summary>
        /// In-place Fisher–Yates shuffle: n counts down from Count - 1 and slot n is swapped with a
        /// random k in 0..n, since Range's int max is exclusive. Three items draw k from 0..2, then
        /// from 0..1; lists with fewer than two items are untouched.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static void AddDistinct<T>(this List<T> thisCollection, T item)
        {
            if (!thisCollection.Contains(item))
            {
                thisCollection.Add(item);
            }
        }

        public static void AddRangeDistinct<T>(this List<T> thisCollection, List<T> collection)
        {
            foreach (T item in collection)
            {
                thisCollection.AddDistinct(item);
            }
        }

        public static void AddRangeDistinct<T>(this List<T> thisCollection, T[] collection)
        {
            foreach (T item in collection)
            {
                thisCollection.AddDistinct(item);
            }
        }

        /// <summary>
        /// List.Remove drops only the first match for each item, so duplicates in thisCollection
        /// survive unless the argument repeats them.
        /// </summary>
        public static void RemoveCollection<T>(this List<T> thisCollection, List<T> collection)
        {
            foreach (T item in collection)
            {
                thisCollection.Remove(item);
            }
        }

        public static void RemoveCollection<T>(this List<T> thisCollection, T[] collection)
        {
            foreach (T item in collection)
            {
                thisCollection.Remove(item);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an unvisited entry. Equals(null) also catches
        /// destroyed Unity objects, whose equality reports null while the reference is still set.
        /// </summary>
        public static bool RemoveNull<T>(this List<T> thisList) where T : class
        {
            bool result = false;
            for (int i = thisList.Count - 1; i >= 0; i--)
            {
                if (thisList[i] == null || thisList[i].Equals(null))
                {
                    thisList.RemoveAt(i);
                    result = true;
                }
            }
            return result;
        }

        #endregion Array/List/Dictionary

        #region Component

        /// <summary>
        /// Takes the first exact name match in GetComponentsInChildren order, which includes this
        /// object, or default if none matches. T must be a Component type for the cast that reads
        /// the name.
        /// </summary>
        public static T GetComponentInChildrenWithName<T>(this Component thisComp, string name)
        {
            return thisComp.GetComponentsInChildren<T>().FirstOrDefault(c => ((c as Component).gameObject.name == name));
        }

        #endregion Component

        #region GameObject

        public static void DestroyChildren(this GameObject g, bool destroyImmediate)
        {
            // The children are snapshotted first because destroying them detaches them from the
            // transform being enumerated.
            foreach (var child in g.transform.Cast<Transform>().ToArray())
            {
                if (destroyImmediate)
                {
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
                else
                {
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
        }

        #endregion GameObject

        #region Rigidbody

        /// <summary>
        /// GetComponentsInChildren overwrites the caller's list. Entries whose attachedRigidbody is
        /// not rb, such as colliders under nested rigidbodies, and optionally triggers, are then
        /// removed walking backwards.
        /// </summary>
        public static void GetAttachedColliders(this Rigidbody rb, List<Collider> colliders, bool ignoreTriggers = false, bool includeInactive = false)
        {
            rb.GetComponentsInChildren(includeInactive, colliders);
            for (int i = colliders.Count - 1; i >= 0; i--)
            {
                Collider col = colliders[i];
                if (col.attachedRigidbody != rb || (ignoreTriggers && col.isTrigger))
                {
                    colliders.RemoveAt(i);
                }
            }
        }

        #endregion Rigidbody

        #region AnimationCurve

        /// <summary>
        /// Keys are kept sorted by time, so the last key's time is the curve's end; an empty curve
        /// gives 0.
        /// </summary>
        public static float Duration(this AnimationCurve curve)
        {
            if (curve.length > 0)
            {
                return curve[curve.length - 1].time;
            }
            return 0f;
        }

        /// <summary>
        /// With keys ending at 1, time 2.5 becomes 0.5. C# % keeps the dividend's sign, so negative
        /// times stay negative.
        /// </summary>
        public static float EvaluateLooped(this AnimationCurve curve, float time)
        {
            float duration = curve.Duration();
            float effectiveTime = time % duration;
            return curve.Evaluate(effectiveTime);
        }

        public static float StartValue(this AnimationCurve curve)
        {
            if (curve.length > 0)
            {
                return curve[0].value;
            }
            return 0f;
        }

        public static float EndValue(this AnimationCurve curve)
        {
            if (curve.length > 0)
            {
                return curve[curve.length - 1].value;
            }
            return 0f;
        }

        #endregion AnimationCurve

        #region Color

        /// <summary>
        /// Scales 0–255 channels to 0–1: 255, 128, 0, 255 gives about 1, 0.502, 0, 1.
        /// </summary>
        public static Color ColorFromRGB(float r_255, float g_255, float b_255, float a_255)
        {
            return new Color(r_255 / 255, g_255 / 255, b_255 / 255, a_255 / 255);
        }

        /// <summary>
        /// Reads four hex pairs as RRGGBBAA with no prefix: "FF8000FF" gives 1, 128/255, 0, 1. A
        /// six-digit code makes Substring(6, 2) throw, and a non-hex pair makes int.Parse throw.
        /// </summary>
        public static Color ColorFromHexCode(string hexCode)
        {
            NumberStyles hexStyle = NumberStyles.HexNumber | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
            float r = (float)((int.Parse(hexCode.Substring(0, 2), hexStyle))) / 255f;
            float g = (float)((int.Parse(hexCode.Substring(2, 2), hexStyle))) / 255f;
            float b = (float)((int.Parse(hexCode.Substring(4, 2), hexStyle))) / 255f;
            float a = (float)((int.Parse(hexCode.Substring(6, 2), hexStyle))) / 255f;
            return new Color(r, g, b, a);
        }

        #endregion Color

        #region Renderer

        // Cached list for retrieving materials without allocating new list each time
        private static List<Material> tmpMaterials = new List<Material>();

        /// <summary>
        /// Refills the shared tmpMaterials, so the result is overwritten by the next call.
        /// Renderer.GetMaterials returns the renderer's instantiated materials.
        /// </summary>
        private static List<Material> GetMaterials(Renderer r)
        {
            tmpMaterials.Clear();
            r.GetMaterials(tmpMaterials);
            return tmpMaterials;
        }

        public static void SetColor(this Renderer r, int materialIndex, Color color)
        {
            GetMaterials(r)[materialIndex].color = color;
        }

        public static Color GetColor(this Renderer r, int materialIndex)
        {
            return r.materials[materialIndex].color;
        }

        public static void SetGlossiness(this Renderer r, int materialIndex, float glossiness)
        {
            GetMaterials(r)[materialIndex].SetFloat(Shader.PropertyToID(Glossiness), glossiness);
        }

        #endregion Renderer
    }
}
