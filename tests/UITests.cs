/*
 * Exercises the game's UI components one scenario per test, each inside a freshly reset engine
 * host that is booted with only the build scenes the scenario needs. Most tests follow the same
 * pattern. They build GameObjects inactive, attach components with their serialized fields filled
 * in through the shared rig, then activate them so the components' Awake and OnEnable see those
 * values. They then advance the host by frames, by simulated seconds, or in real time through
 * Until, because fades run on the real clock. Static systems such as the player roster, settings,
 * the selected locale, Time.timeScale and saved badges outlive a test, so each test sets up or
 * clears what it relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SBM.Shared;
using SBM.Shared.Input;
using SBM.Shared.UI.Assets;
using SBM.Shared.Level;
using SBM.Shared.Networking;
using SBM.Shared.Save;
using SBM.UI.Components;
using SBM.UI.Components.Networking;
using SBM.UI.Components.PlayerIcon;
using SBM.UI.Scaler;
using SBM.UI.Utilities.Focus;
using SBM.UI.Utilities.Transitioner;
using Torviza.Networking;
using Torviza.Settings;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Shared.SharedRig;
using static Tests.UI.UIRig;

namespace Tests
{
    public class UITests
    {
        /// <summary>
        /// String table for the English locale that Locales installs. The countdown, player name,
        /// timing-out and disconnect-toast tests look up these keys through Loc, and the "{n}" and
        /// "{name}" tokens are the replace strings those components are given.
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            ["Go"] = "GO!", ["PlayerX"] = "Player {n}", ["Ping"] = "Ping", ["Colon"] = ": ",
            ["TimedOut"] = "{name} timed out", ["Left"] = "{name} left", ["TimingOut"] = "Reconnecting... {s}",
        };

        /// <summary>Frames in real time (fades run on the clock) until the condition holds.</summary>
        private static void Until(Func<bool> condition, float seconds = 3f)
        {
            // The deadline is measured in wall-clock time rather than frames, so a condition that
            // never holds fails the test after the given number of seconds instead of looping
            // forever.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // The assertion runs before each extra frame, so a condition that already holds on
                // entry costs no frames at all.
                Assert.True(DateTime.UtcNow < end, "timed out");
                // The short sleep lets real time advance between frames so clock-driven fades make
                // progress; without it a fade could need far more frames to finish.
                Thread.Sleep(2);
                EngineHost.Frame(Step);
            }
        }

        private static void Boot(params string[] scenes)
        {
            // The roster is static and outlives a test, so players registered by an earlier test
            // would otherwise change device filtering and player queries here.
            PlayerRoster.Clear();
            // Build scene order sets the build indexes, so the first name is index 0 and is the
            // scene Boot starts in.
            EngineHost.SetBuildScenes(scenes);
            EngineHost.Boot();
        }

        [Fact]
        public void TheLogoFadesByItsCurveThenTheMenuLoads()
        {
            EngineHost.Reset();
            Image image = null;
            EngineHost.RegisterScene("Logo", () =>
            {
                // The object stays inactive until LogoScreen has its curve, because Unity does not
                // run Awake on inactive objects; the component first sees a filled-in
                // TimeVsFadeAlpha when the object is activated below.
                var go = Inactive("Logo");
                image = go.AddComponent<Image>();
                // A linear 0 to 1 curve makes the image's alpha equal to the curve position, so
                // the later range check reads directly how far into the curve the logo is.
                Add<LogoScreen>(go, ("TimeVsFadeAlpha", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))));
                go.SetActive(true);
            });
            Boot("Logo", "Menu");

            // After 25 frames the image is expected to be about halfway up the curve (alpha 0.45
            // to 0.55), and the logo screen has hidden the cursor.
            Frames(25);
            Assert.False(Cursor.visible);
            Assert.InRange(image.color.a, 0.45f, 0.55f);
            // Thirty more frames are enough for the fade to end and the next build scene, Menu, to
            // load.
            Frames(30);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheFaderClearsOnStartThenFadesOutToTheTargetScene()
        {
            EngineHost.Reset();
            Boot("Menu", "Level_1", "Level_2");
            Audio(out var music);
            Levels();
            var canvas = Canvas();
            // The canvas is kept across scene loads so the fader survives the switch to Level_1
            // and Level_2 and can fade the new scene back in.
            UnityEngine.Object.DontDestroyOnLoad(canvas.gameObject);
            var fader = Fader(canvas, ("fadeDuration", 0.05f));
            var image = fader.GetComponent<Image>();
            // One frame is enough for the fader to begin clearing the screen from black on start.
            Frames(1);
            Assert.True(fader.IsFading);
            // A sorting order of 1000 puts the fader's canvas above ordinary canvases, so the
            // black overlay covers the whole UI.
            Assert.Equal(1000, fader.GetComponent<Canvas>().sortingOrder);
            // The fader deactivates its own object once it has fully cleared, which is why the
            // test waits on activeSelf instead of on IsFading.
            Until(() => !fader.gameObject.activeSelf);
            Assert.Equal(0f, image.color.a);

            // Both indexes are rejected with an exception before any fade starts. Index 0 is the
            // Menu scene that is already active, and index 3 lies past the three build scenes.
            Assert.Throws<Exception>(() => fader.FadeOutToScene(0));
            Assert.Throws<Exception>(() => fader.FadeOutToScene(3));

            fader.FadeOutToScene("Level_1");
            Assert.True(fader.gameObject.activeSelf && fader.FadingOutToScene);
            // Cancelling partway through reverses the fade-out. The fader clears again, switches
            // itself off, and the Menu scene stays active.
            fader.CancelFadeOutToScene();
            Until(() => !fader.gameObject.activeSelf);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);

            fader.FadeOutToScene("Level_1");
            Until(() => SceneManager.GetActiveScene().name == "Level_1");
            // The new scene becomes active while the overlay is still fully opaque (alpha 1), so
            // the switch is never visible.
            Assert.Equal(1f, image.color.a);
            // Loading by scene name also selects the matching story level, so Level_1 resolves to
            // story level 1.
            Assert.Same(LevelSystem.GetStoryLevel(1), LevelSystem.CurrentLevel);

            // a scene change asked for while the screen fades in turns it back to black and loads
            Until(() => !fader.FadingOutToScene);
            fader.FadeIn();
            fader.FadeOutToScene("Level_2");
            Until(() => SceneManager.GetActiveScene().name == "Level_2");
        }

        [Fact]
        public void TheCountdownShowsThreeTwoOneAndTheLocalizedGo()
        {
            EngineHost.Reset();
            Boot("Test");
            Locales(("en", English));
            var canvas = Canvas();
            var countdown = Inactive("Countdown", canvas);
            var label = Inactive("Text", countdown.transform);
            var text = label.AddComponent<Text>();
            var transitioner = label.AddComponent<UITransitioner>();
            // The scale curve runs from 2 down to 1 over 3.5 seconds, and the zero entry is
            // localized through the "Go" key, so "GO!" comes from the English table.
            Add<UICountdown>(countdown, ("CountdownScaleVsTime", new AnimationCurve(new Keyframe(0f, 2f), new Keyframe(3.5f, 1f))), ("locString_CountdownZero", Loc("Go")));
            countdown.SetActive(true);
            // The label stays hidden until a round countdown starts.
            Assert.False(label.activeSelf);

            RegisterPlayerPrefabs();
            // A round that starts on its own after reset with a 3-second delay drives the
            // countdown. The component shows the whole seconds left and then the localized zero
            // text.
            NewGameManager<TestGameManager>(c => { c.RoundAutostartsAfterReset = true; c.RoundStartDelay = 3f; });
            Frames(3);
            // Showing a number starts the label's UITransitioner.
            Assert.True(label.activeSelf && transitioner.IsTransitioning);
            Assert.Equal("3", text.text);
            // Starting at 1.1 seconds rather than 1 gives the first change a margin, so each later
            // whole second falls inside the next number's window instead of on its boundary.
            Seconds(1.1f);
            Assert.Equal("2", text.text);
            Seconds(1f);
            Assert.Equal("1", text.text);
            Seconds(1f);
            Assert.Equal("GO!", text.text);
            // By the time "GO!" shows, roughly 3.1 seconds have passed, so the scale has eased
            // down close to the curve's end value of 1.
            Assert.InRange(text.transform.localScale.x, 1f, 1.2f);
            Seconds(0.5f);
            // Half a second after GO the transitioner is leaving or has left, and either state is
            // accepted because the exact timing depends on the transition length.
            Assert.True(transitioner.IsTransitioningOut || transitioner.IsTransitionedOut);
        }

        [Fact]
        public void SmallComponentsActOnTheirObjectsAndTheGame()
        {
            EngineHost.Reset();
            Boot("Test");
            var calls = new List<string>();

            var delayed = Awake<UIDelayedEvent>("Delayed", null, ("delay", 0.05f));
            Count(delayed, "delayedEvent", calls);
            delayed.InvokeAfterDelay();
            // Cancelling straight after scheduling drops the pending call. The wait below is
            // longer than the 0.05-second delay, and still nothing fires.
            delayed.Cancel();
            Thread.Sleep(80);
            Frames(2);
            Assert.Empty(calls);
            delayed.InvokeAfterDelay();
            // A fresh schedule does not fire on the very next frame; it fires only once the delay
            // has passed in real time.
            Frames(1);
            Assert.Empty(calls);
            Until(() => calls.Count > 0);

            var target = new GameObject("Target");
            var child = new GameObject("Child");
            child.transform.SetParent(target.transform);
            var query = Awake<UIQueryGameObjectActive>("Query", null, ("target", child));
            Count(query, "onQueryTargetIsActive", calls);
            Count(query, "onQueryTargetIsInactive", calls);
            // Only the parent is deactivated, so the child keeps activeSelf true but is inactive
            // in the hierarchy. The query still reports it as inactive, which shows it checks
            // hierarchy activity.
            target.SetActive(false);
            query.Query();
            target.SetActive(true);
            query.Query();
            Assert.Equal(new[] { "delayedEvent", "onQueryTargetIsInactive", "onQueryTargetIsActive" }, calls);

            var parent = Inactive("Children");
            new GameObject("A").transform.SetParent(parent.transform);
            // With childrenActive false, enabling the parent turns off its existing children.
            Add<UIChildTransformActivator>(parent, ("childrenActive", false));
            parent.SetActive(true);
            Assert.False(parent.transform.GetChild(0).gameObject.activeSelf);
            // A child added later is turned off too, with no frame in between, so the component
            // reacts to the child list changing and not only to being enabled.
            new GameObject("B").transform.SetParent(parent.transform);
            Assert.False(parent.transform.GetChild(1).gameObject.activeSelf);

            var setter = new GameObject("Mode").AddComponent<UIGameModeSetter>();
            // The setter writes the static GameMode.Current, and ClearGameMode puts it back to
            // None so later tests start without a mode.
            setter.SetGameMode_Basketball();
            Assert.Equal(GameModeType.Basketball, GameMode.Current);
            setter.ClearGameMode();
            Assert.Equal(GameModeType.None, GameMode.Current);

            var version = new GameObject("Version").AddComponent<UIGameVersionText>();
            // The version text fills its Text with Application.version on its own; no field needs
            // setting.
            Assert.Equal(Application.version, version.GetComponent<Text>().text);

            // Both globals are broken on purpose. The reset components must restore a time scale
            // of 1 and automatic physics simulation.
            Time.timeScale = 0f;
            Physics.autoSimulation = false;
            new GameObject("Reset").AddComponent<UIResetTimescaleOnStart>().gameObject.AddComponent<UIResetPhysicsOnStart>();
            // The resets happen in Start, which Unity runs on the first frame after the components
            // are added, so one frame is needed before checking.
            Frames(1);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Physics.autoSimulation);
        }

        [Fact]
        public void DeviceInputRaisesTheEventForEachAcceptedDeviceOnceTheFadeIsDone()
        {
            EngineHost.Reset();
            Boot("Test");
            Keys();
            var canvas = Canvas();
            var fader = Fader(canvas, ("fadeDuration", 0.05f));
            var go = Inactive("Responder", canvas);
            // Device 2 is listed in ignoredDeviceIndexes, and the responder reacts only to Jump on
            // the frame its button goes down.
            var responder = Add<UIInputDeviceResponder>(go, ("ignoredDeviceIndexes", new[] { 2 }), ("inputType", InputType.Jump), ("inputValueType", InputValueType.ButtonDown));
            go.SetActive(true);
            var devices = new List<(string, int)>();
            Count(responder, "onInputFromDevice", devices);

            // This tap lands while the fader is still clearing the screen, and the responder drops
            // input until the fade has finished.
            Tap(KeyCode.Space);
            Assert.Empty(devices);
            Until(() => !fader.IsFading);
            Tap(KeyCode.Space);
            // The tap is reported for devices 0, 1 and 3, in that order. Device 2 is missing
            // because it is on the ignore list.
            Assert.Equal(new[] { 0, 1, 3 }, devices.Select(d => d.Item2));

            devices.Clear();
            // With onlyAcceptFromRegisteredPlayers on, only devices bound to a registered player
            // count. Player 2 is registered on device 3, so only device 3 is reported.
            Set(responder, "onlyAcceptFromRegisteredPlayers", true);
            PlayerRoster.RegisterLocalPlayer(2, 3);
            Tap(KeyCode.Space);
            Assert.Equal(new[] { 3 }, devices.Select(d => d.Item2));
        }

        [Fact]
        public void TheLanguageSettingCyclesThroughTheLocales()
        {
            EngineHost.Reset();
            Boot("Test");
            // The locales are en, fr and de at indexes 0, 1 and 2, and only fr overrides "Go".
            var locales = Locales(("en", English), ("fr", new Dictionary<string, string> { ["Go"] = "PARTEZ !" }), ("de", new Dictionary<string, string>()));
            var language = Awake<UILanguageSetting>("Language");
            // Stepping down from en (index 0) wraps around to the last locale, de.
            language.Decrement();
            Assert.Same(locales[2], LocalizationSettings.SelectedLocale);
            // Two steps up from de wrap to en and then reach fr, showing that stepping wraps at
            // both ends.
            language.Increment();
            language.Increment();
            Assert.Same(locales[1], LocalizationSettings.SelectedLocale);
            Assert.Equal("PARTEZ !", Loc("Go").GetLocalizedString());
        }

        /// <summary>
        /// Builds a UILoadEndingCutscene under the same canvas as the fader. It is given the target
        /// scene name, a 0.1-second predelay and the fader, and its start and end events are
        /// recorded into calls before it is enabled.
        /// </summary>
        private static UILoadEndingCutscene Ending(ScreenFader fader, List<string> calls)
        {
            var go = Inactive("Ending", fader.transform.parent);
            var ending = Add<UILoadEndingCutscene>(go, ("endingCutsceneSceneName", "Ending"), ("predelay", 0.1f), ("screenFader", fader));
            Count(ending, "onFadeOutStart", calls);
            Count(ending, "onFadeOutEnd", calls);
            go.SetActive(true);
            return ending;
        }

        [Fact]
        public void TheEndingCutscenePlaysUntilTheLastLevelHasBeenCompleted()
        {
            EngineHost.Reset();
            Boot("Level_50", "Ending");
            Audio(out _);
            Levels();
            var badge = new Badge(50, BadgeType.Completion);
            // Removing the completion badge for level 50 first lets the unlock below count as the
            // first completion, even when saved progress already held it.
            SaveSystem.Story.Badges.RemoveBadge(badge);
            var calls = new List<string>();
            var fader = Fader(Canvas(), ("fadeDuration", 0.05f));
            var ending = Ending(fader, calls);
            // The badge is unlocked after the ending component has been enabled, so the component
            // sees it arrive while running.
            SaveSystem.Story.Badges.Unlock(badge);
            Frames(1);
            Until(() => !fader.IsFading);
            ending.LoadCutsceneIfFirstTimeLevelComplete();
            // onFadeOutStart fires at once, and onFadeOutEnd waits for the predelay and the fade.
            Assert.Equal(new[] { "onFadeOutStart" }, calls);
            Seconds(0.12f);
            Assert.Equal(new[] { "onFadeOutStart", "onFadeOutEnd" }, calls);
            Until(() => SceneManager.GetActiveScene().name == "Ending");

            calls.Clear();
            // This second component is enabled with the badge already unlocked, and neither of its
            // events fires within 0.2 seconds.
            Ending(Fader(Canvas(), ("fadeDuration", 0.05f)), calls).LoadCutsceneIfFirstTimeLevelComplete();
            Seconds(0.2f);
            Assert.Empty(calls);
        }

        [Fact]
        public void MusicAndSoundButtonsPlayThroughTheAudioSystem()
        {
            EngineHost.Reset();
            Boot("Test");
            // Audio hands back the effects source and the music source, and the test reads which
            // clip each UI sound leaves on the effects source.
            var effects = Audio(out var music);
            music.clip = Clip("Song");
            var go = new GameObject("Buttons");
            var control = go.AddComponent<UIMusicControl>();
            control.PlayMusic();
            Assert.True(music.isPlaying);
            control.StopMusic();
            Assert.False(music.isPlaying);

            var sounds = go.AddComponent<UISoundEffects>();
            var played = new List<string>();
            // Each play call is followed straight away by reading the effects source's clip name,
            // so the list records the clip each method selected in call order.
            foreach (var play in new Action[] { sounds.PlaySound_Submit, sounds.PlaySound_Cancel, sounds.PlaySound_Move, sounds.PlaySound_Invalid, sounds.PlaySound_BadgeAward, sounds.PlaySound_SBMScream })
            {
                play();
                played.Add(effects.clip.name);
            }
            // The first five sounds map to fixed clip names; the scream clip is matched by prefix
            // only.
            Assert.Equal(new[] { "SE_UI_Submit", "SE_UI_Cancel", "SE_UI_Navigation", "SE_UI_Invalid", "SE_Badge_Award" }, played.Take(5));
            Assert.StartsWith("clipsNoooScreamLong", played[5]);
        }

        private static SpriteGroupAsset PlayerIcons()
        {
            var icons = ScriptableObject.CreateInstance<SpriteGroupAsset>();
            // Four sprites named P1 to P4 are registered under the resource path that player icons
            // load from, so icons.Get(i) returns sprite "P" + (i + 1).
            Set(icons, "textures", Enumerable.Range(1, 4).Select(i => new Sprite { name = "P" + i }).ToArray());
            EngineHost.RegisterResource("UI/PlayerIcons", icons);
            return icons;
        }

        private static UIPlayerIcon Icon(Transform parent, int number)
        {
            // An Image is added before UIPlayerIcon so the icon has a graphic to put its sprite on
            // when it is activated.
            var go = Inactive("Icon", parent);
            go.AddComponent<Image>();
            var icon = Add<UIPlayerIcon>(go, ("playerNumber", number));
            go.SetActive(true);
            return icon;
        }

        [Fact]
        public void ThePadlockSwingsBulgesAndShowsTheWorldsRequirement()
        {
            EngineHost.Reset();
            Boot("Test");
            var effects = Audio(out _);
            Levels();
            PlayerIcons();
            var go = Inactive("Padlock", Canvas());
            var shadow = go.AddComponent<Shadow>();
            var scale = go.AddComponent<UIScaleAnim>();
            var padlock = go.AddComponent<UIPadlock>();
            var text = Awake<Text>("Count", go.transform);
            var icon = Icon(go.transform, 1);
            go.SetActive(true);

            // After 10 frames the swing angle is 35·sin(0.8) degrees, and the shadow's x offset is
            // 4·sin(0.8) with the same phase, so the shadow follows the swing. Its y offset stays
            // at -4.
            Frames(10);
            Assert.Equal(35f * Mathf.Sin(0.8f), go.transform.localEulerAngles.z, 2);
            Assert.Equal(4f * Mathf.Sin(0.8f), shadow.effectDistance.x, 3);
            Assert.Equal(-4f, shadow.effectDistance.y);

            // For world index 2 the count text reads "34", the requirement in the level data
            // Levels installs, and the player icon is hidden.
            padlock.SetupForWorldIndex(2);
            Assert.Equal("34", text.text);
            Assert.False(icon.gameObject.activeSelf);

            // The bulge turns off the idle UIScaleAnim so the two don't fight over the scale, and
            // it plays the invalid sound.
            padlock.DoBulgeAnim();
            Frames(1);
            Assert.False(scale.enabled);
            Assert.Equal("SE_UI_Invalid", effects.clip.name);
            // About 15 frames in, the bulge peaks at a scale of roughly 1.25 to 1.31.
            Frames(14);
            Assert.InRange(go.transform.localScale.x, 1.25f, 1.31f);
            // After another 0.3 seconds the bulge has ended: the scale is back to 1 and the idle
            // scale animation is re-enabled.
            Seconds(0.3f);
            Assert.True(scale.enabled);
            Assert.Equal(1f, go.transform.localScale.x, 3);
        }

        [Fact]
        public void PlayerNamesIconsAndQueriesFollowTheRoster()
        {
            EngineHost.Reset();
            Boot("Test");
            Locales(("en", English));
            var icons = PlayerIcons();
            var canvas = Canvas();
            // Player 2 is registered on device 0 before the name widget is built.
            PlayerRoster.RegisterLocalPlayer(2, 0);

            var nameObject = Inactive("Name", canvas);
            var text = nameObject.AddComponent<Text>();
            var name = Add<UIPlayerName>(nameObject, ("playerNumber", 2), ("text", text), ("locString_PlayerX", Loc("PlayerX")), ("locString_PlayerX_replaceStr", "{n}"));
            nameObject.SetActive(true);
            // The "{n}" token in the localized "Player {n}" is replaced with the player number,
            // giving "Player 2".
            Assert.Equal("Player 2", text.text);
            name.OverrideText("Bunny");
            Assert.Equal("Bunny", text.text);

            var icon = Icon(canvas, 3);
            Frames(1);
            // Icons index sprites from zero, so player 3 gets icons.Get(2), which is sprite P3.
            Assert.Same(icons.Get(2), icon.GetComponent<Image>().sprite);
            // Player 9 has no sprite of its own, and the icon falls back to the last one,
            // icons.Get(3).
            icon.PlayerNumber = 9;
            Assert.Same(icons.Get(3), icon.GetComponent<Image>().sprite);

            var calls = new List<string>();
            var queryObject = Inactive("Query", canvas);
            var query = Add<UIPlayerNumberQuery>(queryObject, ("queryOnEnable", true), ("queryOnPlayerRosterEvents", true), ("playerNumber", 3));
            Count(query, "onPlayerNumberIsRegistered", calls);
            Count(query, "onPlayerNumberIsNotRegistered", calls);
            // Enabling runs the query at once. Player 3 is not yet registered, so this logs
            // onPlayerNumberIsNotRegistered.
            queryObject.SetActive(true);
            // Registering player 3 on device 1 raises a roster event, and the query answers
            // onPlayerNumberIsRegistered.
            PlayerRoster.RegisterLocalPlayer(3, 1);
            queryObject.SetActive(false);
            // Player 3 is deregistered while the query's object is inactive, so no roster answer
            // is logged and the list still holds two entries.
            PlayerRoster.Deregister(3);
            Assert.Equal(new[] { "onPlayerNumberIsNotRegistered", "onPlayerNumberIsRegistered" }, calls);
            // Re-enabling queries again and reports the player as not registered.
            queryObject.SetActive(true);
            Assert.Equal("onPlayerNumberIsNotRegistered", calls.Last());
        }

        [Fact]
        public void DecorationsRotateScrollAndCycleOnUnscaledTime()
        {
            EngineHost.Reset();
            Boot("Test");
            // With the time scale at 0, scaled time stands still, so any motion below shows these
            // components run on unscaled time.
            Time.timeScale = 0f;
            var canvas = Canvas();
            var rotatorObject = Inactive("Rotator", canvas);
            rotatorObject.transform.localEulerAngles = new Vector3(0f, 0f, 10f);
            // The starting z angle of 10 degrees is kept as an offset. After 25 frames the 0 to 90
            // curve adds 45 degrees, giving the expected 55.
            Add<UIRotator>(rotatorObject, ("AngleVsTime", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 90f))));
            rotatorObject.SetActive(true);
            var scroll = Inactive("Scroll", canvas);
            var image = scroll.AddComponent<RawImage>();
            // The scroll speed ramps up to 1 UV unit per second over 0.2 seconds, so the offset
            // after 25 frames (0.41) is a little less than it would be at full speed from the
            // start.
            var scroller = Add<RawImageUVScroll>(scroll, ("targetScrollSpeed", new Vector2(1f, 0f)), ("timeToReachTargetSpeed", 0.2f), ("scrollEnabled", true));
            scroll.SetActive(true);
            var cycler = Awake<TextOverTime>("Cycler", canvas, ("texts", new List<string> { "a", "b" }));
            var text = cycler.GetComponent<Text>();

            Frames(1);
            Assert.Equal("a", text.text);
            Frames(24);
            Assert.Equal(55f, rotatorObject.transform.localEulerAngles.z, 1);
            Assert.Equal("b", text.text);
            Assert.Equal(0.41f, image.uvRect.x, 3);
            Frames(30);
            // After 55 frames the angle is back between 10 and 13 degrees, near the starting
            // offset.
            Assert.InRange(rotatorObject.transform.localEulerAngles.z, 10f, 13f);
            // Once scrolling is disabled, the UV offset is given ten frames and then must stop
            // changing completely.
            scroller.SetScrollEnabled(false);
            Frames(10);
            var stopped = image.uvRect.x;
            Frames(5);
            Assert.Equal(stopped, image.uvRect.x);
            // SetStrings replaces the cycle list, and the new text shows on the next frame.
            cycler.SetStrings("x");
            Frames(1);
            Assert.Equal("x", text.text);
            // The time scale is static, so it is put back to 1 so later tests run at normal speed.
            Time.timeScale = 1f;
        }

        [Fact]
        public void ThePrivacyPageOpensOnceAfterASuccessfulFetch()
        {
            EngineHost.Reset();
            Boot("Test");
            // The acknowledgement key is cleared so the page counts as not yet shown, whatever
            // earlier runs saved.
            PlayerPrefs.DeleteKey("HasAcknowledgedAnalyticsDataPrivacyURL");
            var logs = new List<string>();
            Application.logMessageReceived += (message, stack, type) => logs.Add(message);
            var privacy = new GameObject("Privacy").AddComponent<UIShowDataPrivacyURL>();

            // With no URL in this environment variable the fetch fails. The failure is logged once
            // and the acknowledgement is not saved, so a later call can try again.
            Environment.SetEnvironmentVariable("STANDIN_DATA_PRIVACY_URL", null);
            privacy.OpenDataPrivacyUrl();
            Assert.StartsWith("Failed to get data privacy page URL", logs.Single());
            Assert.False(PlayerPrefs.HasKey("HasAcknowledgedAnalyticsDataPrivacyURL"));

            Environment.SetEnvironmentVariable("STANDIN_DATA_PRIVACY_URL", "https://privacy.test/");
            // The second call finds the acknowledgement saved by the first and opens nothing, so
            // the URL shows up in the log once.
            privacy.OpenDataPrivacyUrl();
            privacy.OpenDataPrivacyUrl();
            Environment.SetEnvironmentVariable("STANDIN_DATA_PRIVACY_URL", null);
            Assert.Equal(1, PlayerPrefs.GetInt("HasAcknowledgedAnalyticsDataPrivacyURL"));
            Assert.Equal(1, logs.Count(l => l == "OpenURL: https://privacy.test/"));
        }

        [Fact]
        public void TheSpacingLerperLaysOutActiveChildrenByNameAndEasesOnChange()
        {
            EngineHost.Reset();
            Boot("Test");
            var row = Inactive("Row", Canvas());
            // The children are created as C, A, B and activated before the lerper is added, so the
            // sort by name is what produces the A, B, C order.
            var children = new[] { "C", "A", "B" }.Select(n => Inactive(n, row.transform)).ToArray();
            foreach (var child in children) child.SetActive(true);
            Add<UISpacingLerper>(row, ("spacing", 50f), ("lerpRate", 10f), ("sortBy", UISpacingLerper.Order.Name));
            row.SetActive(true);
            Assert.Equal(new[] { "A", "B", "C" }, row.transform.Cast<Transform>().Select(t => t.name));
            // Three active children with spacing 50 are centred on the row: 50, 0 and -50, from
            // the first child to the last in sibling order.
            Assert.Equal(new[] { 50f, 0f, -50f }, row.transform.Cast<Transform>().Select(t => t.localPosition.x));

            // children[2] is B. Turning it off leaves two active children, whose targets become
            // ±25.
            children[2].SetActive(false);
            Frames(1);
            var a = row.transform.Find("A");
            // After one frame A has moved only part of the way from 50 toward 25, which shows the
            // position eases at lerpRate instead of snapping.
            Assert.InRange(a.localPosition.x, 25.1f, 49f);
            Frames(100);
            Assert.Equal(25f, a.localPosition.x, 2);
            Assert.Equal(-25f, row.transform.Find("C").localPosition.x, 2);

            var activator = Inactive("Activator", row.transform);
            // With childrenActive true, the activator turns on its child "Off" even though that
            // child was created inactive.
            Add<UIChildTransformActivator>(activator, ("childrenActive", true));
            Inactive("Off", activator.transform);
            activator.SetActive(true);
            Assert.True(activator.transform.GetChild(0).gameObject.activeSelf);
        }

        [Fact]
        public void BadgesShowTheirStateAndTheSavedCount()
        {
            EngineHost.Reset();
            Boot("Test");
            Levels();
            var canvas = Canvas();
            var go = Inactive("Badge", canvas);
            var images = new[] { "Empty", "Badge", "Overlay" }.Select(n => Awake<Image>(n, go.transform)).ToArray();
            var badge = Add<UIBadge>(go, ("Image_EmptySlot", images[0]), ("Image_Badge", images[1]), ("Image_Overlay", images[2]));
            go.SetActive(true);
            // Displayed shows the badge and its overlay and hides the empty slot; not displayed
            // does the opposite.
            badge.SetDisplayed(true);
            Assert.Equal(new[] { false, true, true }, images.Select(i => i.enabled));
            badge.SetDisplayed(false);
            Assert.Equal(new[] { true, false, false }, images.Select(i => i.enabled));

            // The story level 3 carrot badge is unlocked so the saved count includes at least this
            // badge. The text is then compared with the saved count instead of a fixed number.
            SaveSystem.Story.Badges.Unlock(LevelSystem.GetStoryLevel(3).CarrotBadge);
            var countObject = Inactive("Count", canvas);
            var text = countObject.AddComponent<Text>();
            countObject.AddComponent<UITextBadgeCount>();
            countObject.SetActive(true);
            Assert.Equal(SaveSystem.Story.Badges.Count.ToString(), text.text);

            var remote = Inactive("Remote", canvas);
            var remoteText = remote.AddComponent<Text>();
            // The remote count widget leaves the placeholder "-" untouched here, and nothing in
            // this test starts a session.
            remoteText.text = "-";
            remote.AddComponent<UIRemotePlayerBadgeCount>();
            remote.SetActive(true);
            Assert.Equal("-", remoteText.text);
        }

        /// <summary>
        /// Builds a UIUserSetting row with a value Text and Decrement and Increment focusables as
        /// children. Extra serialized fields are applied by name before the row is activated.
        /// </summary>
        private static UIUserSetting Row(Transform parent, SettingsType type, params (string, object)[] fields)
        {
            var go = Inactive("Row", parent);
            var value = Awake<Text>("Value", go.transform);
            var buttons = new[] { "Decrement", "Increment" }.Select(n => Awake<UIFocusable>(n, go.transform)).ToArray();
            var row = Add<UIUserSetting>(go, ("settingValue", value), ("buttonDecrement", buttons[0]), ("buttonIncrement", buttons[1]), ("settingsType", type));
            foreach (var (field, v) in fields) Set(row, field, v);
            go.SetActive(true);
            return row;
        }

        /// <summary>
        /// Reads a row as its displayed value and "decrement/increment" submit permission, so
        /// "True/False" means the row can step down but not up.
        /// </summary>
        private static string[] Row(UIUserSetting row) => new[]
        {
            row.GetComponentInChildren<Text>(true).text,
            row.transform.Find("Decrement").GetComponent<UIFocusable>().SubmitAllowed + "/" + row.transform.Find("Increment").GetComponent<UIFocusable>().SubmitAllowed,
        };

        [Fact]
        public void ASettingsRowStepsItsSettingAndGatesItsButtons()
        {
            EngineHost.Reset();
            Boot("Test");
            var canvas = Canvas();
            // VSync and the frame limit are set first so the rows start from a known state.
            Settings.Graphics.VSync.Set(1);
            Settings.Graphics.FrameLimit.Set(-1);
            var vsync = Row(canvas, SettingsType.Graphics, ("graphicsSettingType", GraphicsSetting.VSync));
            var frameLimit = Row(canvas, SettingsType.Graphics, ("graphicsSettingType", GraphicsSetting.FrameLimit));
            Assert.Equal(new[] { "On", "True/True" }, Row(vsync));
            // With VSync on, the frame limit row blocks both of its buttons.
            Assert.Equal("False/False", Row(frameLimit)[1]);
            vsync.Increment();
            // Stepping up from On gives Half, which is the top value, so Increment is gated off.
            Assert.Equal(new[] { "Half", "True/False" }, Row(vsync));
            vsync.Decrement();
            vsync.Decrement();
            // Two steps down reach Off, the bottom value, so Decrement is gated off.
            Assert.Equal(new[] { "Off", "False/True" }, Row(vsync));
            // The frame limit row has to be refreshed to notice that VSync is now off. After the
            // refresh it allows Decrement but still not Increment at -1.
            frameLimit.Refresh();
            Assert.Equal("True/False", Row(frameLimit)[1]);
            // VSync is put back to 1 because settings are static and would otherwise leak into
            // later tests.
            Settings.Graphics.VSync.Set(1);

            PlayerPrefs.DeleteKey("Settings.UITestToggle");
            var texts = new[] { "Off", "On" }.Select(n => Awake<Text>(n, canvas)).ToArray();
            // A custom bool setting stored under "UITestToggle" defaults to true. With separate
            // texts per value, the text at the value's index is shown: index 0 for false and index
            // 1 for true.
            var toggle = Row(canvas, SettingsType.Custom, ("customSettingType", CustomSettingValueType.Bool), ("customSettingName", "Toggle"),
                ("customSettingKey", "UITestToggle"), ("customSettingDefaultValue_Bool", true), ("seperateTextPerValue", true), ("textsForEachValue", texts));
            Assert.Equal(new[] { false, true }, texts.Select(t => t.gameObject.activeSelf));
            toggle.Decrement();
            Assert.Equal(new[] { true, false }, texts.Select(t => t.gameObject.activeSelf));
            // Decrementing writes false to the stored custom setting, not just to the display.
            Assert.False(((Setting<bool>)Settings.Custom.Get("UITestToggle")).GetValue());
        }

        [Fact]
        public void TextThemeAndWorldColoursStyleTheGraphics()
        {
            EngineHost.Reset();
            Boot("Menu", "Level_12");
            Levels();
            SceneSystem.LoadScene("Level_12");
            Frames(1);
            var canvas = Canvas();
            var colored = Inactive("Colored", canvas);
            var image = colored.AddComponent<Image>();
            colored.AddComponent<UIWorldColored>();
            colored.SetActive(true);
            // Level_12's world colour in the Levels data is (0.1, 0.5, 1), and UIWorldColored
            // applies it to the Image as soon as it is enabled.
            Assert.Equal(new Color(0.1f, 0.5f, 1f), image.color);
            var targeted = Inactive("Targeted", canvas);
            var targetImage = targeted.AddComponent<Image>();
            var target = targeted.AddComponent<SBM.UI.Utilities.Color.UIColorTarget>();
            targeted.AddComponent<UIWorldColored>();
            targeted.SetActive(true);
            // When a UIColorTarget is present the colour goes through it and arrives a frame
            // later, which is why one frame runs before this check.
            Frames(1);
            Assert.Equal(new Color(0.1f, 0.5f, 1f), targetImage.color);

            var label = Inactive("Label", canvas);
            var text = label.AddComponent<Text>();
            text.fontSize = 20;
            text.color = Color.red;
            label.AddComponent<Shadow>();
            label.AddComponent<Outline>();
            label.AddComponent<Outline>();
            // The theme is applied to text with font size 20 that already has one Shadow and two
            // Outlines.
            label.AddComponent<UI_SBMTheme_Text>();
            label.SetActive(true);
            // Outline derives from Shadow, so GetComponents<Shadow> returns both kinds. The theme
            // leaves exactly one Outline and one plain Shadow.
            var effects = label.GetComponents<Shadow>();
            Assert.Equal(2, effects.Length);
            var outline = effects.OfType<Outline>().Single();
            var shadow = effects.Single(e => !(e is Outline));
            Assert.Equal(0.3f, outline.effectDistance.x, 4);
            Assert.Equal(0.3f, outline.effectDistance.y, 4);
            Assert.Equal(0.6f, shadow.effectDistance.x, 4);
            Assert.Equal(-0.6f, shadow.effectDistance.y, 4);
            Assert.Equal(Color.black, shadow.effectColor);
            // The theme overrides the text's red colour with white.
            Assert.Equal(Color.white, text.color);
        }

        [Fact]
        public void OutsideASessionTheNetworkWidgetsShowTheOfflineState()
        {
            EngineHost.Reset();
            Boot("Test");
            Locales(("en", English));
            var canvas = Canvas();
            var calls = new List<string>();
            var counts = new List<(string, int)>();

            var shown = Awake<UIShowWhenInNetworkSession>("Shown", canvas);
            var button = Awake<UIFocusable>("Button", canvas);
            button.gameObject.AddComponent<UIFocusablePreventInputWhenNotNetworkHost>();
            // Input is turned off by hand. Outside a session the preventer turns it back on, and
            // the check below reads that.
            button.InputEnabled = false;

            var session = Awake<UINetworkSessionQuery>("Session", canvas);
            Count(session, "ifSessionExists", calls);
            Count(session, "ifSessionDoesNotExist", calls);
            session.QuerySessionExists();

            // The two cases are EqualTo and GreaterThan with no value set. With no remote users
            // only the EqualTo case fires, and it passes the count 0.
            var cases = new[] { UINetworkRemoteUserCountQuery.Compare.EqualTo, UINetworkRemoteUserCountQuery.Compare.GreaterThan }
                .Select(c => new UINetworkRemoteUserCountQuery.CountQuery { CountIs = c, Response = new UINetworkRemoteUserCountQuery.CountEvent() }).ToArray();
            cases[0].Response.AddListener(n => counts.Add(("== 0", n)));
            cases[1].Response.AddListener(n => counts.Add(("> 0", n)));
            var countQuery = Awake<UINetworkRemoteUserCountQuery>("Count", canvas, ("cases", cases));
            Count(countQuery, "onQuery", counts);
            Count(countQuery, "onNoCaseMatched", counts);
            countQuery.Query();

            var pingObject = Inactive("Ping", canvas);
            // Placeholder ping text that the component is expected to clear when there is no
            // session.
            pingObject.AddComponent<Text>().text = "12 ms";
            Add<UINetworkPing>(pingObject, ("pingRefreshTime", 0.1f));
            pingObject.SetActive(true);

            // The banner is shown by hand first, so the check that it is inactive proves
            // UINetworkTimingOutText hides it outside a session.
            var timingOut = Banner(canvas, out var timingOutText);
            timingOut.Show();
            Awake<UINetworkTimingOutText>("TimingOut", canvas, ("text", timingOutText), ("transitioner", timingOut));
            RegisterPlayerPrefabs();
            // A game manager with a 1-second round start delay exists so the waiting-for-players
            // text has a game to inspect.
            NewGameManager<TestGameManager>(c => c.RoundStartDelay = 1f);
            var waiting = Inactive("Waiting", canvas);
            Banner(waiting.transform, out _).Show();
            waiting.AddComponent<UINetworkWaitingForPlayersText>();
            waiting.SetActive(true);

            // Half a second covers several 0.1-second ping refreshes before all the offline checks
            // run.
            Seconds(0.5f);
            Assert.False(shown.gameObject.activeSelf);
            Assert.True(button.InputEnabled);
            Assert.Equal(new[] { "ifSessionDoesNotExist" }, calls);
            // The matching case's response is recorded before onQuery, and both receive 0.
            // onNoCaseMatched does not fire.
            Assert.Equal(new[] { ("== 0", 0), ("onQuery", 0) }, counts);
            Assert.Equal("", pingObject.GetComponent<Text>().text);
            Assert.False(timingOut.gameObject.activeSelf);
            Assert.False(waiting.transform.GetChild(0).gameObject.activeSelf);
        }

        [Fact]
        public void NetworkEventsReachTheInspectorEventsAndTheDisconnectToasts()
        {
            EngineHost.Reset();
            Boot("Test");
            Locales(("en", English));
            var canvas = Canvas();
            var calls = new List<string>();
            var counts = new List<(string, int)>();
            var responder = Awake<UINetworkEventResponder>("Responder", canvas);
            // Session-level events are recorded by name into calls. Events that carry an int go
            // into counts instead.
            foreach (var e in new[] { "onSessionStarted", "onSessionEnded", "onHostLeft", "onConnectionToHostTimedOut" }) Count(responder, e, calls);
            foreach (var e in new[] { "onRemotePlayerTimedOut", "onRemotePlayerManuallyDisconnected", "onRemoteUserCountChanged" }) Count(responder, e, counts);
            var userCount = Awake<UINetworkUserCountResponder>("UserCount", canvas);
            Count(userCount, "doThis", calls);

            var prefab = Inactive("Toast");
            prefab.AddComponent<Text>();
            prefab.AddComponent<UITransitioner>();
            var toasts = Awake<UINetworkPlayerDisconnectedText>("Toasts", canvas, ("textPrefab", prefab.GetComponent<Text>()), ("timeBeforeTextTransitionsOut", 0.1f),
                ("locString_PlayerTimedOut", Loc("TimedOut")), ("locString_PlayerTimedOut_ReplaceStr", "{name}"),
                ("locString_PlayerDisconnected", Loc("Left")), ("locString_PlayerDisconnected_ReplaceStr", "{name}"));

            Raise("OnSessionStarted");
            // User 7 disconnects by timing out. With this NetworkUserInfo the responder also
            // raises onHostLeft and onConnectionToHostTimedOut, and the user count responder fires
            // doThis.
            Raise("OnUserDisconnected", new NetworkUserId(7), new NetworkUserInfo(1, false, true), DisconnectReason.TimedOut);
            Raise("OnSessionEnded");
            Assert.Equal(new[] { "onSessionStarted", "onHostLeft", "onConnectionToHostTimedOut", "doThis", "onSessionEnded" }, calls);
            Assert.Equal(new[] { "onRemotePlayerTimedOut", "onRemoteUserCountChanged" }, counts.Select(c => c.Item1));
            var toast = toasts.transform.GetChild(0);
            // The {name} slot is filled with an empty string here, leaving " timed out".
            Assert.Equal(" timed out", toast.GetComponent<Text>().text);
            Assert.True(toast.gameObject.activeSelf);
            // The toast waits timeBeforeTextTransitionsOut (0.1 seconds) before transitioning out.
            // By the second half-second check it has been destroyed.
            Seconds(0.5f);
            Assert.True(toast.GetComponent<UITransitioner>().IsTransitioningOut);
            Seconds(0.5f);
            Assert.Equal(0, toasts.transform.childCount);

            // With the responder inactive, the manual disconnect still produces a " left" toast
            // but adds nothing to counts, which stays at the two entries from before.
            responder.gameObject.SetActive(false);
            Raise("OnUserDisconnected", new NetworkUserId(8), new NetworkUserInfo(2, false, false), DisconnectReason.ManualDisconnection);
            Assert.Equal(" left", toasts.transform.GetChild(0).GetComponent<Text>().text);
            Assert.Equal(2, counts.Count);
        }
    }
}
