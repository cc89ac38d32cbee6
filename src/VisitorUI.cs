/*
 * Shows one visitor's name and avatar from the player meta service. Set drops any earlier
 * subscription, finds the controller on first use, and subscribes by player id. MetaChange then
 * copies the meta's display name and avatar fields into the UI. OnDestroy marks the object
 * destroyed and unsubscribes, and MetaChange ignores any callback that arrives after that.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisitorUI : MonoBehaviour
{
    public FakeAvatar avatar;
    public Text nameText;
    NineKVisController _control;
    GambitPlayerMetaService.Subscription _subscription;
    private bool destroyed;
    private void OnDestroy()
    {
        destroyed = true;
        if (_subscription != null)
        {
            _subscription.Unsubscribe();
            _subscription = null;
        }
    }
    public void Set(NineKPayload.NineKPlayer player)
    {
        // Unsubscribing first keeps a reused entry from receiving updates for its previous player.
        if (_subscription != null)
        {
            _subscription.Unsubscribe();
            _subscription = null;
        }
        if (_control == null)
        {
            _control = GetComponentInParent<NineKVisController>();
        }
        _subscription = _control.GambitClient.PlayerMetaService.Subscribe(player.id, MetaChange);
    }
    void MetaChange(GambitPlayerMetaService.Meta meta)
    {
        // Guards against a late callback touching text and avatar objects that Unity has already
        // destroyed.
        if(destroyed)
        {
            return;
        }
        nameText.text = meta.display_name;
        avatar.LoadAvatar(meta.id, meta.facebook_id, meta.avatar_source, meta.avatar_custom_id, meta.avatar_builtin_id, meta.avatar_timestamp);
    }
}
