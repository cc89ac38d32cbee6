/*
 * Shows the table switcher only while the engine holds at least one client, refreshing when
 * clients are created or destroyed and whenever the menu invalidates this sub UI.
 */
using UnityEngine;
using UnityEngine.UI;


public class MenuSceneUI_PlayTab : MonoBehaviour, MenuSceneUI.ISubUI
{
    public GameObject tableSwitcherRoot;

    private void Awake()
    {
        // Refreshes once before subscribing so the initial state is right even if no client event
        // ever fires; OnDestroy removes both handlers again.
        RefreshUI();
        GambitEngine.Instance.ClientCreated += GambitEngine_Instance_ClientCreated;
        GambitEngine.Instance.ClientDestroyed += GambitEngine_Instance_ClientDestroyed;
    }

    private void OnDestroy()
    {
        GambitEngine.Instance.ClientCreated -= GambitEngine_Instance_ClientCreated;
        GambitEngine.Instance.ClientDestroyed -= GambitEngine_Instance_ClientDestroyed;
    }

    private void GambitEngine_Instance_ClientCreated(GambitClient obj)
    {
        RefreshUI();
    }

    private void GambitEngine_Instance_ClientDestroyed(GambitClient obj)
    {
        RefreshUI();
    }

    private void RefreshUI()
    {
        tableSwitcherRoot.SetActive(GambitEngine.Instance.Clients.Count != 0);
    }

    public void Invalidate()
    {
        RefreshUI();
    }
}
