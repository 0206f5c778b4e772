using System.Collections.Generic;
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
            a.SetNavigationTarget_Right(b);
            var submits = Record<bool>(b, "onSubmit");
            var parentCancels = Count(parent, "onCancel");
            a.Focus();

            Press(KeyCode.RightArrow);
            Assert.Same(b, UIFocusable.FocusedObject);
            Assert.Equal("SE_UI_Navigation", LastSound);
            Press(KeyCode.RightArrow);
            Assert.Same(b, UIFocusable.FocusedObject);
            Assert.Equal("SE_UI_Invalid", LastSound);

            b.SubmitAllowed = false;
            Press(KeyCode.Return);
            b.SubmitAllowed = true;
            Frames(3);
            Hold(KeyCode.Return, 10);
            Assert.Equal(new[] { false, true }, submits);
            Assert.Equal("SE_UI_Submit", LastSound);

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
            var group = Add<UIFocusableGroup>(UI("Group"), ("group", m));
            var changes = Record<bool>(group, "onGroupFocusChanged");

            m[1].Focus();
            m[2].Focus();
            outside.Focus();
            Assert.Equal(new[] { true, false }, changes);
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
            var focused = new[] { new Cond { Focusable = f, AnimateWhen = CondType.Focused } };
            var outline = Add<UIFocusableAnimOutline>(go, ("conditions", focused), ("duration", 0.1f),
                ("outlineWhenFocused", new UIFocusableAnimOutline.OutlineProperties { EffectColor = Color.red, EffectDistance = new Vector2(4, 4) }));
            Add<UIFocusableAnimSizeDelta>(go, ("conditions", focused), ("duration", 0.1f));
            Add<UIFocusableAnimSwingRot>(go, ("conditions", focused), ("duration", 0.1f), ("rotRate", 1f), ("swingAngle", 10f));
            var label = UI("Label", go.transform);
            label.AddComponent<Image>();
            var target = label.AddComponent<UIColorTarget>();
            Add<UIFocusableColorShift>(label, ("conditions", new[] { focused[0], new Cond { Focusable = f, AnimateWhen = CondType.SubmitDisallowed } }), ("shiftFactor", 0.5f));
            var rt = (RectTransform)go.transform;

            f.Focus();
            Frames(10);
            Assert.Equal(Color.red, go.GetComponent<Outline>().effectColor);
            Assert.Equal(new Vector2(4, 4), go.GetComponent<Outline>().effectDistance);
            Assert.Equal(Color.red, image.color);
            Assert.Equal(new Vector2(105, 105), rt.sizeDelta);
            Assert.InRange(rt.eulerAngles.z, 1f, 10f);
            Assert.Equal(0f, target.ShiftFactor);
            f.SubmitAllowed = false;
            Frames(1);
            Assert.Equal(0.5f, target.ShiftFactor);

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
            var image = UI("A").AddComponent<Image>();
            var a = image.gameObject.AddComponent<UIColorTarget>();
            var hidden = UI("B", active: false);
            hidden.AddComponent<Image>();
            var b = hidden.AddComponent<UIColorTarget>();
            var group = Add<UIColorTargetGroup>(UI("Group"), ("group", new UIColorTargetable[] { a, b }));

            a.SetColorImmediate(Color.black);
            a.ShiftFactor = 1f;
            group.SetTargetColor(new Color(0.4f, 0.2f, 0f, 1f));
            Assert.Equal(Color.black, image.color);
            Assert.Equal(new Color(0.4f, 0.2f, 0f, 1f), hidden.GetComponent<Image>().color);
            Frames(30);
            Assert.Equal(0.8f, image.color.r, 2);
            Assert.Equal(0.4f, image.color.g, 2);

            var asset = ScriptableObject.CreateInstance<ColorAsset>();
            Set(asset, "color", Color.blue);
            group.SetColorImmediate(asset);
            Assert.Equal(Color.blue, image.color);
            Assert.Equal(Color.blue, hidden.GetComponent<Image>().color);
        }

        [Fact]
        public void TransitionerSlidesInFromTheEdgeTakingFocusAndOutDeactivating()
        {
            MenuStart();
            var panel = UI("Panel", Canvas());
            ((RectTransform)panel.transform).sizeDelta = new Vector2(200, 100);
            var f = panel.AddComponent<UIFocusable>();
            var tr = panel.AddComponent<UITransitioner>();
            var rt = (RectTransform)panel.transform;
            var inEnd = Count(tr, "onTransition_InEnd");
            var outEnd = Count(tr, "onTransition_OutEnd");
            tr.Hide();

            tr.TransitionInFrom(Direction.Left);
            Assert.True(panel.activeSelf);
            Assert.Same(f, UIFocusable.FocusedObject);
            Assert.False(f.InputEnabled);
            Assert.Equal(-1080f, rt.anchoredPosition.x, 2);
            Frames(10);
            Assert.InRange(rt.anchoredPosition.x, -1000f, -80f);
            Frames(11);
            Assert.True(tr.IsTransitionedIn);
            Assert.Equal(Vector2.zero, rt.anchoredPosition);
            Assert.True(f.InputEnabled);
            Assert.Equal(1, inEnd());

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
            var items = new[] { UI("Item0", canvas).AddComponent<UITransitioner>(), UI("Item1", canvas).AddComponent<UITransitioner>() };
            items[0].Show();
            items[1].Hide();
            var carousel = Add<UITransitionerCarousel>(UI("Carousel"), ("transitioners", items));
            carousel.SetIndex(1);
            Frames(21);
            Assert.False(items[0].gameObject.activeSelf);
            Assert.True(items[1].IsTransitionedIn);

            var onStart = UI("OnStart", canvas);
            onStart.AddComponent<UITransitioner>();
            Add<UITransitionInOnStart>(onStart, ("direction", Direction.Top));
            Frames(1);
            Assert.True(onStart.GetComponent<UITransitioner>().IsTransitioningIn);

            var caller = Focusable("Caller");
            var overlay = onStart.AddComponent<UITransitionerOverlay>();
            var called = Count(overlay, "onOverlayCalled");
            var dismissed = Count(overlay, "onOverlayDismissed");
            overlay.ShowOverlay(caller);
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
            a.SetAsGlobalState();
            var go = UI("Responder", active: false);
            var responder = Add<UIStateResponder>(go, ("responses", new[] { response }), ("queryGlobalStateOnStart", true),
                ("respondToLiveUpdates", true), ("useDefaultOnUnmatchedQuery", true));
            var defaults = Count(responder, "defaultResponse");
            var post = Count(responder, "onPostQuery");
            go.SetActive(true);
            Frames(1);
            Assert.Equal(1, aCount);

            b.SetAsGlobalState();
            Assert.Equal((1, 1, 2), (aCount, defaults(), post()));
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

            Press(KeyCode.Return);
            var peak = 0f;
            for (int i = 0; i < 8; i++) { Frames(1); peak = Mathf.Max(peak, t.localScale.x); }
            Assert.InRange(peak, 1.15f, 1.2f);
            Frames(30);
            Assert.Equal(1f, t.localScale.x, 2);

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
            var go = UI("Anim");
            var curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            Add<UIScaleAnim>(go, ("TimeVsScaleX", curve), ("TimeVsScaleY", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.5f))));
            Frames(25);
            Assert.Equal(1.5f, go.transform.localScale.x, 2);
            Assert.Equal(1.25f, go.transform.localScale.y, 2);
            Frames(27);
            Assert.InRange(go.transform.localScale.x, 1f, 1.05f);
        }

        [Fact]
        public void LocalizedFontFollowsTheSelectedLocale()
        {
            MenuStart();
            var locales = LocalizationSettings.AvailableLocales.Locales;
            locales.Clear();
            var en = Locale.CreateLocale("en");
            var ja = Locale.CreateLocale("ja");
            locales.Add(en);
            locales.Add(ja);
            LocalizationSettings.SelectedLocale = en;
            var fonts = new[] { new Font { name = "Latin" }, new Font { name = "Kana" } };
            LocalizationSettings.RegisterAssetTable(en, "Fonts", new Dictionary<string, Object> { ["Main"] = fonts[0] });
            LocalizationSettings.RegisterAssetTable(ja, "Fonts", new Dictionary<string, Object> { ["Main"] = fonts[1] });
            var go = UI("Text");
            var text = go.AddComponent<Text>();
            Add<LocalizedFontEvent>(go, ("localizedFont", new LocalizedFontEvent.LocalizedFont { TableReference = "Fonts", TableEntryReference = "Main" }));

            Frames(1);
            Assert.Same(fonts[0], text.font);
            LocalizationSettings.SelectedLocale = ja;
            Frames(1);
            Assert.Same(fonts[1], text.font);
            Object.Destroy(go);
            Frames(1);
            LocalizationSettings.SelectedLocale = null;
            locales.Clear();
        }
    }
}
