/*
 * Supplies profile data about club members to subscribers and pushes fresh copies when the local
 * cache reports changes in the current club. Subscribe registers a Subscription and invokes it at
 * once with the cached member. Local_OnChange filters change events by scope and club and passes
 * them to TriggerSubscriptions. That method calls each matching subscription with the updated
 * member, or with an empty Meta when the member is deleted. Subscriptions remove themselves
 * through the callback given at construction, so callers must call Unsubscribe.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GambitPlayerMetaService : MonoBehaviour
{
    public struct Meta
    {
        /// <summary>
        /// This is false when the Meta was built from a null member, so consumers can tell a
        /// missing member from one whose fields are empty.
        /// </summary>
        public bool exists;

        public string id;
        public string alt_id;
        public string display_name;
        public string facebook_id;

        public string avatar_source;

        public string avatar_custom_id;
        public string avatar_builtin_id;

        public string avatar_timestamp;
    }

    public class Subscription
    {
        private System.Action<Meta> _onChanged;
        private System.Action<Subscription> _onUnsubscribe;
        private bool _isUnsubscribed;

        public Subscription(string clubId, string memberId, System.Action<Meta> onChanged, System.Action<Subscription> onUnsubscribe)
        {
            ClubId = clubId;
            MemberId = memberId;
            _onChanged = onChanged;
            _onUnsubscribe = onUnsubscribe;
        }

        public string MemberId { get; private set; }

        public string ClubId { get; private set; }

        public Meta GenerateMemberMeta(Local.State.Club.Member member)
        {
            var result = new Meta();
            if (member != null)
            {
                result.exists = true;

                result.id = member.id;
                result.alt_id = member.alt_id;
                result.display_name = member.display_name;
                result.facebook_id = member.facebook_id;

                result.avatar_source = member.avatar_source;

                result.avatar_custom_id = member.avatar_custom_id;
                result.avatar_builtin_id = member.avatar_builtin_id;

                result.avatar_timestamp = member.avatar_timestamp;
            }
            return result;
        }

        public void Invoke()
        {
            var changedClub = Local.Cache.FindClub(ClubId);
            // When the club is not cached, the callback is not called at all, so a new
            // subscription can start with no initial value.
            if (changedClub == null) { return; }

            // Whatever FindMember returns is passed on; a null member yields a Meta with exists
            // false.
            var changedMember = changedClub.FindMember(MemberId);
            Invoke(changedMember);
        }

        public void Invoke(Local.State.Club.Member member)
        {
            // Invoking after Unsubscribe throws, because Unsubscribe clears the callback.
            if (_onChanged == null) { throw new InvalidOperationException(); }

            _onChanged(GenerateMemberMeta(member));
        }

        public void InvokeEmpty()
        {
            if (_onChanged == null) { throw new InvalidOperationException(); }

            _onChanged(GenerateMemberMeta(null));
        }

        public void Unsubscribe()
        {
            // A second Unsubscribe throws instead of removing the subscription twice.
            if (_isUnsubscribed) { throw new InvalidOperationException(); }

            _onChanged = null;
            _isUnsubscribed = true;

            // The service drops this subscription from its list while the ids are still set.
            _onUnsubscribe(this);
            _onUnsubscribe = null;

            ClubId = null;
            MemberId = null;
        }
    }

    private GambitClient gambitClient;

    private List<Subscription> _subscriptions = new List<Subscription>();

    /// <summary>
    /// This is null while gambitClient is unset, which is before Awake and after OnDestroy, so no
    /// change event can match.
    /// </summary>
    private string clubid { get { return gambitClient == null ? null : gambitClient.Info.club_id; } }

    private void Awake()
    {
        gambitClient = GetComponent<GambitClient>();

        // The static event keeps a reference to this handler until OnDestroy removes it.
        Local.OnChange += Local_OnChange;
    }

    private void OnDestroy()
    {
        Local.OnChange -= Local_OnChange;
        gambitClient = null;
    }

    private void Local_OnChange(Local.Change change)
    {
        if (change.Scope == Local.Change.ChangeScope.Member && change.clubid == clubid)
        {
            if (change.IsUpdate)
            {
                TriggerSubscriptions(clubid, updatedOrAddedMember: change.member);
            }
            else if (change.IsDelete)
            {
                TriggerSubscriptions(clubid, removedMemberId: change.memberid);
            }
        }
        else if (change.Scope == Local.Change.ChangeScope.Members && change.clubid == clubid && change.IsUpdate)
        {
            foreach (var member in change.members)
            {
                TriggerSubscriptions(clubid, updatedOrAddedMember: member);
            }
        }
    }

    private void TriggerSubscriptions(string clubid, Local.State.Club.Member updatedOrAddedMember = null, string removedMemberId = null)
    {
        // Looping over a copy lets a callback unsubscribe without changing the list mid-loop.
        foreach (var subscription in _subscriptions.ToArray())
        {
            if (subscription.ClubId != clubid) { continue; }
            // An update is handled first; a removal is checked only when no member is passed, and
            // an empty removal id matches nothing.
            if (updatedOrAddedMember != null)
            {
                if (subscription.MemberId == updatedOrAddedMember.id)
                    subscription.Invoke(updatedOrAddedMember);
            }
            else if (!string.IsNullOrEmpty(removedMemberId))
            {
                if (subscription.MemberId == removedMemberId)
                    subscription.InvokeEmpty();
            }
        }
    }

    public Meta Get(string memberId)
    {
        Meta result = new Meta();
        // Subscribing delivers the cached value through the lambda before returning, and the
        // subscription is dropped at once. If the club is not cached, the result stays a default
        // Meta with exists false.
        Subscribe(memberId, r => result = r).Unsubscribe();
        return result;
    }

    /// <summary>
    /// Remeber to Unsubscribe()
    /// </summary>
    public Subscription Subscribe(string memberId, Action<Meta> onChanged)
    {
        if (onChanged == null) { throw new InvalidOperationException(); }

        // The club id is fixed when the subscription is made and reads gambitClient directly, so
        // Awake must already have run.
        var subscription = new Subscription(gambitClient.Info.club_id, memberId, onChanged, Unsubscribe);
        _subscriptions.Add(subscription);

        subscription.Invoke();

        return subscription;
    }

    private void Unsubscribe(Subscription subscription)
    {
        _subscriptions.Remove(subscription);
    }
}
