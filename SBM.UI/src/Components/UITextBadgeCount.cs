/*
 * Shows the story badge count in a Text when enabled. SetBadgeCount looks up the Text lazily, so
 * it also works if called before OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared.Save;

namespace SBM.UI.Components
{
public class UITextBadgeCount : MonoBehaviour {

	private Text badgeCountText;

	private void OnEnable()
	{
		SetBadgeCount(SaveSystem.Story.Badges.Count);
	}

	public void SetBadgeCount(int count)
	{
		if (badgeCountText == null)
		{
			badgeCountText = GetComponent<Text>();
		}

		badgeCountText.text = count.ToString();
	}
}
}
