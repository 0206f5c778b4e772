/*
 * Shows network sessions as a vertical list of instantiated items. Refresh clears the list, shows
 * a searching status, waits a second, fetches matching sessions and builds one item per result,
 * then raises OnRefreshed. Each new item is placed below the previous one and linked to it for
 * up/down navigation. Inspector toggles run the same steps through Update, which also runs in edit
 * mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Torviza.Networking;
using SBM.Shared;
using SBM.UI.Utilities.Focus;
using SBM.Shared.Networking;
using System.Net.Sockets;
using SBM.Shared.Audio;

namespace SBM.UI.MainMenu.PartyMode
{
  [ExecuteInEditMode] // Required so the debug buttons can work in the inspector
  public class UIPartyModeSessionList : MonoBehaviour
  {
    [Header("Config")]
    [SerializeField]
    private Text text_status;
    [SerializeField]
    private Transform listTransform;
    [SerializeField]
    private UISessionListItem prefabListItem;
    [SerializeField]
    private float listItemSpacing = 3;

    [Header("Runtime")]
    [SerializeField]
    private List<UISessionListItem> listItems = null;

    [SerializeField]
    private bool debugRefreshNow = false;
    [SerializeField]
    private bool debugGenerateItems = false;
    [SerializeField]
    private int debugGenerateItemsCount = 0;

    public event Action<List<UISessionListItem>> OnRefreshed;

    void Awake()
    {
      listItems = new List<UISessionListItem>();
    }

    void Update()
    {
      // Each toggle clears itself, so one inspector tick runs its action exactly once.
      if (debugRefreshNow)
      {
        debugRefreshNow = false;
        Refresh();
      }

      if (debugGenerateItems)
      {
        debugGenerateItems = false;
        DestroyListItems();
        for (int i = 0; i < debugGenerateItemsCount; i++)
        {
          GenerateListItem();
        }
      }
    }

    private void DestroyListItems()
    {
      if (listItems == null)
      {
        return;
      }

      // DestroyImmediate works in edit mode as well as play mode; null entries (items already
      // destroyed elsewhere) are skipped.
      for (int i = listItems.Count - 1; i >= 0; i--)
      {
        if (listItems[i] != null)
        {
          DestroyImmediate(listItems[i].gameObject);
        }
      }

      listItems.Clear();
    }

    private UISessionListItem GenerateListItem()
    {
      UISessionListItem listItem = Instantiate(prefabListItem, listTransform);
      listItem.gameObject.SetActive(true);

      // Position the item within view relative to all existing items:
      var loadGameListTransform = listItem.GetComponent<RectTransform>();
      var itemHeight = loadGameListTransform.rect.height;
      // Stacks from the top: with height 40, spacing 3 and two existing items, the offset is 2 ×
      // 43 = 86.
      var itemYOffset = listItems.Count * (itemHeight + listItemSpacing);
      loadGameListTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, itemYOffset, itemHeight);

      // If we already have items, make UI navigation targets for the first and last items:
      if (listItems.Count > 0)
      {
        int itemCount = listItems.Count;
        // Index count-1 is the newest existing item, so the new item links up to it and it links
        // down to the new item.
        var currentFirstItem = listItems[itemCount - 1];

        // Make the current first item target the new last item:
        listItem.Focusable.SetNavigationTarget(UINav.Up, currentFirstItem.Focusable);
        currentFirstItem.Focusable.SetNavigationTarget(UINav.Down, listItem.Focusable);
      }

      listItems.Add(listItem);

      // The status text is hidden as soon as any item exists.
      text_status.gameObject.SetActive(false);
      return listItem;
    }

    // When we manually refresh:
    public async void Refresh()
    {
      var task = RefreshListAsync();
      var awaiter = task.GetAwaiter();
      // Registered before awaiting, so OnRefreshed fires whenever the task completes, including
      // the early return when no sessions are found.
      awaiter.OnCompleted(() => OnRefreshed?.Invoke(listItems));
      await task;
    }

    // Async task that fetches the session list and populates our list:
    private async System.Threading.Tasks.Task RefreshListAsync()
    {
      // Destroy the previous list items:
      DestroyListItems();

      text_status.text = "Searching for sessions...";
      text_status.gameObject.SetActive(true);

      // Holds the searching status for one second before querying.
      await System.Threading.Tasks.Task.Delay(1000);

      // The two filters together keep only sessions whose RemainingPlayerSlots equals the local
      // profile count, e.g. exactly 2 slots for 2 players.
      var sessions = await Network.Service.FetchSessionList(
        Region.Default, false, new SessionQueryFilter[]
        {
          new SessionQueryFilter("RemainingPlayerSlots", Compare.LessOrEqual, PlayerRoster.Profiles.Count)
        , new SessionQueryFilter("RemainingPlayerSlots", Compare.GreaterOrEqual, PlayerRoster.Profiles.Count)
        }
      );

      // A null result counts as zero sessions.
      var sessionsFoundCount = sessions != null ? sessions.Length : 0;

      if (sessions == null || sessionsFoundCount <= 0)
      {
        text_status.text = "No sessions found!";
        return;
      }

      for (int i = 0; i < sessionsFoundCount; i++)
      {
        var item = GenerateListItem();
        var session = sessions[i];
        item.text_hostname.text = "Hostname";
      }
    }
  }
}
