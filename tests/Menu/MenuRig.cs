using System;
using System.Collections.Generic;
using SBM.Shared.Audio;
using SBM.UI.Utilities.Focus;
using UnityEngine;
using UnityEngine.Events;
using Tests.UI;
using static Tests.Shared.SharedRig;

namespace Tests.Menu
{
    /// <summary>The host's part for the menu tests: menu keys, the audio system's UI sounds and UI objects.</summary>
    internal static class MenuRig
    {
        public static AudioSource Effects;

        /// <summary>Engine booted, nothing saved; the audio system and the input system with each player's menu keys and its bindings store.</summary>
        public static void MenuStart(params string[] scenes)
        {
            Start(scenes);
            Rewired.ReInput.Reset();
            for (int i = 0; i < 4; i++)
                Rewired.ReInput.players.GetPlayer(i).controllers.maps.AddDefaultMap("Menu", Rewired.ControllerType.Keyboard,
                    ("Menu_Submit", "Return"), ("Menu_Cancel", "Backspace"), ("Menu_Up", "UpArrow"), ("Menu_Down", "DownArrow"), ("Menu_Left", "LeftArrow"), ("Menu_Right", "RightArrow"));
            PlayerPrefs.DeleteAll();
            var input = new GameObject("InputSystem");
            input.AddComponent<SBM.Shared.Input.InputSystem>();
            input.AddComponent<Rewired.Data.UserDataStore_PlayerPrefs>();
            Effects = UIRig.Audio(out _);
        }

        public static string LastSound => Effects.clip != null ? Effects.clip.name : null;

        public static void Press(KeyCode key)
        {
            Frames(3); // the focusables' 50 ms input cooldown
            Hold(key, 1);
        }

        /// <summary>Runs frames until the condition holds; the fader times its fades on the clock.</summary>
        public static void Until(Func<bool> condition, int frames = 500)
        {
            for (int i = 0; i < frames && !condition(); i++)
            {
                EngineHost.Frame(Step);
                System.Threading.Thread.Sleep(1);
            }
            Xunit.Assert.True(condition());
        }

        public static GameObject Node(string name, Transform parent = null, bool active = true)
        {
            var go = UIRig.Inactive(name, parent);
            go.SetActive(active);
            return go;
        }

        public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            bool was = go.activeSelf;
            go.SetActive(false);
            var c = go.AddComponent<T>();
            foreach (var (f, v) in fields) Set(c, f, v);
            go.SetActive(was);
            return c;
        }

        public static UIFocusable Focusable(string name, Transform parent = null) => Node(name, parent).AddComponent<UIFocusable>();

        /// <summary>Counts the calls of a component's UnityEvent field.</summary>
        public static Func<int> Count(object target, string field)
        {
            int n = 0;
            Get<UnityEvent>(target, field).AddListener(() => n++);
            return () => n;
        }

        public static List<T> Record<T>(object target, string field)
        {
            var list = new List<T>();
            Get<UnityEvent<T>>(target, field).AddListener(list.Add);
            return list;
        }

        public static RectTransform Canvas() => (RectTransform)UIRig.Canvas();
    }
}
