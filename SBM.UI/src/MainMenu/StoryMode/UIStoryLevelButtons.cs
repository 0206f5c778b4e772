/*
 * Sets up one world's level buttons: numbers each button from the world index, chooses which
 * button gets focus on entry, and turns a button submit or a host's different target scene into a
 * pending scene change. transitioningOut stops a transition from starting twice until
 * CancelTransitionToScene clears it. firstRun allows focus on the last played level only once,
 * until ResetLastPlayedLevelButton sets it again.
 */
using UnityEngine;
using SBM.UI.Utilities.Focus;
using SBM.Shared;
using SBM.Shared.Save;
using SBM.Shared.Networking;
using SBM.Shared.Level;

namespace SBM.UI.MainMenu.StoryMode
{
	public class UIStoryLevelButtons : MonoBehaviour
	{
		[SerializeField] private StoryLevelEvent onTransitionOutToLevel;

		private int worldIndex;
		private bool transitioningOut = false;
		private bool firstRun = true;

		public void SetWorldIndex(int index)
		{
			worldIndex = index;

			var ug = GetComponent<UIFocusableGroup>();

			for(int i = 0; i < ug.group.Length; i++)
			{
				var btn = ug.group[i].GetComponent<UIStoryLevelButton>();

				// Ten levels per world, numbered from 1: world 1, button 2 gives level 13.
				int levelNumber = (index * 10) + i + 1;
				btn.SetLevelNumber(levelNumber);

			}
		}
		
		public void FocusLastPlayedLevelButtonOrDefault()
		{
			var lastPlayedLevel = SaveSystem.Story.LastPlayedLevel;

			var ug = GetComponent<UIFocusableGroup>();

			if(firstRun && worldIndex == lastPlayedLevel.World.Index)
			{
				// Maps a level number back to its button slot: level 13 gives slot 2.
				int lastPlayedIndex = (lastPlayedLevel.Number - 1) % 10;
				ug.OverrideIndexOfPrevGroupFocus(lastPlayedIndex);
			}
			else
			{
				ug.OverrideIndexOfPrevGroupFocus(0);
			}

			firstRun = false;
		}

		public void BeginTransitionToScene(int sceneBuildIndex)
		{
			var lvl = (StoryLevel)LevelSystem.GetLevelBySceneIndex(sceneBuildIndex);

			if(lvl == null)
			{
				return;
			}

			// The target is set before the transitioningOut check, so a call during a transition
			// still retargets the scene without raising the event again.
			SceneSystem.TargetSceneIndex = sceneBuildIndex;

			if(transitioningOut)
			{
				return;
			}

			transitioningOut = true;

			onTransitionOutToLevel?.Invoke(lvl.Number);
		}

		public void CancelTransitionToScene()
		{
			if(!transitioningOut)
			{
				return;
			}

			transitioningOut = false;

			// Resets the target to the current scene, which drops the pending change.
			SceneSystem.TargetSceneIndex = SceneSystem.CurrentSceneIndex;
		}

		public void OnLevelButtonSubmit(UIStoryLevelButton b)
		{
			if(transitioningOut)
			{
				return;
			}

			BeginTransitionToScene(b.Level.SceneBuildIndex);
		}

		public void ResetLastPlayedLevelButton()
		{
			firstRun = true;
		}

		public void OnSceneStateDoesNotMatchRemoteUser(NetworkUserInfo info, SceneState sceneState)
		{
			if(sceneState.TargetSceneIndex != SceneSystem.TargetSceneIndex)
			{
				//We've been instructed by the host to go to a different level, so let's change to that level 
				//(if we were already going to that level this first conditional would fail).

				BeginTransitionToScene(sceneState.TargetSceneIndex);
			}
		}
	}
}
