/*
 * Raises one of two UnityEvents depending on whether a player number is registered in
 * PlayerRoster. The check runs on enable, on roster events, or whenever Query is called, each path
 * gated by its own flag.
 */
using SBM.Shared;
using UnityEngine;
using UnityEngine.Events;

namespace SBM.UI.Components
{
public class UIPlayerNumberQuery : MonoBehaviour
{
    [SerializeField]
    private bool queryOnEnable;

    [SerializeField]
    private bool queryOnPlayerRosterEvents;

    [SerializeField]
    private bool allowQueryWhileDisabled;

    [SerializeField]
    private int playerNumber;

    [SerializeField]
    private UnityEvent onPlayerNumberIsRegistered;

    [SerializeField]
    private UnityEvent onPlayerNumberIsNotRegistered;

    private void Awake()
    {
        // The handler is subscribed in Awake and removed in OnDestroy, so roster events still
        // arrive while the component or object is disabled.
        PlayerRoster.OnRosterEvent += OnPlayerRosterEvent;
    }

    private void OnDestroy()
    {
        PlayerRoster.OnRosterEvent -= OnPlayerRosterEvent;
    }

    private void OnEnable()
    {
        if (queryOnEnable)
            Query();
    }

    private void OnPlayerRosterEvent(PlayerRoster.Event rEvent, PlayerRoster.Profile profile)
    {
        if (queryOnPlayerRosterEvents)
        {
            // activeSelf checks only this GameObject's own flag, not its parents or this
            // component's enabled state.
            if (!gameObject.activeSelf && !allowQueryWhileDisabled)
                return;

            Query();
        }
    }

    public void Query()
    {
        if (PlayerRoster.PlayerIsRegistered(playerNumber))
        {
            onPlayerNumberIsRegistered?.Invoke();
        }
        else
        {
            onPlayerNumberIsNotRegistered?.Invoke();
        }
    }
}
}
