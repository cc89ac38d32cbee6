/*
 * Opens the table's menu canvases in response to button clicks; each Click_ handler only activates
 * its canvas and never hides it. Start finds the NineKVisController above this object, sets the
 * auto-play indicator from the client's auto-play state at that moment (nothing here updates it
 * later), and initializes the top-up panel.
 */
using UnityEngine;

public class MenusUI : MonoBehaviour
{
    public Canvas canvas_mainMenu;
    public Canvas canvas_history;
    public Canvas canvas_statistics;
    public Canvas canvas_howToPlay;
    public GameObject howToPlay_gaoGae;
    public GameObject howToPlay_pokDeng;
    public Canvas canvas_tableSwitcher;
    public GameObject autoPlayIndicator;

    public TopUpUI topUp;

    NineKVisController _controller;
    void Start()
    {
        _controller = GetComponentInParent<NineKVisController>();
        autoPlayIndicator.SetActive(_controller.GambitClient.AutoPlay.IsOn);

        topUp.Init();
    }
    public void Click_MainMenu()
    {
        canvas_mainMenu.gameObject.SetActive(true);
    }
    public void Click_History()
    {
        canvas_history.gameObject.SetActive(true);
    }
    public void Click_Statistics()
    {
        canvas_statistics.gameObject.SetActive(true);
    }
    public void Click_HowToPlay()
    {
        canvas_howToPlay.gameObject.SetActive(true);
        // At most one rules panel ends up active: ninek shows gaoGae, pokdeng shows pokDeng, and
        // any other gameplay leaves both hidden.
        howToPlay_gaoGae.SetActive(_controller.GambitClient.Info.gameplay == API999K.RoomGamePlay.ninek);
        howToPlay_pokDeng.SetActive(_controller.GambitClient.Info.gameplay == API999K.RoomGamePlay.pokdeng);
    }
    public void Click_TableSwitcher()
    {
        canvas_tableSwitcher.gameObject.SetActive(true);
    }
}
