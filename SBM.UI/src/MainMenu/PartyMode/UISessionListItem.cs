/*
 * One session row: public Text references filled in by the list, and the UIFocusable the list uses
 * to chain up/down navigation between rows.
 */
using Torviza.Networking;
using UnityEngine;
using UnityEngine.UI;
using SBM.Shared;
using SBM.Shared.Networking;
using SBM.UI.Utilities.Focus;
using SBM.Shared.UI;

namespace SBM.UI.MainMenu.PartyMode
{
  public class UISessionListItem : MonoBehaviour
  {
    [Header("Lobby List Item")]
    public Text text_hostname;
    public Text text_gamemode;
    public Text text_playerCount;
    public Text text_ping;

    public UIFocusable Focusable { get; private set; }

    void Awake()
    {
      // Awake runs no later than when the list activates the instance, which happens before the
      // list reads Focusable to link navigation.
      Focusable = GetComponent<UIFocusable>();
    }
  }
}
