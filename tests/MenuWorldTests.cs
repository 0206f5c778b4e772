/*
 * Checks menu components that react to the game mode, saved badges and world selection, building
 * each scene by hand with the rig helpers and setting serialized fields by name. Each test starts
 * the menu rig, and the world tests also load levels and a fresh save. The first test drives a
 * party level button through the current game mode and locked flags. The second lets saved badges
 * drive the world-five visuals and shows the badge requirement for a selected world. The third
 * routes world selection into palette colours and checks when the editor debugger selects a world.
 */
using System;
using System.Linq;
using SBM.Shared;
using SBM.Shared.Level;
using SBM.Shared.Save;
using SBM.Shared.UI.Assets;
using SBM.UI.MainMenu.PartyMode;
using SBM.UI.MainMenu.StoryMode;
using SBM.UI.Utilities.Color;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Menu.MenuRig;
using static Tests.Shared.SharedRig;

namespace Tests
{
    public class MenuWorldTests
    {
        [Fact]
        public void PartyLevelButtonShowsTheModesImageAndBlocksSubmitOnALockedLevel()
        {
            MenuStart();
            var images = new Texture[] { new Texture2D(), new Texture2D() };
            var mode = new PartyModeData.UIPartyGameModeData();
            Set(mode, "gameMode", GameModeType.Basketball);
            Set(mode, "levelImages", images);
            // Level 1 is locked and level 0 is not, so index 1 exercises the blocking path.
            Set(mode, "levelIsLocked", new[] { false, true });
            var data = ScriptableObject.CreateInstance<PartyModeData>();
            Set(data, "gameModeDatas", new[] { mode });
            var f = Focusable("Level");
            var image = Node("Image", f.transform).AddComponent<RawImage>();
            var button = Add<UIPartyModeLevelButton>(f.gameObject, ("preventSubmitIfLevelIsLocked", true), ("focusable", f), ("image", image), ("partyModeData", data));
            // locked() returns how many times onIsLocked has fired so far, so the later asserts
            // read a running total.
            var locked = Count(button, "onIsLocked");

            // The current mode does not match the button's Basketball data, so even the locked
            // index 1 gives no image, keeps submit allowed and raises nothing.
            GameMode.Current = GameModeType.None;
            button.SetLevelIndex(1);
            Assert.Equal((null, true, 0), (image.texture, f.SubmitAllowed, locked()));

            // Once the mode matches, Refresh shows images[1], and because level 1 is locked with
            // preventSubmitIfLevelIsLocked set, submit is blocked and onIsLocked fires once.
            GameMode.Current = GameModeType.Basketball;
            button.Refresh();
            Assert.Equal((images[1], false, 1), (image.texture, f.SubmitAllowed, locked()));
            // Moving to unlocked index 0 allows submit again while the count stays at 1.
            button.SetLevelIndex(0);
            Assert.Equal((images[0], true, 1), (image.texture, f.SubmitAllowed, locked()));
        }

        [Fact]
        public void WorldFiveModelNameAndBadgeRequirementFollowTheSavedBadges()
        {
            MenuStart();
            Tests.UI.UIRig.Levels();
            FreshSave();
            var selector = Node("Worlds").AddComponent<UIWorldSelector>();
            var requirement = Node("Requirement").AddComponent<Text>();
            requirement.text = "-";
            Get<WorldIndexSelectedEvent>(selector, "onWorldSelected").AddListener(requirement.gameObject.AddComponent<UIText_BadgesRequiredToUnlockWorld>().SetWorldIndex);
            // World index 0 leaves the placeholder text as it was, while index 4 writes a
            // requirement of 80.
            selector.SetSelectedWorldIndex(0);
            Assert.Equal("-", requirement.text);
            selector.SetSelectedWorldIndex(4);
            Assert.Equal("80", requirement.text);

            // The page starts inactive so that activating it makes the world-five components read
            // the save.
            var page = Node("World5Page", active: false);
            var model = Node("Model", page.transform);
            var renderer = model.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material((Shader)null) };
            var sparks = Particles("Sparks", model.transform);
            var padlock = Node("Padlock", page.transform, active: false);
            var lockedMaterial = new Material((Shader)null);
            Add<UIWorld5Model>(model, ("lockedMaterial", lockedMaterial), ("showIfWorld5IsLocked", new[] { padlock }));
            var lockedName = Node("Locked", page.transform).AddComponent<Text>();
            var name = Node("Name", page.transform).AddComponent<Text>();
            Add<UIWorld5NameText>(page, ("w5_locked_text", lockedName), ("w5_unlocked_text", name));
            Func<(bool, bool, bool, bool)> shown = () => (sparks.gameObject.activeSelf, padlock.activeSelf, lockedName.gameObject.activeSelf, name.gameObject.activeSelf);

            // With no badges, activation swaps in the locked material, hides the sparks and shows
            // the padlock and the locked name.
            page.SetActive(true);
            Assert.Same(lockedMaterial, renderer.sharedMaterials.Single());
            Assert.Equal((false, true, true, false), shown());

            // Unlocks the completion, carrot and time attack badges of every story level.
            foreach (var type in new[] { BadgeType.Completion, BadgeType.Carrot, BadgeType.TimeAttack })
                for (int n = 1; n <= LevelSystem.StoryLevelCount; n++)
                    SaveSystem.Story.Badges.Unlock(new Badge(n, type));
            // Toggling the page makes the components read the updated save again.
            page.SetActive(false);
            page.SetActive(true);
            Assert.Equal((true, false, false, true), shown());
        }

        [Fact]
        public void WorldColoursComeFromThePaletteAndTheEditorDebuggerSelectsAWorldOnce()
        {
            MenuStart();
            Tests.UI.UIRig.Levels();
            FreshSave();
            var palette = ScriptableObject.CreateInstance<ColorAssetPalette>();
            // The palette holds red at index 0 and green at index 1.
            Set(palette, "palette", new[] { Color.red, Color.green }.Select(c =>
            {
                var asset = ScriptableObject.CreateInstance<ColorAsset>();
                Set(asset, "color", c);
                return asset;
            }).ToArray());
            EngineHost.RegisterResource("UI/WorldColors", palette);
            var image = Node("Banner").AddComponent<Image>();
            var colours = Add<UIWorldColorTargetGroup>(Node("Colours"), ("group", new UIColorTargetable[] { image.gameObject.AddComponent<UIColorTarget>() }));

            var root = Node("WorldSelect", active: false);
            var selector = Node("Worlds", root.transform).AddComponent<UIWorldSelector>();
            var selected = Record<int>(selector, "onWorldSelected");
            Get<WorldIndexSelectedEvent>(selector, "onWorldSelected").AddListener(colours.SetWorldIndexImmediate);
            // The debugger is told to select world 1 immediately.
            Add<UIStoryWorldSelectDebugger>(root, ("debug", true), ("debugSelectedWorldIndex", 1), ("debugSetSelectedWorldIndexNow", true));
            root.SetActive(true);
            // Without the environment variable, two frames record no selection.
            Frames(2);
            Assert.Empty(selected);
            // The finally block clears the variable even if the frames throw.
            Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", "1");
            try
            {
                Frames(2);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_IS_EDITOR", null);
            }
            // With the variable set, world 1 is selected exactly once across two frames.
            Assert.Equal(new[] { 1 }, selected);
            // World 1 takes palette index 1, so the banner turns green.
            Assert.Equal(Color.green, image.color);
        }
    }
}
