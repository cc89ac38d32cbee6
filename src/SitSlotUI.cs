/*
 * Sends a sit request for this chair's slot, then records the slot in the current payload's local
 * changes and commits them; PlayerUI's dim check reads that slot.
 */
using UnityEngine;

public class SitSlotUI : MonoBehaviour
{
    NineKVisController _control;
    ChairUI _chair;

    void Awake()
    {
        this._control = GetComponentInParent<NineKVisController>();
        this._chair = GetComponentInParent<ChairUI>();
    }

    public void SitButtonClicked()
    {
        _control.GambitClient.MessengingDevice.EmitAction("sit", _chair.Slot, "slot", null, string.Empty);

        _control.Current.localChanges.sitSlot = _chair.Slot;
        _control.Current.localChanges.Commit();
    }
}
