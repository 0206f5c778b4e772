/*
 * Static registry that gives each NObject in the loaded scenes an NObjectId and indexes objects by
 * id, rigidbody and collider. It sets itself up through RuntimeInitializeOnLoadMethod, or on first
 * use through InitCheck. Refresh rebuilds everything on every scene load, and also before a
 * physics step when ReserveId has set refreshRequired. During a rebuild, reserved ids are handed
 * out first, and the other objects get the remaining ids from 1 to Count in order of transform
 * position, then rotation, then whether they have a rigidbody. Log messages collect in a string
 * and are printed in batches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Torviza.Networking.Physics.Utilities;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;

namespace Torviza.Networking.Physics.Objects {

    /// <summary>
    /// A registry of <see cref="NObject"/>s.
    /// </summary>
    /// <remarks>
    /// Performs automatic initialization upon loading of the first <see cref="UnityEngine.SceneManagement.Scene"/>.
    /// 
    /// Registrants are assigned a unique <see cref="NObjectId"/> to identify themselves and be located after serialization and deserialization.
    /// 
    /// Componenets such as <see cref="Monitors.NObjectMonitor"/>, <see cref="Monitors.ColliderMonitor"/>, and <see cref="Monitors.JointMonitor"/> track changes to objects in the scene.
    /// </remarks>
    internal static class NRegistry {
        static List<NObject> all;
        /// <summary>
        /// Indexed directly by id value; the length Max + 1 lets id 65535 be a valid index.
        /// </summary>
        static NObject[] lookUpById;
        static Dictionary<Collider, NObject> lookUpByCol;
        static Dictionary<Rigidbody, NObject> lookUpByRb;
        /// <summary>
        /// Candidate ids rebuilt on each Refresh as 1 to Count, minus reserved ids.
        /// </summary>
        static List<NObjectId> idPool;
        /// <summary>
        /// Reservations last across refreshes until Deregister removes them.
        /// </summary>
        static Dictionary<NObject, NObjectId> reservedIds;
        /// <summary>
        /// Runs parallel to lookUpById and answers IdIsregistered.
        /// </summary>
        static bool[] exists;
        static bool refreshRequired;
        static string log;

        /// <summary>
        /// Reusable buffer so collecting colliders does not allocate a new list per object.
        /// </summary>
        static List<Collider> tmpColliders;
        static bool initialized;

        public static int Count {
            get {
                InitCheck();
                return all.Count;
            }
        }

        internal static bool RefreshRequired => refreshRequired;

        [RuntimeInitializeOnLoadMethod]
        static void Init() {
            // Guards against a second run, because InitCheck can call Init before the runtime
            // attribute does.
            if (initialized)
                return;

            all = new List<NObject>();
            lookUpById = new NObject[NObjectId.Max + 1];
            lookUpByCol = new Dictionary<Collider, NObject>();
            lookUpByRb = new Dictionary<Rigidbody, NObject>();
            idPool = new List<NObjectId>();
            reservedIds = new Dictionary<NObject, NObjectId>();
            tmpColliders = new List<Collider>();

            exists = new bool[NObjectId.Max + 1];

            ClearLog();

            // Refreshes after ReserveId are deferred to here, so several reservations in one step
            // cost one rebuild.
            NetworkPhysics.OnPreStep += () => {
                if (RefreshRequired) {
                    refreshRequired = false;
                    Refresh();
                }
            };

            SceneManager.sceneLoaded += (scene, mode) => {
                Refresh();
            };

            initialized = true;
            ClearLog();
            Log($"Initialized.");
            PrintLog();
            ClearLog();
        }

        static void InitCheck() {
            if (!initialized)
                Init();
        }

        static void Log(string msg) {
            // The first message gets the type name as a prefix; later ones are added on indented
            // new lines.
            if (log == "")
                log = $"{typeof(NRegistry)}: {msg}";
            else
                log += $"\n\t{msg}";
        }

        static void PrintLog() {
            Debug.Log(log);
        }

        static void ClearLog() {
            log = "";
        }

        static void AssignId(NObject n, NObjectId id) {
            n.Id = id;
            lookUpById[id] = n;
            exists[id] = true;
            Log($"Assigned Id = {id.ToString()} to {n.name}");
        }

        internal static void Refresh() {
            // Prints any messages left waiting, such as reservation logs, before this refresh
            // starts its own batch.
            if (log != "") {
                PrintLog();
                ClearLog();
            }
            Log($"Refreshing...");

            all.Clear();
            // Passing true includes inactive objects. Any object not yet initialized gets Init
            // called before it is indexed.
            all.AddRange(UnityEngine.Object.FindObjectsOfType<NObject>(true));
            foreach (var item in all) {
                if (!item.Initialized)
                    item.Init();
            }
            Array.Clear(lookUpById, 0, lookUpById.Length);
            Array.Clear(exists, 0, exists.Length);
            lookUpByCol.Clear();
            lookUpByRb.Clear();

            for (int i = 0; i < all.Count; i++) {
                var n = all[i];

                if (n.HasRigidbody) {
                    // Dictionary.Add throws if two NObjects report the same rigidbody or share a
                    // collider.
                    lookUpByRb.Add(n.Rigidbody, n);
                }

                tmpColliders.Clear();
                // Collects only colliders on the NObject's own GameObject.
                n.GetComponents(tmpColliders);
                for (int c = 0; c < tmpColliders.Count; c++) {
                    lookUpByCol.Add(tmpColliders[c], n);
                }
            }

            // Checked after the lookup tables are rebuilt but before any id is assigned.
            if (all.Count > NObjectId.Max) {
                PrintLog();
                throw new System.Exception($"{typeof(NRegistry)}: Unable to assign Ids. Count of {typeof(NObject)} in scene ({all.Count.ToString()}) exceeds max allowed ({((ushort)NObjectId.Max).ToString()}).");
            }

            var unassignedNObjects = new List<NObject>(all);
            idPool.Clear();
            // Example: 3 objects give the pool {1, 2, 3}.
            for (NObjectId id = (ushort)0; id < all.Count; id = (ushort)(id + 1)) {
                idPool.Add((ushort)(id + 1));
            }
            // Example: with 3 objects and one reserved as 2, the pool becomes {1, 3}, and the
            // other two objects get 1 and 3 in sorted order.
            foreach (var (n, id) in reservedIds) {
                AssignId(n, id);
                unassignedNObjects.Remove(n);
                idPool.Remove(id);
            }

            // Orders unreserved objects by transform values, so their ids do not depend on the
            // order FindObjectsOfType returns; HasRigidbody breaks ties, false before true.
            unassignedNObjects = unassignedNObjects
                .OrderBy(n => n.transform.position.x)
                .ThenBy(n => n.transform.position.y)
                .ThenBy(n => n.transform.position.z)
                .ThenBy(n => n.transform.rotation.x)
                .ThenBy(n => n.transform.rotation.y)
                .ThenBy(n => n.transform.rotation.z)
                .ThenBy(n => n.transform.rotation.w)
                .ThenBy(n => n.HasRigidbody)
                .ToList();

            for (int i = 0; i < unassignedNObjects.Count; i++) {
                AssignId(unassignedNObjects[i], idPool[i]);
            }

            for (int i = 0; i < unassignedNObjects.Count; i++) {
                idPool.Remove(unassignedNObjects[i].Id);
            }

            PrintLog();
            // Also cleared here so a direct call cancels any pending pre-step refresh.
            refreshRequired = false;
        }

        public static void Deregister(NObject n) {
            InitCheck();
            reservedIds.Remove(n);
            if (n.HasRigidbody) {
                lookUpByRb.Remove(n.Rigidbody);
            }
            for (int i = 0; i < n.ColliderCount; i++) {
                lookUpByCol.Remove(n.GetCollider(i));
            }
            // Clears the slot of the object's current id; the pool is not touched until the next
            // Refresh rebuilds it.
            lookUpById[n.Id] = null;
            all.Remove(n);
            exists[n.Id] = false;
        }

        public static void UpdateColliderRegistry(NObject n) {
            InitCheck();
            // Each pass removes one matching key and breaks out, because changing a dictionary
            // while enumerating it throws; the passes repeat until no entry maps to n.
            while (lookUpByCol.ContainsValue(n)) {
                foreach (var oldCol in lookUpByCol.Keys) {
                    if (lookUpByCol[oldCol] == n) {
                        lookUpByCol.Remove(oldCol);
                        break;
                    }
                }
            }
            for (int i = 0; i < n.ColliderCount; i++) {
                var col = n.GetCollider(i);
                // A collider already mapped to another NObject is reassigned to n.
                if (lookUpByCol.ContainsKey(col)) {
                    lookUpByCol[col] = n;
                }
                else {
                    lookUpByCol.Add(col, n);
                }
            }
        }

        public static void ReserveId(NObject n, NObjectId id) {
            InitCheck();
            // Each object may reserve one id, and each id may be reserved once; both cases throw.
            if (reservedIds.ContainsKey(n)) {
                throw new System.Exception($"{typeof(NRegistry)}: A {typeof(NObject)} attempted to reserve more than one Id ({typeof(NObject)} = {n.name}, attempted to assign Id = {id.ToString()}).");
            }
            if (reservedIds.ContainsValue(id)) {
                throw new System.Exception($"{typeof(NRegistry)}: A {typeof(NObject)} attempted to reserve an Id that has already been reserved! ({typeof(NObject)} = {n.name}, attempted to assign Id = {id.ToString()}).");
            }
            reservedIds.Add(n, id);
            // The new reservation takes effect at the next pre-step Refresh.
            refreshRequired = true;

            if (reservedIds.Count == 1)
                Log($"Reserving Ids...");

            Log($"Reserved Id = {id.ToString()} for {n.name}");
        }

        public static NObject Get(int index) {
            InitCheck();
            // Index is a position in the order FindObjectsOfType returned, not an id.
            return all[index];
        }

        public static NObject LookUpById(NObjectId id) {
            InitCheck();
            // Ids with no assignment since the last Refresh return null.
            return lookUpById[id];
        }

        public static NObject LookUpByRigidbody(Rigidbody rigidbody) {
            InitCheck();
            if (lookUpByRb.ContainsKey(rigidbody)) {
                return lookUpByRb[rigidbody];
            }
            // Falls back to an NObject on the rigidbody's own GameObject when the rigidbody is not
            // in the table.
            if (rigidbody.TryGetComponent<NObject>(out NObject n)) {
                return n;
            }
            return null;
        }

        public static NObject LookUpByCollider(Collider collider) {
            InitCheck();
            // Checks the collider table, then the attached rigidbody's entry, then the GameObject
            // of GetParentRigidbody's result, and returns null if none matches.
            if (lookUpByCol.ContainsKey(collider)) {
                return lookUpByCol[collider];
            }
            if (collider.attachedRigidbody is Rigidbody rb) {
                if (lookUpByRb.ContainsKey(rb)) {
                    return lookUpByRb[rb];
                }
            }
            if (collider.GetParentRigidbody() is Rigidbody rigidbody) {
                if (rigidbody.TryGetComponent<NObject>(out NObject n)) {
                    return n;
                }
            }
            return null;
        }

        public static bool ColliderBelongsToNObject(Collider collider) {
            return lookUpByCol.ContainsKey(collider);
        }

        public static bool IdIsregistered(NObjectId id) {
            InitCheck();
            // True only for ids assigned since the last Refresh and not removed by Deregister.
            return exists[id];
        }
    }
}
