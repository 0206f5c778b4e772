/*
 * Builds the scenes the object tests run in: a round with local players under a chosen game
 * manager, plus wormhole and carrot objects assembled from the game's real components. Each
 * builder creates its GameObject inactive, adds components and fills their private serialized
 * fields through Set, then activates it, so Awake and OnEnable see a fully wired object. Round
 * must be called after the level objects exist, and it returns only after three frames have run.
 * Prefab, Curve, Child and Jetpack pass straight through to the shared content helpers so tests
 * can call them by short name.
 */
using System;
using Deform;
using SBM.Objects.Common.Carrot;
using SBM.Objects.Common.Wormhole;
using SBM.Shared.Cameras;
using SBM.Objects.Common.SpringTrap;
using SBM.Shared;
using SBM.Shared.Utilities.Water;
using Torviza.Networking.Physics.Objects;
using UnityEngine;
using static Tests.Shared.SharedRig;

namespace Tests.Objects
{
    /// <summary>
    /// Concrete manager with no behaviour of its own, passed as the type argument to Round when a
    /// test needs an ordinary round rather than a game mode's rules.
    /// </summary>
    public class ObjectsGameManager : GameManager
    {
    }

    /// <summary>The host's part for the SBM.Objects tests: prefabs and level objects built from the game's real components.</summary>
    internal static class ObjectsRig
    {
        public static GameObject Prefab(string path, GameObject root) => Example.Content.Prefab(path, root);

        public static AnimationCurve Curve(float t0, float v0, float t1, float v1) => Example.Content.Curve(t0, v0, t1, v1);

        public static GameObject Child(Transform parent, string name, Vector3 localPosition = default) => Example.Content.Child(parent, name, localPosition);

        /// <summary>One local player in a round run by <typeparamref name="T"/>, with the level built before the manager wakes.</summary>
        public static T Round<T>(Action<GameManagerConfig> configure, Action<T> setup = null, int players = 1) where T : GameManager
        {
            RegisterPlayerPrefabs();
            // The audio system is built inactive so its music and effect sources are set before it
            // wakes. The component is then disabled, which leaves the sources in place but stops
            // its own updates.
            var audio = new GameObject("AudioSystem");
            audio.SetActive(false);
            var system = audio.AddComponent<SBM.Shared.Audio.AudioSystem>();
            Set(system, "musicSource", audio.AddComponent<AudioSource>());
            Set(system, "soundEffects", Child(audio.transform, "Effects").AddComponent<AudioSource>());
            audio.SetActive(true);
            system.enabled = false;
            // One spawn point and one roster entry per player: player i is registered with number
            // i and second argument i - 1, and its spawn argument is i * 0.5, so two players get
            // 0.5 and 1.0. With players = 0 the loop is skipped and the round has nobody in it.
            for (int i = 1; i <= players; i++)
            {
                SpawnPoint(i * 0.5f);
                PlayerRoster.RegisterLocalPlayer(i, i - 1);
            }
            // The manager is created last, after every level object and roster entry exists.
            // configure edits the round settings and setup edits the manager itself.
            var gm = NewGameManager(configure, setup);
            // Three frames let the new manager and its players run their first updates before the
            // caller asserts anything.
            Frames(3);
            return gm;
        }

        public static GameObject Jetpack(float fuel) => Example.Content.Jetpack(fuel);

        public static Wormhole Wormhole()
        {
            // Kept inactive until every reference below is set, so the wormhole never wakes with a
            // missing field.
            var go = new GameObject("Wormhole");
            go.SetActive(false);
            // The trigger sphere is what bodies enter to be sucked in; it keeps the default
            // radius.
            go.AddComponent<SphereCollider>().isTrigger = true;
            go.AddComponent<AudioSource>();
            Child(go.transform, "Deformer").AddComponent<SquashAndStretchDeformer>();
            var wormhole = go.AddComponent<Wormhole>();
            Set(wormhole, "model", Child(go.transform, "Model").AddComponent<MeshRenderer>());
            Set(wormhole, "rotationTransform", Child(go.transform, "Rotation").transform);
            Set(wormhole, "ScaleTransform", Child(go.transform, "Scale").transform);
            Set(wormhole, "ps_suckInParticles", Particles("SuckIn", go.transform));
            Set(wormhole, "ps_closing", Particles("Closing", go.transform));
            Set(wormhole, "psff_frontAttractor_Idle", Child(go.transform, "AttractIdle").AddComponent<ParticleSystemForceField>());
            Set(wormhole, "psff_frontAttractor_Closing", Child(go.transform, "AttractClosing").AddComponent<ParticleSystemForceField>());
            Set(wormhole, "particleKiller", Child(go.transform, "Killer").AddComponent<BoxCollider>());
            Set(wormhole, "light", Child(go.transform, "Light").AddComponent<Light>());
            Set(wormhole, "cameraTarget", Child(go.transform, "CameraTarget").AddComponent<CameraTarget>());
            // Gives the same attractor value, 10, at every distance from 0 to 3.
            Set(wormhole, "attractorForceVsDistance", Curve(0, 10, 3, 10));
            // Opening and idle curves rise from 0 to 1 over 0.2 s, so opening has finished inside
            // the tests' 0.3 s waits.
            foreach (var curve in new[] { "OpenAnim_Scale", "OpenAnim_LightIntensity", "suckInDepthAnim", "LightIntensityAnim_Idle", "SquashStretchIdleAnim_TimeVsFactor" })
                Set(wormhole, curve, Curve(0, 0, 0.2f, 1));
            // Closing and sparkle curves fall from 1 to 0 over the same 0.2 s.
            foreach (var curve in new[] { "ScaleCloseAnim_TimeVsScale", "SquashStretchCloseAnim_TimeVsFactor", "LightIntensityAnim_Sparkle" })
                Set(wormhole, curve, Curve(0, 1, 0.2f, 0));
            go.SetActive(true);
            return wormhole;
        }

        public static Carrot Carrot(Vector3 position, bool prefab = false)
        {
            var go = new GameObject("Carrot");
            go.SetActive(false);
            go.transform.position = position;
            // A 0.2 x 0.6 x 0.2 box with gravity off, so a carrot stays where a test puts it until
            // something pushes it.
            go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.6f, 0.2f);
            var rb = go.AddComponent<Rigidbody>();
            rb.useGravity = false;
            go.AddComponent<NObject>();
            go.AddComponent<SpringTrapForceModifier>();
            Child(go.transform, "Water").AddComponent<WaterBuoyancyModifier>();
            // The grab point is a trigger on its own child and is the only entry in grabModifiers.
            // Tests that hit this child's collider still reach the whole carrot.
            var grab = Child(go.transform, "Grab");
            grab.AddComponent<SphereCollider>().isTrigger = true;
            var carrot = go.AddComponent<Carrot>();
            Set(carrot, "grabModifiers", new[] { grab.AddComponent<GrabModifier>() });
            // With prefab set, the object is handed to Prefab under Tests/Carrot and left inactive
            // as a template; otherwise it goes live in the scene.
            if (prefab) Prefab("Tests/Carrot", go);
            else go.SetActive(true);
            return carrot;
        }
    }
}
