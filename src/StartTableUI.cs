/*
 * Button handler that sends the "starttable" action through the client's messaging device, then
 * deactivates its own object whatever the emit call returns.
 */
using UnityEngine;

public class StartTableUI : MonoBehaviour
{
    NineKVisController _controller;
    private void Awake()
    {
        _controller = GetComponentInParent<NineKVisController>();
    }
    public void Start_Click()
    {
        _controller.GambitClient.MessengingDevice.EmitAction("starttable", null);
        gameObject.SetActive(false);
    }
}
