/*
 * Exercises the menu and HUD components one at a time. The areas covered are focus and submission
 * with the menu keys, focus-driven visuals, colour targets, slide transitions, UI states, scalers,
 * localisation, game-manager and roster events, team panels, story results, quit, network panels,
 * player setup, and the level selectors. Each test starts from MenuStart and builds the few
 * GameObjects its component needs. It attaches counters or recorders to the component's UnityEvent
 * fields through the rig, then drives it with key presses, direct calls or stepped frames. The HUD
 * tests share a builder that registers local players with spawn points and creates a game manager
 * with short round delays, then hangs a canvas under it.
 */
using System.Collections.Generic;
using System.Linq;
using SBM.Shared;
using SBM.UI.Components;
using SBM.UI.Game;
using SBM.UI.Game.StoryMode;
using SBM.UI.MainMenu;
using SBM.UI.MainMenu.PartyMode;
using SBM.UI.MainMenu.StoryMode;
using SBM.Shared.Level;
using SBM.Shared.Save;
using SBM.Shared.UI;
using SBM.Shared.UI.Assets;
using SBM.UI.Localization;
using SBM.UI.Scaler;
using SBM.UI.Utilities.Color;
using SBM.UI.Utilities.Focus;
using SBM.UI.Utilities.State;
using SBM.UI.Utilities.Transitioner;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.MenuRig;
using static Tests.Shared.SharedRig;
using Cond = SBM.UI.Utilities.Focus.UIFocusableConditionHandler.Condition;
using CondType = SBM.UI.Utilities.Focus.UIFocusableConditionHandler.ConditionType;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void MenuKeysMoveFocusSubmitOncePerPressAndPassCancelToTheParent()
        {
            MenuStart();
            var parent = Focusable("Parent");
            var a = Focusable("A", parent.transform);
            var b = Focusable("B", parent.transform);
            // Only a right link from A to B is set, so a second right press while on B finds no
            // target.
            a.SetNavigationTarget_Right(b);
            // onSubmit records one bool per submit. The expected false-then-true shows that a
            // blocked submit is still reported, as false.
            var submits = Record<bool>(b, "onSubmit");
            var parentCancels = Count(parent, "onCancel");
            a.Focus();

            Press(KeyCode.RightArrow);
            Assert.Same(b, UIFocusable.FocusedObject);
            Assert.Equal("SE_UI_Navigation", LastSound);
            // A move with nowhere to go keeps focus on B and plays the invalid sound.
            Press(KeyCode.RightArrow);
            Assert.Same(b, UIFocusable.FocusedObject);
            Assert.Equal("SE_UI_Invalid", LastSound);

            b.SubmitAllowed = false;
            Press(KeyCode.Return);
            b.SubmitAllowed = true;
            Frames(3);
            // Holding Return for ten frames adds only one submit, so a held key does not repeat.
            Hold(KeyCode.Return, 10);
            Assert.Equal(new[] { false, true }, submits);
            Assert.Equal("SE_UI_Submit", LastSound);

            // With PassCancelToParent set, B's cancel raises the parent's onCancel once and plays
            // the cancel sound.
            b.PassCancelToParent = true;
            Press(KeyCode.Backspace);
            Assert.Equal(1, parentCancels());
            Assert.Equal("SE_UI_Cancel", LastSound);
        }

        [Fact]
        public void FocusGroupRaisesItsEventsAndRefocusesItsLastMember()
        {
            MenuStart();
            var m = new[] { Focusable("M0"), Focusable("M1"), Focusable("M2") };
            var outside = Focusable("Outside");
            var group = Add<UIFocusableGroup>(Node("Group"), ("group", m));
            var changes = Record<bool>(group, "onGroupFocusChanged");

            // Moving focus from M1 to M2 stays inside the group and raises nothing. Only entering
            // and leaving the group fire, as true and then false.
            m[1].Focus();
            m[2].Focus();
            outside.Focus();
            Assert.Equal(new[] { true, false }, changes);
            // FocusGroup returns to M2, the member that last had focus, and FocusOnGroupMember
            // picks a member by index.
            group.FocusGroup();
            Assert.Same(m[2], UIFocusable.FocusedObject);
            group.FocusOnGroupMember(0);
            Assert.Same(m[0], UIFocusable.FocusedObject);
            group.SetGroupSubmitAllowed(false);
            Assert.All(m, f => Assert.False(f.SubmitAllowed));
        }

        [Fact]
        public void FocusVisualsRampInWhileTheirConditionsHold()
        {
            MenuStart();
            var f = Focusable("Button");
            var go = f.gameObject;
            go.AddComponent<Outline>();
            var image = go.AddComponent<Image>();
            go.AddComponent<Mask>();
            // One Focused condition is shared by the outline, size and swing animators. The colour
            // shift adds a second condition, SubmitDisallowed.
            var focused = new[] { new Cond { Focusable = f, AnimateWhen = CondType.Focused } };
            var outline = Add<UIFocusableAnimOutline>(go, ("conditions", focused), ("duration", 0.1f),
                ("outlineWhenFocused", new UIFocusableAnimOutline.OutlineProperties { EffectColor = Color.red, EffectDistance = new Vector2(4, 4) }));
            Add<UIFocusableAnimSizeDelta>(go, ("conditions", focused), ("duration", 0.1f));
            Add<UIFocusableAnimSwingRot>(go, ("conditions", focused), ("duration", 0.1f), ("rotRate", 1f), ("swingAngle", 10f));
            var label = Node("Label", go.transform);
            label.AddComponent<Image>();
            var target = label.AddComponent<UIColorTarget>();
            Add<UIFocusableColorShift>(label, ("conditions", new[] { focused[0], new Cond { Focusable = f, AnimateWhen = CondType.SubmitDisallowed } }), ("shiftFactor", 0.5f));
            var rt = (RectTransform)go.transform;

            f.Focus();
            // Ten frames pass the 0.1 s ramps, so everything has reached its focused end. The
            // outline is red at distance 4, the image is red, the size has grown from 100 to 105,
            // and the swing angle is between 1 and 10 degrees.
            Frames(10);
            Assert.Equal(Color.red, go.GetComponent<Outline>().effectColor);
            Assert.Equal(new Vector2(4, 4), go.GetComponent<Outline>().effectDistance);
            Assert.Equal(Color.red, image.color);
            Assert.Equal(new Vector2(105, 105), rt.sizeDelta);
            Assert.InRange(rt.eulerAngles.z, 1f, 10f);
            // The shift factor of 0.5 appears only while both of its conditions hold. Focus alone
            // gives 0. After focus is released, with submit still disallowed, it is 0 again.
            Assert.Equal(0f, target.ShiftFactor);
            f.SubmitAllowed = false;
            Frames(1);
            Assert.Equal(0.5f, target.ShiftFactor);

            // Releasing focus ramps the outline back to black and the size back to 100.
            f.ReleaseFocus();
            Frames(10);
            Assert.Equal(Color.black, go.GetComponent<Outline>().effectColor);
            Assert.Equal(new Vector2(100, 100), rt.sizeDelta);
            Assert.Equal(0f, target.ShiftFactor);
        }

        [Fact]
        public void ColourTargetsEaseToTheShiftedTargetAndGroupsFanOut()
        {
            MenuStart();
            var image = Node("A").AddComponent<Image>();
            var a = image.gameObject.AddComponent<UIColorTarget>();
            var hidden = Node("B", active: false);
            hidden.AddComponent<Image>();
            var b = hidden.AddComponent<UIColorTarget>();
            var group = Add<UIColorTargetGroup>(Node("Group"), ("group", new UIColorTargetable[] { a, b }));

            // A is set to black with a shift factor of 1. Setting the group colour to (0.4, 0.2,
            // 0) leaves A's image black in that same call, while the inactive B takes the colour
            // at once.
            a.SetColorImmediate(Color.black);
            a.ShiftFactor = 1f;
            group.SetTargetColor(new Color(0.4f, 0.2f, 0f, 1f));
            Assert.Equal(Color.black, image.color);
            Assert.Equal(new Color(0.4f, 0.2f, 0f, 1f), hidden.GetComponent<Image>().color);
            // After 30 frames A has eased to r 0.8 and g 0.4, twice the set colour, which is what
            // its shift factor of 1 gives here.
            Frames(30);
            Assert.Equal(0.8f, image.color.r, 2);
            Assert.Equal(0.4f, image.color.g, 2);

            var asset = ScriptableObject.CreateInstance<ColorAsset>();
            Set(asset, "color", Color.blue);
            // Setting a ColorAsset immediately reaches both targets, the active one and the
            // inactive one.
            group.SetColorImmediate(asset);
            Assert.Equal(Color.blue, image.color);
            Assert.Equal(Color.blue, hidden.GetComponent<Image>().color);
        }

        [Fact]
        public void TransitionerSlidesInFromTheEdgeTakingFocusAndOutDeactivating()
        {
            MenuStart();
            var panel = Node("Panel", Canvas());
            ((RectTransform)panel.transform).sizeDelta = new Vector2(200, 100);
            var f = panel.AddComponent<UIFocusable>();
            var tr = panel.AddComponent<UITransitioner>();
            var rt = (RectTransform)panel.transform;
            var inEnd = Count(tr, "onTransition_InEnd");
            var outEnd = Count(tr, "onTransition_OutEnd");
            // Hidden first, so the slide starts from a hidden panel.
            tr.Hide();

            // Sliding in activates and focuses the panel at once, but its input stays off until
            // the slide ends. The start x of -1080 breaks down like the exit height below: 960 +
            // 100 (half the 200 width) + 20.
            tr.TransitionInFrom(Direction.Left);
            Assert.True(panel.activeSelf);
            Assert.Same(f, UIFocusable.FocusedObject);
            Assert.False(f.InputEnabled);
            Assert.Equal(-1080f, rt.anchoredPosition.x, 2);
            Frames(10);
            // After 10 frames the panel is mid-slide. After 21 frames in total it rests at zero,
            // its input is back on, and onTransition_InEnd has fired once.
            Assert.InRange(rt.anchoredPosition.x, -1000f, -80f);
            Frames(11);
            Assert.True(tr.IsTransitionedIn);
            Assert.Equal(Vector2.zero, rt.anchoredPosition);
            Assert.True(f.InputEnabled);
            Assert.Equal(1, inEnd());

            // Leaving through the top for 21 frames deactivates the panel at y 540 + 50 + 20,
            // where 50 is half its 100 height, and fires onTransition_OutEnd once.
            tr.TransitionOutTo(Direction.Top);
            Frames(21);
            Assert.False(panel.activeSelf);
            Assert.Equal(540f + 50f + 20f, rt.localPosition.y, 2);
            Assert.Equal(1, outEnd());
        }

        [Fact]
        public void CarouselOverlayAndStartTransitionsDriveTheirTransitioners()
        {
            MenuStart();
            var canvas = Canvas();
            var items = new[] { Node("Item0", canvas).AddComponent<UITransitioner>(), Node("Item1", canvas).AddComponent<UITransitioner>() };
            items[0].Show();
            items[1].Hide();
            var carousel = Add<UITransitionerCarousel>(Node("Carousel"), ("transitioners", items));
            // Switching the carousel to index 1 slides item 0 out, deactivating it, and slides
            // item 1 fully in within 21 frames.
            carousel.SetIndex(1);
            Frames(21);
            Assert.False(items[0].gameObject.activeSelf);
            Assert.True(items[1].IsTransitionedIn);

            var onStart = Node("OnStart", canvas);
            onStart.AddComponent<UITransitioner>();
            // UITransitionInOnStart starts the slide from the top on its first frame.
            Add<UITransitionInOnStart>(onStart, ("direction", Direction.Top));
            Frames(1);
            Assert.True(onStart.GetComponent<UITransitioner>().IsTransitioningIn);

            var caller = Focusable("Caller");
            var overlay = onStart.AddComponent<UITransitionerOverlay>();
            var called = Count(overlay, "onOverlayCalled");
            var dismissed = Count(overlay, "onOverlayDismissed");
            overlay.ShowOverlay(caller);
            // Focus moves elsewhere while the overlay is up. ReturnFocusToCaller must bring it
            // back to the focusable given to ShowOverlay.
            Focusable("Elsewhere").Focus();
            overlay.DismissOverlay();
            overlay.ReturnFocusToCaller();
            Assert.Equal((1, 1), (called(), dismissed()));
            Assert.Same(caller, UIFocusable.FocusedObject);
        }

        [Fact]
        public void StateResponderAnswersTheGlobalStateOrItsDefault()
        {
            MenuStart();
            var a = ScriptableObject.CreateInstance<UIState>();
            var b = ScriptableObject.CreateInstance<UIState>();
            var response = new UIStateResponse();
            var onA = new UnityEvent();
            int aCount = 0;
            onA.AddListener(() => aCount++);
            Set(response, "whenStateIs", a);
            Set(response, "doThis", onA);
            // A is made the global state before the responder exists, so the query on start
            // matches it.
            a.SetAsGlobalState();
            // Built inactive so its fields are set before it first runs. Activating it and running
            // one frame performs the start query, which brings aCount to 1.
            var go = Node("Responder", active: false);
            var responder = Add<UIStateResponder>(go, ("responses", new[] { response }), ("queryGlobalStateOnStart", true),
                ("respondToLiveUpdates", true), ("useDefaultOnUnmatchedQuery", true));
            var defaults = Count(responder, "defaultResponse");
            var post = Count(responder, "onPostQuery");
            go.SetActive(true);
            Frames(1);
            Assert.Equal(1, aCount);

            // The live change to B matches no response, so the default response fires. onPostQuery
            // has now fired twice: once for the start query and once for this update.
            b.SetAsGlobalState();
            Assert.Equal((1, 1, 2), (aCount, defaults(), post()));
            // An inactive responder ignores live updates, so switching back to A leaves aCount at
            // 1.
            go.SetActive(false);
            a.SetAsGlobalState();
            Assert.Equal(1, aCount);
        }

        [Fact]
        public void ScalerPulsesUpOnSubmitAndDownOnAFailedSubmit()
        {
            MenuStart();
            var f = Focusable("Button");
            var scaler = Add<UIScaler>(f.gameObject, ("focusable", f), ("scaleWithMusic", false));
            var t = f.transform;
            f.Focus();

            // A submit pulses the scale up. It peaks between 1.15 and 1.2 within 8 frames and
            // settles back to 1 after 30 more.
            Press(KeyCode.Return);
            var peak = 0f;
            for (int i = 0; i < 8; i++) { Frames(1); peak = Mathf.Max(peak, t.localScale.x); }
            Assert.InRange(peak, 1.15f, 1.2f);
            Frames(30);
            Assert.Equal(1f, t.localScale.x, 2);

            // A blocked submit pulses the scale down instead, to a low between 0.9 and 0.93.
            f.SubmitAllowed = false;
            Press(KeyCode.Return);
            var low = 1f;
            for (int i = 0; i < 10; i++) { Frames(1); low = Mathf.Min(low, t.localScale.x); }
            Assert.InRange(low, 0.9f, 0.93f);
        }

        [Fact]
        public void ScaleAnimLoopsItsCurvesOnTheStartingScale()
        {
            MenuStart();
            var go = Node("Anim");
            // The X curve rises 0 to 1 and the Y curve 0 to 0.5 over one time unit, both added to
            // the starting scale of 1. After 25 frames x is 1.5 and y is 1.25, each being 1 plus
            // its curve's value at 0.5.
            var curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            Add<UIScaleAnim>(go, ("TimeVsScaleX", curve), ("TimeVsScaleY", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.5f))));
            Frames(25);
            Assert.Equal(1.5f, go.transform.localScale.x, 2);
            Assert.Equal(1.25f, go.transform.localScale.y, 2);
            // 27 more frames carry the animation past the curves' end. The loop restarts, bringing
            // x back to between 1 and 1.05.
            Frames(27);
            Assert.InRange(go.transform.localScale.x, 1f, 1.05f);
        }

        [Fact]
        public void LocalizedFontFollowsTheSelectedLocale()
        {
            MenuStart();
            var locales = LocalizationSettings.AvailableLocales.Locales;
            // The global locale list is replaced with en and ja. It is cleared again at the end
            // because the localisation settings outlive this test.
            locales.Clear();
            var en = Locale.CreateLocale("en");
            var ja = Locale.CreateLocale("ja");
            locales.Add(en);
            locales.Add(ja);
            LocalizationSettings.SelectedLocale = en;
            var fonts = new[] { new Font { name = "Latin" }, new Font { name = "Kana" } };
            // Each locale's Fonts table maps the same Main key to a different font, so the Text's
            // font shows which locale is live.
            LocalizationSettings.RegisterAssetTable(en, "Fonts", new Dictionary<string, Object> { ["Main"] = fonts[0] });
            LocalizationSettings.RegisterAssetTable(ja, "Fonts", new Dictionary<string, Object> { ["Main"] = fonts[1] });
            var go = Node("Text");
            var text = go.AddComponent<Text>();
            Add<LocalizedFontEvent>(go, ("localizedFont", new LocalizedFontEvent.LocalizedFont { TableReference = "Fonts", TableEntryReference = "Main" }));

            Frames(1);
            Assert.Same(fonts[0], text.font);
            LocalizationSettings.SelectedLocale = ja;
            Frames(1);
            Assert.Same(fonts[1], text.font);
            // The font component is destroyed and a frame is run before the selected locale is
            // cleared.
            Object.Destroy(go);
            Frames(1);
            LocalizationSettings.SelectedLocale = null;
            locales.Clear();
        }

        /// <summary>
        /// Registers players 1 to n as local players on indices 0 to n-1, each with a spawn point.
        /// It then creates a game manager whose round starts 0.2 s after a reset and ends 0.1 s
        /// after ending. The test's configure runs after these defaults, so it can override them.
        /// </summary>
        private static TestGameManager Hud(out GameObject hud, System.Action<GameManagerConfig> configure, GameModeType mode = GameModeType.None, int players = 2)
        {
            MenuStart();
            RegisterPlayerPrefabs();
            for (int i = 1; i <= players; i++)
            {
                SpawnPoint(i);
                PlayerRoster.RegisterLocalPlayer(i, i - 1);
            }
            var gm = NewGameManager<TestGameManager>(c => { c.RoundAutostartsAfterReset = true; c.RoundStartDelay = 0.2f; c.RoundEndDelay = 0.1f; configure(c); }, g => g.Mode = mode);
            // The HUD node, with its Canvas, hangs under the game manager, and each test adds its
            // HUD components to it.
            hud = Node("HUD", gm.transform);
            hud.AddComponent<Canvas>();
            return gm;
        }

        /// <summary>
        /// Creates a Text on its own node. When scaler is true, a UIScaler with music scaling off
        /// is added, for labels the tests expect to pulse.
        /// </summary>
        private static Text Label(string name, Transform parent, bool scaler = false)
        {
            var text = Node(name, parent).AddComponent<Text>();
            if (scaler) Add<UIScaler>(text.gameObject, ("scaleWithMusic", false));
            return text;
        }

        [Fact]
        public void HudEventsQueriesAndInputGateFollowTheRound()
        {
            // Deathmatch with a round-start timer and three lives, using the builder's default two
            // players.
            var gm = Hud(out var hud, c => { c.TimerEnabledOnRoundStart = true; c.LivesEnabled = true; c.MaxPlayerLives = 3; }, GameModeType.Deathmatch);
            var ev = hud.AddComponent<UIGameManagerEvents>();
            var log = new List<string>();
            // Each listener logs its own field name, so the log keeps the order in which the
            // round's events fired.
            foreach (var e in new[] { "onRoundReset", "onRoundStarting", "onRoundStart", "onTimerStarted", "onRoundEnding", "onRoundEnd", "onGamePaused", "onGameResumed" })
                Get<UnityEvent>(ev, e).AddListener(() => log.Add(e));
            var deaths = Record<int>(ev, "onPlayerDeath");
            // This query answers only while the round state is Started.
            var stateQuery = Add<UIGameManagerRoundStateQuery>(hud, ("onlyRespondWhenRoundStateIs", true), ("roundState", new[] { RoundState.Started }));
            var answered = Record<RoundState>(stateQuery, "response");
            var gate = hud.AddComponent<UIPlayersInputEnabler>();

            // Two frames in, the round has not started yet, because of the 0.2 s start delay. The
            // first query records nothing, and turning the gate on still leaves player 1's input
            // off.
            Frames(2);
            stateQuery.Query();
            gate.PlayerInputEnabled = true;
            Assert.False(Player.GetByNumber(1).Input.enabled);
            // After 0.3 s the round has started. The second query records Started, and the gate
            // now switches player 2's input off and on.
            Seconds(0.3f);
            stateQuery.Query();
            Assert.Equal(new[] { RoundState.Started }, answered);
            gate.PlayerInputEnabled = false;
            Assert.False(Player.GetByNumber(2).Input.enabled);
            gate.PlayerInputEnabled = true;
            Assert.True(Player.GetByNumber(2).Input.enabled);

            var config = hud.AddComponent<UIGameManagerConfigQuery>();
            // Each config flag records one bool per query: teams off, lives on, and timer on at
            // round start.
            var flags = new[] { "teamsEnabled", "livesEnabled", "timerEnabledOnRoundStart" }.Select(f => Record<bool>(config, f)).ToArray();
            config.Query();
            Assert.Equal(new[] { false, true, true }, flags.Select(f => f.Single()));
            var modeQuery = new UIGameModeQuery.GameModeQuery { GameMode = GameModeType.Deathmatch, Response = new UnityEvent() };
            int modeAnswers = 0;
            modeQuery.Response.AddListener(() => modeAnswers++);
            // queryOnEnabled answers as soon as the component is added under the active HUD, so
            // one Deathmatch answer arrives without a Query call.
            Add<UIGameModeQuery>(Node("ModeQuery", hud.transform), ("cases", new[] { modeQuery }), ("queryOnEnabled", true));
            Assert.Equal(1, modeAnswers);

            // Pausing and resuming both fire their events. Once pausing is disabled, a further
            // pause request leaves the game unpaused.
            ev.SetGamePaused(true);
            ev.SetGamePaused(false);
            ev.SetPausingEnabled(false);
            ev.SetGamePaused(true);
            Assert.False(gm.IsPaused);
            // onPlayerDeath reports the number of the player who died, here 2.
            Player.GetByNumber(2).Kill(DeathType.Falling);
            Assert.Equal(new[] { 2 }, deaths);
            // Ending the round, waiting past the 0.1 s end delay and resetting completes the
            // sequence. In it the timer event lands between starting and start, and only the first
            // nine log entries are compared.
            gm.End();
            Seconds(0.2f);
            ev.ResetGameRound();
            Frames(2);
            Assert.Equal(new[] { "onRoundReset", "onRoundStarting", "onTimerStarted", "onRoundStart", "onGamePaused", "onGameResumed", "onRoundEnding", "onRoundEnd", "onRoundReset" }, log.Take(9));
        }

        [Fact]
        public void RosterQueriesAndTeamEventsAnswerRegistrations()
        {
            // Two players with teams enabled.
            var gm = Hud(out var hud, c => c.TeamsEnabled = true);
            Frames(3);
            var rosterEvents = hud.AddComponent<UIPlayerRosterEvent>();
            var registered = Record<int>(rosterEvents, "onPlayerRegistered");
            var deregistered = Record<int>(rosterEvents, "onPlayerDeregistered");
            var unbalanced = Count(hud.AddComponent<UITeamEvents>(), "onTeamsUnbalanced");
            // This case matches three or more players and records the count found on each roster
            // event.
            var many = new UIPlayerCountQuery.PlayerCountQuery { PlayerCountIs = UIPlayerCountQuery.Compare.GreaterThanOrEqualTo, Value = 3, Response = new PlayerCountEvent() };
            var counted = new List<int>();
            many.Response.AddListener(counted.Add);
            var countQuery = Add<UIPlayerCountQuery>(Node("CountQuery", hud.transform), ("cases", new[] { many }), ("queryOnPlayerRosterEvent", true));
            var unmatched = Record<int>(countQuery, "onNoCaseMatched");

            // Registering player 3 gives a count of 3, which matches. Deregistering gives 2, which
            // goes to onNoCaseMatched. Neither change reports unbalanced teams.
            PlayerRoster.RegisterLocalPlayer(3, 2);
            PlayerRoster.Deregister(3);
            Assert.Equal(new[] { 3 }, registered);
            Assert.Equal(new[] { 3 }, deregistered);
            Assert.Equal(new[] { 3 }, counted);
            Assert.Equal(new[] { 2 }, unmatched);
            Assert.Equal(0, unbalanced());
            // Removing player 2 leaves one player and raises the unbalanced event once.
            PlayerRoster.Deregister(2);
            Assert.Equal(1, unbalanced());
        }

        [Fact]
        public void TimersLivesAndTitleShowTheRound()
        {
            // Basketball with a timer, three lives, and automatic respawn after one second.
            var gm = Hud(out var hud, c => { c.TimerEnabledOnRoundStart = true; c.LivesEnabled = true; c.MaxPlayerLives = 3; c.AutoRespawn = true; c.PlayerRespawnDelay = 1f; }, GameModeType.Basketball);
            var timer = Label("Timer", hud.transform);
            timer.gameObject.AddComponent<UITransitioner>();
            timer.gameObject.AddComponent<UIGameManagerTimer>();
            var story = Label("StoryTimer", hud.transform);
            story.gameObject.AddComponent<UIStoryModeTimer>();
            var lives = Label("Lives", hud.transform, scaler: true);
            Add<UIPlayerLives>(lives.gameObject, ("playerNumber", 1));
            var title = Label("Title", hud.transform);
            Add<UIGameModeTitle>(title.gameObject, ("text", title), ("locString_GameMode_Basketball", new LocalizedString("Modes", "Basketball")));

            Frames(2);
            // The lives label starts at the maximum, 3, and the title shows the Basketball string.
            Assert.Equal("3", lives.text);
            Assert.Equal("Basketball", title.text);
            // After a second the round is running. The timer has slid in and shows the game
            // manager's milliseconds in stopwatch form, and the story timer has moved off zero.
            Seconds(1f);
            Assert.True(timer.gameObject.GetComponent<UITransitioner>().IsTransitionedIn);
            Assert.Equal(Torviza.Utilities.TimeConverter.GetStopwatchString(gm.TimerMilliseconds), timer.text);
            Assert.NotEqual("00:00:00", story.text);

            // A death drops the lives label to 2 and pulses its scaler away from 1. The story
            // timer then blinks, with its text disabled on 5 to 25 of the next 30 frames.
            Player.GetByNumber(1).Kill(DeathType.Falling);
            Frames(1);
            Assert.Equal("2", lives.text);
            Assert.NotEqual(1f, lives.transform.localScale.x);
            var blinks = 0;
            for (int i = 0; i < 30; i++) { Frames(1); if (!story.enabled) blinks++; }
            Assert.InRange(blinks, 5, 25);
            // Ending the round deactivates the timer within 0.6 s.
            gm.End();
            Seconds(0.6f);
            Assert.False(timer.gameObject.activeSelf);
        }

        [Fact]
        public void TeamScoresAndTheWinnerPanelShowTheWinningTeam()
        {
            // Teams are on, and the round ends when a team's score reaches the limit of 2.
            var gm = Hud(out var hud, c => { c.TeamsEnabled = true; c.ScoreLimit = 2; c.EndRoundOnScoreLimit = true; c.TeamWinsBy = GameManagerConfig.WinningTeamType.ScoreHitsLimit; });
            var icons = Enumerable.Range(1, 4).Select(i => Node("Icon" + i, hud.transform).transform).ToArray();
            var lerpers = new[] { Node("Left", hud.transform).AddComponent<UISpacingLerper>(), Node("Right", hud.transform).AddComponent<UISpacingLerper>() };
            var texts = new[] { Label("LeftScore", hud.transform, scaler: true), Label("RightScore", hud.transform, scaler: true) };
            var images = new[] { Node("LeftImage", hud.transform).AddComponent<Image>(), Node("RightImage", hud.transform).AddComponent<Image>() };
            var hidden = Node("Hidden", hud.transform).transform;
            // Four icons for four slots. With two players registered, slot 4's icon is expected
            // under the hidden parent.
            Add<UITeamScores>(Node("Scores", hud.transform), ("leftTeamScoreText", texts[0]), ("rightTeamScoreText", texts[1]), ("leftTeamImage", images[0]),
                ("rightTeamImage", images[1]), ("leftTeamPlayers", lerpers[0]), ("rightTeamPlayers", lerpers[1]), ("hiddenPlayersTransform", hidden), ("playerIcons", icons));
            var winnerText = Label("Winner", hud.transform);
            var winners = Node("Winners", hud.transform).AddComponent<UISpacingLerper>().transform;
            var losers = Node("Losers", hud.transform).transform;
            var players = Enumerable.Range(1, 4).Select(i => Node("Player" + i, hud.transform).transform).ToArray();
            Add<UIRoundWinnerHandler>(Node("WinnerPanel", hud.transform), ("winnerText", winnerText), ("players", players), ("winners", winners), ("losers", losers),
                ("locString_xTeamWins", new LocalizedString("UI", "{team} wins")), ("locString_xTeamWins_replaceStr", "{team}"),
                ("locString_teamRed", new LocalizedString("UI", "Red")), ("locString_teamBlue", new LocalizedString("UI", "Blue")));
            Seconds(0.3f);

            // Blue's side is read from the game manager, so the checks hold whichever side blue is
            // placed on.
            int blueSide = gm.LeftTeam == Team.Blue ? 0 : 1;
            Assert.Equal(SBM.Shared.UI.UITheme.Color_Team_Blue, images[blueSide].color);
            // Player 2's icon goes to blue's lerper and player 1's icon to the other side.
            Assert.Same(lerpers[blueSide].transform, icons[1].parent);
            Assert.Same(lerpers[1 - blueSide].transform, icons[0].parent);
            Assert.Same(hidden, icons[3].parent);
            // Scoring 1 for blue shows 1 on blue's side and pulses that text above 1.05 within
            // three frames.
            gm.Score(Team.Blue, 1);
            Assert.Equal("1", texts[blueSide].text);
            Frames(3);
            Assert.True(texts[blueSide].transform.localScale.x > 1.05f);

            // Reaching the limit ends the round. The winner text wraps Blue in a colour tag made
            // from the theme's blue as an RGB hex string, player 2 moves to the winners and player
            // 1 to the losers.
            gm.Score(Team.Blue, 2);
            Seconds(0.2f);
            var blue = ColorUtility.ToHtmlStringRGB(SBM.Shared.UI.UITheme.Color_Team_Blue);
            Assert.Equal($"<color=#{blue}>Blue</color> wins", winnerText.text);
            Assert.Same(winners, players[1].parent);
            Assert.Same(losers, players[0].parent);
        }

        [Fact]
        public void StoryResultsShowTheLevelTimesBadgesAndNextLevel()
        {
            // Level_2 loads as the current story level on a fresh save.
            MenuStart("Menu", "Level_1", "Level_2", "Level_3");
            Tests.UI.UIRig.Levels();
            FreshSave();
            SceneSystem.LoadScene("Level_2");
            Frames(2);
            var root = Canvas();
            var fader = Tests.UI.UIRig.Fader(root);
            var name = Label("Name", root);
            Add<UIStoryLevelName>(name.gameObject, ("text", name), ("locString_LevelNumber", new LocalizedString("UI", "Level #")), ("locStringToReplace", "#"));
            var requirement = Label("Requirement", root);
            requirement.gameObject.AddComponent<UINextLevelBadgeRequirement>();
            var details = new[] { Label("Target", root), Label("Record", root), Label("Diff", root) };
            var newRecord = Node("NewRecord", root).AddComponent<UITransitioner>();
            var times = Add<UIStoryTimeDetails>(Node("Times", root), ("timeAttackTarget", details[0]), ("timeRecord", details[1]), ("newRecord", newRecord), ("newRecordDiff", details[2]));
            var badgeSlots = new[] { Node("Completion", root).AddComponent<UITransitioner>(), Node("Carrot", root).AddComponent<UITransitioner>(), Node("TimeAttack", root).AddComponent<UITransitioner>() };
            var level = LevelSystem.GetStoryLevel(2);
            // Only the carrot badge is unlocked before the badges component exists, so only its
            // slot is shown.
            SaveSystem.Story.Badges.Unlock(level.CarrotBadge);
            var badges = Add<UIStoryBadges>(Node("Badges", root), ("badgeCompletion", badgeSlots[0]), ("badgeCarrot", badgeSlots[1]), ("badgeTimeAttack", badgeSlots[2]));
            var query = Node("Next", root).AddComponent<UIStoryNextLevelQuery>();
            var lockedLocally = Count(query, "ifNextLevelIsLockedByLocalPlayer");
            var unlocked = Count(query, "ifNextLevelIsUnlocked");
            Frames(1);

            // Expected values: level number 2, an unlock requirement of 2, a 4800 ms time-attack
            // target in stopwatch form, and no record yet.
            Assert.Equal("Level 2", name.text);
            Assert.Equal("2", requirement.text);
            Assert.Equal(Torviza.Utilities.TimeConverter.GetStopwatchString(4800), details[0].text);
            Assert.Equal("--:--:--", details[1].text);
            Assert.Equal(new[] { false, true, false }, badgeSlots.Select(b => b.gameObject.activeSelf));
            // Setting a record of 3000 and then a better 2500 gives a diff of 500, shown with a
            // leading minus, and starts the new-record slide.
            SaveSystem.Story.SetTimeRecord(level, 3000);
            times.Refresh();
            SaveSystem.Story.SetTimeRecord(level, 2500);
            times.Refresh();
            Assert.Equal("-" + Torviza.Utilities.TimeConverter.GetStopwatchString(500), details[2].text);
            Assert.True(newRecord.IsTransitioningIn);

            // The query is run once before completion and once after. One answer reports the next
            // level locked by the local player and the other reports it unlocked.
            query.Query();
            SaveSystem.Story.Badges.Unlock(level.CompletionBadge);
            // DoUnlockAnims slides in the newly unlocked completion slot.
            badges.DoUnlockAnims();
            Assert.True(badgeSlots[0].IsTransitioningIn);
            query.Query();
            Assert.Equal((1, 1), (lockedLocally(), unlocked()));
            // Level 3 is build index 3 in this scene list.
            query.GoToNextLevel();
            Assert.Equal(3, SceneSystem.TargetSceneIndex);
        }

        [Fact]
        public void QuitFadesOutAndEndsTheProgramAfterThreeSeconds()
        {
            MenuStart();
            var root = Canvas();
            var fader = Tests.UI.UIRig.Fader(root);
            var quit = Node("Quit", root).AddComponent<UI_MainMenu_Quit>();
            Frames(1);
            // Quitting plays the cancel sound and starts a fade. The quit request is not made at
            // 2.9 s but is by 3.1 s.
            quit.QuitGame();
            Assert.Equal("SE_UI_Cancel", LastSound);
            Assert.True(fader.IsFading);
            Seconds(2.9f);
            Assert.False(EngineHost.QuitRequested);
            Seconds(0.2f);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void JoinInviteAndErrorPanelsFailWithoutANetworkService()
        {
            MenuStart();
            var root = Canvas();
            var status = new[] { Label("Connecting", root), Label("Connected", root), Label("Error", root) };
            // With a timeoutMax of 0.5, failure is still not reported at 2.4 s, while the
            // connecting text shows. It is reported once by 3.1 s.
            var connector = Add<UINetworkGameConnector>(Node("Connector", root), ("timeoutMax", 0.5f), ("statusText_Connecting", status[0]), ("statusText_Connected", status[1]), ("statusText_Error", status[2]));
            var failed = Count(connector, "onConnectionFailed");
            connector.BeginConnection();
            Seconds(2.4f);
            Assert.Equal(0, failed());
            Assert.True(status[0].gameObject.activeSelf);
            Seconds(0.7f);
            Assert.Equal(1, failed());

            var error = Node("Error", root);
            var message = Label("Message", error.transform);
            message.gameObject.AddComponent<UITransitioner>();
            var networkError = error.AddComponent<UINetworkError>();
            // The error panel puts the message in its child Text and slides that Text in.
            networkError.ShowErrorMessage("Host left");
            Assert.Equal("Host left", message.text);
            Assert.True(message.GetComponent<UITransitioner>().IsTransitioningIn);

            var invite = Node("Invite", root);
            invite.AddComponent<UIFocusable>();
            // Each invite status text is bound to its named field. With no network service, the
            // invitation shows the can't-connect text rather than the connecting text, and the
            // invite's input stays enabled.
            var inviteTexts = new[] { "textStatus_Connecting", "textStatus_Error_CantConnectToNetworkService", "textStatus_WaitingForFriend", "textStatus_Player2Joining", "textStatus_Player2Joined", "textStatus_Starting", "textStatus_InvitationCancelled" }
                .Select(f => (f, (object)Label(f, invite.transform))).ToArray();
            var icons = new[] { ("iconP1", (object)Node("P1", invite.transform).AddComponent<UITransitioner>()), ("iconP2", (object)Node("P2", invite.transform).AddComponent<UITransitioner>()) };
            var inviter = Add<UIStoryNetworkInvite>(invite, inviteTexts.Concat(icons).ToArray());
            inviter.BeginInvitation();
            Frames(2);
            Assert.True(((Text)inviteTexts[1].Item2).gameObject.activeSelf);
            Assert.False(((Text)inviteTexts[0].Item2).gameObject.activeSelf);
            Assert.True(invite.GetComponent<UIFocusable>().InputEnabled);
            var cancelled = Count(inviter, "onInviteCancelled");
            // Cancelling raises onInviteCancelled within 1.1 s and shows the cancelled text.
            inviter.OnCancelButton();
            Seconds(1.1f);
            Assert.Equal(1, cancelled());
            Assert.True(((Text)inviteTexts[6].Item2).gameObject.activeSelf);
        }

        [Fact]
        public void PlayerSetupBindsAPressedDeviceAndTeamSelectSwapsTheTeams()
        {
            MenuStart();
            var root = Canvas();
            // Each name label replaces # in the Player # string with its own player number.
            var names = Enumerable.Range(1, 4).Select(i => { var t = Label("Name" + i, root); return Add<UIPlayerName>(t.gameObject, ("playerNumber", i), ("text", t), ("locString_PlayerX_replaceStr", "#"), ("locString_PlayerX", new LocalizedString("UI", "Player #"))); }).ToArray();
            var buttons = Enumerable.Range(1, 4).Select(i => { var f = Focusable("Button" + i, root); Label("Sign", f.transform); return f; }).ToArray();
            var setup = Add<UIPartyModePlayerSetup>(Node("Setup", root), ("playerNames", names), ("addRemovePlayerButtons", buttons));
            Frames(1);
            // An open slot's sign is +. Submitting slot 2 shows ? and disables its button while it
            // waits for a device.
            Assert.Equal("+", buttons[1].GetComponentInChildren<Text>().text);

            setup.OnAddRemovePlayerButton_Submit(2);
            Assert.Equal("?", buttons[1].GetComponentInChildren<Text>().text);
            Assert.False(buttons[1].InputEnabled);
            // Player index 1 gets a Start map with Pause on Space. Pressing Space binds device 1
            // to player 2, sets the sign to - and names the label Player 2.
            Rewired.ReInput.players.GetPlayer(1).controllers.maps.AddDefaultMap("Start", Rewired.ControllerType.Keyboard, ("Pause", "Space"));
            Press(KeyCode.Space);
            Assert.Equal(1, PlayerRoster.GetProfile(2).InputDeviceIndex);
            Assert.Equal("-", buttons[1].GetComponentInChildren<Text>().text);
            Assert.True(buttons[1].InputEnabled);
            Assert.Equal("Player 2", names[1].GetComponent<Text>().text);
            // Setup is disabled before player 1 is registered by hand, on device 0.
            setup.enabled = false;
            PlayerRoster.RegisterLocalPlayer(1, 0);

            var slots = Enumerable.Range(1, 4).Select(i => { var g = Node("Slot" + i, root); g.AddComponent<Image>(); return g.AddComponent<UIColorTarget>(); }).ToArray();
            var red = Node("Red", root).AddComponent<UISpacingLerper>();
            var blue = Node("Blue", root).AddComponent<UISpacingLerper>();
            var selector = Add<UITeamSelector>(Node("Teams", root), ("noTeam", Node("NoTeam", root).transform), ("redTeam", red), ("blueTeam", blue), ("players", slots));
            Frames(1);
            // With two players, slot 1 starts on blue and slot 3, having no player, is hidden.
            Assert.Same(blue.transform, slots[0].transform.parent);
            Assert.False(slots[2].gameObject.activeSelf);
            // Device 0 is P1's (local index 1), not P2's (local index 0, device 1).
            selector.SetRedTeam_ForPlayerWithInputDeviceIndex(0);
            Frames(1);
            // Putting player 1 on red leaves player 2 on blue. The move plays the navigation
            // sound.
            Assert.Equal((Team.Red, Team.Blue), (PlayerRoster.GetProfile(1).Team, PlayerRoster.GetProfile(2).Team));
            Assert.Same(red.transform, slots[0].transform.parent);
            Assert.Equal("SE_UI_Navigation", LastSound);

            // Submitting slot 2 again removes player 2 and hides its team slot.
            setup.OnAddRemovePlayerButton_Submit(2);
            Assert.False(PlayerRoster.PlayerIsRegistered(2));
            Assert.False(slots[1].gameObject.activeSelf);
        }

        [Fact]
        public void WorldAndLevelSelectLockByBadgesAndStartTheLevel()
        {
            MenuStart("Menu", "Level_1", "Level_2");
            Tests.UI.UIRig.Levels();
            FreshSave();
            var selector = Node("Worlds").AddComponent<UIWorldSelector>();
            var selected = Record<int>(selector, "onWorldSelected");
            var locked = Count(selector, "onSelectedWorldIsLockedLocally");
            var open = Count(selector, "onSelectedWorldIsUnlocked");
            // On a fresh save, world index 1 and the world of level 3 (index 0) are selected in
            // turn. One selection is reported locked and the other unlocked.
            selector.SetSelectedWorldIndex(1);
            selector.SetSelectedWorldIndexByLevel(3);
            Assert.Equal(new[] { 1, 0 }, selected);
            Assert.Equal((1, 1), (locked(), open()));

            // The buttons are built under an inactive group, which is activated only once its
            // focus group and level-buttons component exist.
            var group = Node("Buttons", active: false);
            var buttons = Enumerable.Range(0, 2).Select(i =>
            {
                var f = Focusable("Level" + i, group.transform);
                // Each button's parts are named child nodes, and the assertions later look them up
                // by those names.
                var parts = new[] { "badges", "completionBadge", "carrotBadge", "timeAttackBadge", "levelLock" }.Select(p => (p, (object)Node(p, f.transform))).ToList();
                parts.Add(("levelNumberText", Label("Number", f.transform)));
                parts.Add(("levelUnlockRequirement", Label("Requirement", f.transform)));
                parts.Add(("levelLockedPlayerIcon", Node("Icon", f.transform).AddComponent<SBM.UI.Components.PlayerIcon.UIPlayerIcon>()));
                Add<UIStoryLevelButton>(f.gameObject, parts.ToArray());
                return f;
            }).ToArray();
            group.AddComponent<UIFocusableGroup>().group = buttons;
            var levelButtons = group.AddComponent<UIStoryLevelButtons>();
            var toLevel = Record<int>(levelButtons, "onTransitionOutToLevel");
            group.SetActive(true);
            // In world 0, level 1 can be submitted. Level 2 cannot: it shows its lock and a
            // requirement of 1.
            levelButtons.SetWorldIndex(0);
            Assert.True(buttons[0].SubmitAllowed);
            Assert.False(buttons[1].SubmitAllowed);
            Assert.True(buttons[1].transform.Find("levelLock").gameObject.activeSelf);
            Assert.Equal("1", buttons[1].transform.Find("Requirement").GetComponent<Text>().text);

            // Submitting twice starts a single transition, to level 1 at build index 1.
            levelButtons.OnLevelButtonSubmit(buttons[0].GetComponent<UIStoryLevelButton>());
            levelButtons.OnLevelButtonSubmit(buttons[0].GetComponent<UIStoryLevelButton>());
            Assert.Equal(new[] { 1 }, toLevel);
            Assert.Equal(1, SceneSystem.TargetSceneIndex);
            // Cancelling sets the target scene back to the current scene.
            levelButtons.CancelTransitionToScene();
            Assert.Equal(SceneSystem.CurrentSceneIndex, SceneSystem.TargetSceneIndex);
        }

        [Fact]
        public void PartyLevelSelectFadesToTheModesSceneOfTheSelectedIndex()
        {
            MenuStart("Menu", "Deathmatch_1", "Deathmatch_2");
            var root = Canvas();
            Tests.UI.UIRig.Fader(root);
            var mode = new PartyModeData.UIPartyGameModeData();
            Set(mode, "gameMode", GameModeType.Deathmatch);
            // Both Deathmatch levels are unlocked in the mode's data.
            Set(mode, "levelIsLocked", new[] { false, false });
            var data = ScriptableObject.CreateInstance<PartyModeData>();
            Set(data, "gameModeDatas", new[] { mode });
            GameMode.Current = GameModeType.Deathmatch;
            var levels = Add<UIPartyModeLevels>(Node("Levels", root), ("partyModeData", data));
            var picked = Record<int>(levels, "onLevelIndexSelected");
            // Level index 1 is the second Deathmatch scene, which is build index 2.
            levels.SelectLevelIndex(1);
            levels.TransitionOutToLevel();
            Assert.Equal(1, picked.Last());
            Assert.Equal(2, SceneSystem.TargetSceneIndex);
        }
    }
}
