/*
 * Keeps a local copy of the signed-in user's profile, clubs, club members, tables and shop
 * products, applies incoming updates to it and tells listeners what changed. Callers go through
 * the static wrappers, which forward to the single instance set in Awake. Store accepts either a
 * Change record or any object implementing one or more of the update and remove interfaces, and
 * each matching case calls one of the Apply methods. Each Apply method edits the lazily loaded
 * State held in _cache and, on success, raises OnChange with a Change built by the matching
 * factory method. The State is read from PlayerPrefs as JSON on first access, written back by
 * _Save and cleared by ClearCache; club members and tables are marked NonSerialized, so they exist
 * only in memory.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Local : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key under which the whole State is kept as one JSON string; the loader deletes
    /// it when the stored text is empty or unreadable.
    /// </summary>
    const string STORE_KEY = "LOCAL_STORE";

    /// <summary>
    /// Set by Awake. Every static member except Cache dereferences it directly, so those members
    /// fail with a null reference until a component has woken up.
    /// </summary>
    public static Local Instance { get; private set; }
    
    /// <summary>
    /// Rejects a second live component by throwing. Unity's Object truth test also treats a
    /// destroyed earlier instance as absent, so a replacement can register after the old one is
    /// gone.
    /// </summary>
    void Awake()
    {
        if (Instance)
            throw new InvalidOperationException();
        Instance = this;
    }
    
    /// <summary>
    /// Applies a Change record by its scope and kind strings rather than by the interfaces it
    /// implements.
    /// </summary>
    public static void Store(Change change)
    {
        Instance._Store(change);
    }
    
    /// <summary>
    /// Applies any object by checking each update and remove interface in turn; an object
    /// implementing several of them runs every matching branch, in the order written.
    /// </summary>
    public static void Store(object data)
    {
        Instance._Store(data);
    }
    
    public static bool RemoveClub(string clubid)
    {
        return Instance._RemoveClub(clubid);
    }
    
    public static bool RemoveMember(string clubid, string memberid)
    {
        return Instance._RemoveMember(clubid, memberid);
    }
    
    public static bool RemoveTable(string clubid, string tableid)
    {
        return Instance._RemoveTable(clubid, tableid);
    }

    /// <summary>
    /// Only the Club, Member and Table scopes are acted on, and within them only kind U (add or
    /// replace) and D (remove). Any other scope or kind leaves the cache untouched and raises no
    /// event.
    /// </summary>
    void _Store(Change change)
    {
        if (change.Scope == Change.ChangeScope.Club)
        {
            if (change.IsUpdate)
                _AddOrUpdateClub(change.club);
            else if (change.IsDelete)
                _RemoveClub(change.clubid);
        }
        else if (change.Scope == Change.ChangeScope.Member)
        {
            if (change.IsUpdate)
                _AddOrUpdateMember(change.clubid, change.member);
            else if (change.IsDelete)
                _RemoveMember(change.clubid, change.memberid);
        }
        else if (change.Scope == Change.ChangeScope.Table)
        {
            if (change.IsUpdate)
                _AddOrUpdateTable(change.clubid, change.table);
            else if (change.IsDelete)
                _RemoveTable(change.clubid, change.tableid);
        }
    }

    /// <summary>
    /// The checks are independent ifs, not else-ifs, so one object can apply, for example, a club
    /// update and then a member update in the same call. Each branch forwards the interface values
    /// unchanged; validation happens in the Apply methods.
    /// </summary>
    void _Store(object data)
    {
        if (data is IClubUpdate)
        {
            var clubUpdateObj = data as IClubUpdate;
            _AddOrUpdateClub(clubUpdateObj.UpdatedClub);
        }
        if (data is IClubsUpdate)
        {
            var clubsUpdateObj = data as IClubsUpdate;
            _UpdateClubs(clubsUpdateObj.UpdatedClubs);
        }
        if (data is IClubRemove)
        {
            var clubRemoveObj = data as IClubRemove;
            _RemoveClub(clubRemoveObj.RemovedClubId);
        }
        
        if (data is IMemberUpdate)
        {
            var memberUpdateObj = data as IMemberUpdate;
            _AddOrUpdateMember(memberUpdateObj.ClubId, memberUpdateObj.UpdatedMember);
        }
        if (data is IMembersUpdate)
        {
            var membersUpdateObj = data as IMembersUpdate;
            // Full list: the club's members are replaced by the valid entries.
            _UpdateMembers(membersUpdateObj.ClubId, membersUpdateObj.UpdatedMembers, false);
        }
        if (data is IPartialMembersUpdate)
        {
            var membersUpdateObj = data as IPartialMembersUpdate;
            // Partial list: entries are merged by member id into the existing members, and those
            // not mentioned are kept.
            _UpdateMembers(membersUpdateObj.ClubId, membersUpdateObj.UpdatedMembers, true);
        }
        if (data is IMemberRemove)
        {
            var memberRemoveObj = data as IMemberRemove;
            _RemoveMember(memberRemoveObj.ClubId, memberRemoveObj.RemovedMemberId);
        }
        
        if (data is ITableUpdate)
        {
            var tableUpdateObj = data as ITableUpdate;
            _AddOrUpdateTable(tableUpdateObj.ClubId, tableUpdateObj.UpdatedTable);
        }
        if (data is ITablesUpdate)
        {
            var tablesUpdateObj = data as ITablesUpdate;
            _UpdateTables(tablesUpdateObj.ClubId, tablesUpdateObj.UpdatedTables);
        }
        if (data is ITableRemove)
        {
            var tableRemoveObj = data as ITableRemove;
            _RemoveTable(tableRemoveObj.ClubId, tableRemoveObj.RemovedTableId);
        }
        
        if (data is IProductsUpdate)
        {
            var productsUpdateObj = data as IProductsUpdate;
            _UpdateProducts(productsUpdateObj.UpdatedProducts);
        }
        
        if (data is IMeUpdate)
        {
            var myProfileUpdateObj = data as IMeUpdate;
            _UpdateMe(myProfileUpdateObj.Me);
        }
    }
    
    #region Apply
    /// <summary>
    /// Replaces the stored profile with an incoming one that has both an id and an access token;
    /// anything else is ignored and returns false. When a user was already cached, that user's club
    /// list is copied onto the incoming object first, replacing whatever clubs it carried. Example:
    /// a cached user with clubs [A, B] and an incoming profile with no clubs gives the new profile
    /// holding [A, B].
    /// </summary>
    bool _UpdateMe(State.User me)
    {
        if (me == null || !me.IsValid)
            return false;
        
        var cache = _Cache;
        // With no cached user, the incoming profile keeps its own clubs.
        if (cache.user != null)
            me.clubs = cache.user.clubs;
        
        cache.user = me;
        
        // The only call to _Save in this class, so earlier club or shop edits are written here
        // too, minus members and tables.
        _Save();
        
        _BroadcastChange(Change.UPDATE_ME(me));
        
        return true;
    }
    
    /// <summary>
    /// Replaces the whole product list, null included, and always reports success. The list is held
    /// in memory and is written out only on the next _Save.
    /// </summary>
    bool _UpdateProducts(State.Product[] products)
    {
        var cache = _Cache;
        cache.shop = products;
        
        _BroadcastChange(Change.UPDATE_PRODUCTS(products));
        
        return true;
    }
    
    /// <summary>
    /// Removes the first club with a matching id by rebuilding the array one entry shorter. Returns
    /// false with no event when there is no club list or no match.
    /// </summary>
    bool _RemoveClub(string clubid)
    {
        var cache = _Cache;
        // cache.clubs reads user.clubs, so this is null both when there is no user and when the
        // user has no clubs.
        if (cache.clubs == null)
            return false;
        
        int? index_to_update = null;
        for (int i = 0; i < cache.clubs.Length; ++i)
        {
            if (cache.clubs[i].id == clubid)
            {
                index_to_update = i;
                break;
            }
        }
        
        if (index_to_update.HasValue)
        {
            // A new array replaces the old one rather than being edited in place, so any caller
            // still holding the old array keeps seeing the removed club.
            var clubs = new List<State.Club>(cache.clubs);
            clubs.RemoveAt(index_to_update.Value);
            cache.clubs = clubs.ToArray();
            
            _BroadcastChange(Change.DELETE_CLUB(clubid));
            
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Inserts or replaces one club in the user's list by id. A club with an empty id or marked
    /// archived is treated as a removal of that id and returns false, even though _RemoveClub may
    /// already have deleted an entry and broadcast DELETE_CLUB.
    /// </summary>
    bool _AddOrUpdateClub(State.Club club)
    {
        if (club == null)
            return false;
        
        if (!club.IsValid)
        {
            _RemoveClub(club.id);
            return false;
        }
        
        var cache = _Cache;
        
        // Unlike _UpdateClubs, which creates a User through the clubs setter, this drops a single
        // club when no user is cached.
        if (cache.user == null)
            return false;
        if (cache.user.clubs == null)
        {
            // First club: the list is created holding this entry alone, and there is no earlier
            // copy to take members from.
            cache.user.clubs = new [] { club };
            _BroadcastChange(Change.UPDATE_CLUB(club));
            return true;
        }

        int? index_to_update = null;
        for (int i = 0; i < cache.user.clubs.Length; ++i)
        {
            if (cache.user.clubs[i].id == club.id)
            {
                index_to_update = i;
                break;
            }
        }
        
        if (index_to_update.HasValue)
        {
            // The old entry's member list is moved onto the incoming object before the swap, so
            // replacing club details keeps the roster already held in memory.
            club.members = cache.user.clubs[index_to_update.Value].members;
            cache.user.clubs[index_to_update.Value] = club;
        }
        else
        {
            // New clubs are appended at the end, which leaves the indexes of existing entries
            // unchanged.
            Array.Resize(ref cache.user.clubs, cache.user.clubs.Length + 1);
            cache.user.clubs[cache.user.clubs.Length - 1] = club;
        }
        
        _BroadcastChange(Change.UPDATE_CLUB(club));
        
        return true;
    }
    
    /// <summary>
    /// Replaces the user's whole club list with the valid entries of the given array. Before
    /// filtering, each incoming club whose id matches a cached club takes over that club's members.
    /// Example: cached [A with 5 members] and incoming [A, B archived, C] give [A with the same 5
    /// members, C].
    /// </summary>
    bool _UpdateClubs(State.Club[] clubs)
    {
        if (clubs == null)
            return false;
        
        var cache = _Cache;
        if (cache.clubs != null)
        {
            for (int i = 0; i < clubs.Length; ++i)
            {
                // The incoming array's elements are changed in place, so the caller's own objects
                // gain the members too.
                var old_club = cache.FindClub(clubs[i].id);
                if (old_club != null)
                    clubs[i].members = old_club.members;
            }
        }
        
        var valid_clubs = new List<State.Club>(clubs);
        // Invalid clubs (empty id or archived) are filtered out after the carry-over, so they
        // never reach the cache.
        valid_clubs.RemoveAll(c => !c.IsValid);
        // Assigning through the clubs setter creates an empty User when none is cached, so this
        // path works before any profile has loaded.
        cache.clubs = valid_clubs.ToArray();
        
        // The event carries the stored, filtered array, not the caller's array.
        _BroadcastChange(Change.UPDATE_CLUBS(cache.clubs));
        
        return true;
    }
    
    /// <summary>
    /// Removes one member from a club's in-memory list by id. Returns false when the club is
    /// unknown, has no member list or has no entry with that id.
    /// </summary>
    bool _RemoveMember(string clubid, string memberid)
    {
        var club = _Cache.FindClub(clubid);
        if (club == null)
            return false;
        
        if (memberid == _Cache.user.id)
        {
            // Remove ME, and mean leaving this club
            bool club_removed = _RemoveClub(clubid);
            // If the club could not be removed, processing falls through to a plain member
            // removal.
            if (club_removed)
                return true;
        }
        
        if (club.members == null)
            return false;
        
        int? index_to_update = null;
        for (int i = 0; i < club.members.Length; ++i)
        {
            if (club.members[i].id == memberid)
            {
                index_to_update = i;
                break;
            }
        }
        
        if (index_to_update.HasValue)
        {
            var members = new List<State.Club.Member>(club.members);
            members.RemoveAt(index_to_update.Value);
            club.members = members.ToArray();
            
            _BroadcastChange(Change.DELETE_MEMBER(clubid, memberid));
        }
        
        // True only when an entry was removed and DELETE_MEMBER was raised.
        return index_to_update.HasValue;
    }

    /// <summary>
    /// Inserts or replaces one member by id in a known club. A member with an empty id or an
    /// unknown club returns false with no event. New members are appended, and an existing entry is
    /// swapped for the new object with no field merging.
    /// </summary>
    bool _AddOrUpdateMember(string clubid, State.Club.Member member)
    {
        if (member == null || !member.IsValid)
            return false;
        
        var club = _Cache.FindClub(clubid);
        if (club == null)
            return false;
        
        // A club just loaded from PlayerPrefs has no member list, because members are not
        // serialized; the first member creates the list.
        if (club.members == null)
        {
            club.members = new [] { member };
        }
        else
        {
            int? index_to_update = null;
            for (int i = 0; i < club.members.Length; ++i)
            {
                if (club.members[i].id == member.id)
                {
                    index_to_update = i;
                    break;
                }
            }
            
            if (index_to_update.HasValue)
            {
                club.members[index_to_update.Value] = member;
            }
            else
            {
                Array.Resize(ref club.members, club.members.Length + 1);
                club.members[club.members.Length - 1] = member;
            }
        }
        
        _BroadcastChange(Change.UPDATE_MEMBER(clubid, member));
        
        return true;
    }
    
    /// <summary>
    /// Applies a member list to a known club after dropping entries with empty ids. Full mode
    /// (partial false) replaces the list outright, while partial mode keeps existing members and
    /// overwrites or appends by id. Example: with existing [A, B] and incoming [B2, C], where B2
    /// has B's id, full mode gives [B2, C] and partial mode gives [A, B2, C].
    /// </summary>
    bool _UpdateMembers(string clubid, State.Club.Member[] members, bool partial = false)
    {
        if (members == null)
            return false;
        
        var club = _Cache.FindClub(clubid);
        if (club == null)
            return false;
        
        var valid_members = new List<State.Club.Member>(members);
        valid_members.RemoveAll(m => !m.IsValid);

        if (!partial)
        {
            club.members = valid_members.ToArray();
        }
        else
        {
            // A club that has no member list yet starts the merge from an empty one.
            var merged_members = new List<State.Club.Member>(club.members ?? new State.Club.Member[0]);
            // Each incoming member is matched against the merged list as it grows, so a later
            // duplicate id in the same batch replaces the earlier one instead of being added
            // twice. The search is linear for each entry, so cost grows with the existing count
            // times the incoming count.
            for (int i = 0; i < valid_members.Count; ++i)
            {
                bool found = false;
                int j = 0;
                for (; j < merged_members.Count; ++j)
                {
                    if (merged_members[j].id == valid_members[i].id)
                    {
                        found = true;
                        break;
                    }
                }
                // j still holds the matched index, because the inner loop breaks on a hit.
                if (found)
                    merged_members[j] = valid_members[i];
                else
                    merged_members.Add(valid_members[i]);
            }

            club.members = merged_members.ToArray();
        }
            
        // Both modes report the resulting full list, not just the incoming entries.
        _BroadcastChange(Change.UPDATE_MEMBERS(clubid, club.members));
        
        return true;
    }
    
    /// <summary>
    /// Removes a table by tableid from a known club's in-memory list. Returns false with no event
    /// when the club, its table list or the id is missing.
    /// </summary>
    bool _RemoveTable(string clubid, string tableid)
    {
        var club = _Cache.FindClub(clubid);
        if (club == null || club.tables == null)
            return false;

        int? index_to_update = null;
        for (int i = 0; i < club.tables.Length; ++i)
        {
            if (club.tables[i].tableid == tableid)
            {
                index_to_update = i;
                break;
            }
        }
        
        if (index_to_update.HasValue)
        {
            var tables = new List<State.Club.Table>(club.tables);
            tables.RemoveAt(index_to_update.Value);
            club.tables = tables.ToArray();
            
            _BroadcastChange(Change.DELETE_TABLE(clubid, tableid));
            
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Inserts or replaces one table by tableid. A table with no id, no settings or no time left is
    /// rejected before the club lookup, and any stored entry with that id stays as it was.
    /// </summary>
    bool _AddOrUpdateTable(string clubid, State.Club.Table table)
    {
        if (table == null || !table.IsValid)
            return false;
        
        var club = _Cache.FindClub(clubid);
        if (club == null)
            return false;
        
        // Tables, like members, are not serialized, so this list starts out null after a reload.
        if (club.tables == null)
        {
            club.tables = new [] { table };
        }
        else
        {
            int? index_to_update = null;
            for (int i = 0; i < club.tables.Length; ++i)
            {
                if (club.tables[i].tableid == table.tableid)
                {
                    index_to_update = i;
                    break;
                }
            }
            
            if (index_to_update.HasValue)
            {
                club.tables[index_to_update.Value] = table;
            }
            else
            {
                Array.Resize(ref club.tables, club.tables.Length + 1);
                club.tables[club.tables.Length - 1] = table;
            }
        }
        
        _BroadcastChange(Change.UPDATE_TABLE(clubid, table));
        
        return true;
    }
    
    /// <summary>
    /// Replaces a club's whole table list with the tables still valid at this moment. Tables with
    /// zero time left are dropped, as are tables missing an id or settings. Example: incoming
    /// tables with 120, 0 and 45 seconds left keep the first and the last.
    /// </summary>
    bool _UpdateTables(string clubid, State.Club.Table[] tables)
    {
        if (tables == null)
            return false;
        
        var club = _Cache.FindClub(clubid);
        if (club == null)
            return false;

        var valid_tables = new List<State.Club.Table>(tables);
        valid_tables.RemoveAll(t => !t.IsValid);
        club.tables = valid_tables.ToArray();
        
        _BroadcastChange(Change.UPDATE_TABLES(clubid, club.tables));
        
        return true;
    }
    
    #endregion // Apply
    
    // Cache
    
    public static State Cache
    {
        // Returns null instead of throwing when no component exists yet; otherwise reading this
        // may load the state from PlayerPrefs.
        get
        {
            if (Instance == null)
                return null;
            return Instance._Cache;
        }
    }
    
    /// <summary>
    /// Drops the in-memory state and deletes the stored key through the _Cache setter; the next
    /// access then builds an empty State.
    /// </summary>
    public static void ClearCache()
    {
        Instance._Cache = null;
    }
    
    /// <summary>
    /// Reads the backing field, not the property, so saving does not itself load from PlayerPrefs.
    /// JsonUtility writes public fields only, so the clubs property adds nothing and members and
    /// tables are left out through their NonSerialized marks.
    /// </summary>
    void _Save()
    {
        string json = JsonUtility.ToJson(_cache);
        PlayerPrefs.SetString(STORE_KEY, json);
    }

    /// <summary>
    /// Backing field; null means not loaded yet, or cleared.
    /// </summary>
    State _cache = null;
    /// <summary>
    /// The first read parses PlayerPrefs and later reads return the same object, so all the Apply
    /// methods edit one shared State.
    /// </summary>
    State _Cache
    {
        get
        {
            if (_cache != null)
                return _cache;
            
            // Lazy load. A stored string that is empty or cannot be parsed is deleted, and the
            // access then falls through to a fresh State, because the key no longer exists.
            if (PlayerPrefs.HasKey(STORE_KEY))
            {
                string json = PlayerPrefs.GetString(STORE_KEY);
                if (string.IsNullOrEmpty(json))
                {
                    _cache = null;
                    PlayerPrefs.DeleteKey(STORE_KEY);
                    return _Cache;
                }
                
                State obj = null;
                try
                {
                    obj = JsonUtility.FromJson<State>(json);
                }
                catch
                {
                }
                
                if (obj == null)
                {
                    _cache = null;
                    PlayerPrefs.DeleteKey(STORE_KEY);
                    return _Cache;
                }
                else
                {
                    _cache = obj;
                    return obj;
                }
            }
            
            // With no stored key, the state starts empty: no user and no shop.
            _cache = new State();
            return _cache;
        }
        
        set
        {
            // Setting null also removes the stored copy, so a cleared state is not reloaded on the
            // next read. A non-null value is held only in memory until _Save.
            if (value == null)
                PlayerPrefs.DeleteKey(STORE_KEY);
            
            _cache = value;
        }
    }
    
    // Events
    public delegate void LocalChange(Change change);
    
    event LocalChange _OnChange;
    /// <summary>
    /// Forwards subscriptions to the singleton's private event, so handlers attach to whichever
    /// instance Awake registered.
    /// </summary>
    public static event LocalChange OnChange
    {
        add
        {
            Instance._OnChange += value;
        }
        
        remove
        {
            Instance._OnChange -= value;
        }
    }
    
    /// <summary>
    /// Raised synchronously after each successful edit, with the cache already updated, so handlers
    /// can read Local.Cache to see the new state.
    /// </summary>
    void _BroadcastChange(Change change)
    {
        if (_OnChange != null)
            _OnChange(change);
    }
    
    /// <summary>
    /// Root of the persisted data. Clubs live inside the user object, and the clubs property is
    /// only a shortcut to user.clubs.
    /// </summary>
    [Serializable]
    public class State
    {
        public User user      = null;
        public Product[] shop = null;
        
        /// <summary>
        /// This is a property, not a field, so JsonUtility does not write it separately; clubs
        /// reach the JSON through user.clubs. The setter creates a blank User when none exists, so
        /// assigning clubs never fails for lack of a user.
        /// </summary>
        public Club[] clubs
        {
            get { return user != null ? user.clubs : null; }
            set
            {
                if (user == null)
                    user = new User();
                user.clubs = value;
            }
        }
        
        /// <summary>
        /// Null when there is no user or no club with that id.
        /// </summary>
        public Club FindClub(string clubId)
        {
            if (user == null)
                return null;
            
            return user.FindClub(clubId);
        }
        
        [Serializable]
        public class User
        {
            public string id                   = null;
            public string alt_id               = null;
            public string facebook_id          = null;
            public string avatar_source        = null;
            public string avatar_custom        = null;
            public string avatar_custom_id     = null;
            public string avatar_timestamp     = null;
            public string display_name        = null;
            public string email                = null;
            public string access_token         = null;
            
            public int diamond = 0;
            public int gold = 0;
            
            public Club[] clubs = null;
            public Club[] pending_clubs = null;
            public SubAccount[] accounts = null;
            
            /// <summary>
            /// A profile counts only when it has both an id and an access token; _UpdateMe ignores
            /// any other profile.
            /// </summary>
            public bool IsValid
            {
                get { return !string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(access_token); }
            }
            
            /// <summary>
            /// Linear search by id that returns the first match.
            /// </summary>
            public Club FindClub(string clubId)
            {
                if (clubs == null)
                    return null;
                for (int i = 0; i < clubs.Length; ++i)
                    if (clubs[i].id == clubId)
                        return clubs[i];
                return null;
            }
            
            [System.Serializable]
            public class SubAccount
            {
                public string id;
                public string alt_id;
                public string display_name;
                public string facebook_id;
                public string avatar_source;
                public string avatar_custom;
                public string avatar_custom_id;
                public string avatar_timestamp;
            }
        }
        
        [Serializable]
        public class Club
        {
            [NonSerialized] public Member[] members      = null;     // do not store
            [NonSerialized] public Table[]  tables       = null;     // do not store
            
            public Member[] pending_members              = null;
            
            public int level                             = 0;
            public int chip                              = 0;
            public string id                             = null;
            public string alt_id                         = null;
            public string owner_id                       = null;
            public int user_level                        = 0;
            public string display_name                   = null;
            public string notice                         = null;
            public bool is_archive                       = false;
            public string avatar_source                  = null;
            public string avatar_custom                  = null;
            public string avatar_custom_id               = null;
            public string avatar_timestamp               = null;
            public int member_count                      = 0;
            public string owner_display_name             = null;
            public ClubStat stat                         = new ClubStat();

            /// <summary>
            /// Archived clubs are invalid, and the Apply methods remove them or filter them out.
            /// </summary>
            public bool IsValid
            {
                get { return !string.IsNullOrEmpty(id) && !is_archive; }
            }
            
            /// <summary>
            /// Maps a member's numeric level to a role: 1 is Owner, 2 is Manager, 4 is Agent, and
            /// any other number is None. Level 3 is Downline only when parent_agent_id names a
            /// member of this club whose level is 4; otherwise it is Member. Example: a level 3
            /// member whose parent X has level 4 gives Downline; if X has level 2 or is not in the
            /// list, the result is Member. Unknown ids give None.
            /// </summary>
            public Club.Member.Type GetMemberType(string memberId)
            {
                var member = FindMember(memberId);
                if (member == null)
                    return Member.Type.None;
                switch(member.level)
                {
                    case 1:
                        return Member.Type.Owner;
                    case 2:
                        return Member.Type.Manager;
                    case 3:
                        if (!string.IsNullOrEmpty(member.parent_agent_id))
                        {
                            var agent = FindMember(member.parent_agent_id);
                            if (agent != null && agent.level == 4)
                                return Member.Type.Downline;
                        }
                        return Member.Type.Member;
                    case 4:
                        return Member.Type.Agent;
                    default:
                        return Member.Type.None;
                }
            }
            
            /// <summary>
            /// Returns the ids of members whose parent_agent_id equals the agent's id, in list
            /// order, without checking their own level. Returns null, not an empty list, when
            /// members are not loaded or the id is not an Agent.
            /// </summary>
            public List<string> GetDownlineIds(string agentId)
            {
                if (members == null)
                    return null;
                
                if (GetMemberType(agentId) != Member.Type.Agent)
                    return null;
                
                var downline_ids = new List<string>();
                for (int i = 0; i < members.Length; ++i)
                    if (members[i].parent_agent_id == agentId)
                        downline_ids.Add(members[i].id);
                return downline_ids;
            }
            
            public Member FindMember(string memberId)
            {
                if (members == null)
                    return null;
                for (int i = 0; i < members.Length; ++i)
                    if (members[i].id == memberId)
                        return members[i];
                return null;
            }
            
            /// <summary>
            /// Looks in the active members first and then in pending_members, so an id present in
            /// both returns the active entry. The active list must be loaded before pending members
            /// are searched.
            /// </summary>
            public Member FindMemberAndPendingMember(string memberId)
            {
                if (members == null)
                    return null;
                for (int i = 0; i < members.Length; ++i)
                    if (members[i].id == memberId)
                        return members[i];
                
                if (pending_members == null)
                    return null;
                for (int i = 0; i < pending_members.Length; ++i)
                    if (pending_members[i].id == memberId)
                        return pending_members[i];
                    
                return null;
            }
            
            [Serializable]
            public class Member
            {
                public string id = null;
                public string alt_id = null;
                public string parent_agent_id = null;
                public string display_name = null;
                public string join_date = null;
                public int chip;
                public int club_chip;
                public int level = 0;
                public MemberStat stat;
                public string facebook_id = null;
                public string avatar_source = null;
                public string avatar_custom_id = null;
                public string avatar_builtin_id = null;
                public string avatar_timestamp = null;

                public bool IsValid
                {
                    get { return !string.IsNullOrEmpty(id); }
                }
                
                [Serializable]
                public class MemberStat
                {
                    public double rake = 0;
                    public int hand = 0;
                    public int buyin = 0;
                    public double winlossamount = 0;
                    public TableData[] tables;
                    
                    [Serializable]
                    public struct TableData{
                        public int buyin;
                        public double winlossamount;
                    }

                    /// <summary>
                    /// Adds the per-table buy-ins to the member's own buyin. Example: buyin 100
                    /// with tables of 50 and 30 gives 180; with no tables array, the result is just
                    /// 100.
                    /// </summary>
                    public int GetSumBuyin()
                    {
                        int sum = 0;
                        if(tables != null)
                        {
                            Array.ForEach(tables, (TableData table) => { sum += table.buyin; });
                        }
                        return sum + buyin;
                    }

                    public double GetSumWinlossAmount()
                    {
                        double sum = 0;
                        if(tables != null)
                        {
                            Array.ForEach(tables, (TableData table) => { sum += table.winlossamount; });
                        }
                        return sum + winlossamount;
                    }
                    
                    /// <summary>
                    /// Total buy-in plus total win/loss. Example: a buy-in total of 180 and a
                    /// win/loss total of -40 give 140.
                    /// </summary>
                    public double GetSumClaimback()
                    {
                        return GetSumBuyin() + GetSumWinlossAmount();
                    }
                }
                
                /// <summary>
                /// Roles returned by GetMemberType; None covers unknown members and unmapped
                /// levels.
                /// </summary>
                public enum Type
                {
                    None = 0,
                    Owner,
                    Manager,
                    Agent,
                    Downline,
                    Member,
                }
            }
            
            [Serializable]
            public class Table
            {
                public string tableid = null;
                public int duration = 0;
                public int starttime = 0;
                public API999K.NewRoomFormData settings = null;
                public RealtimeData realtimedata = null;
                
                /// <summary>
                /// Requires an id, settings and remaining time, so a table that has run out stops
                /// being accepted by the Apply methods.
                /// </summary>
                public bool IsValid
                {
                    get { return !string.IsNullOrEmpty(tableid) && settings != null && TimeLeftInSeconds > 0; }
                }
                
                /// <summary>
                /// Before the start (starttime 0 or less) this is the full duration. After the
                /// start it is duration minus the time elapsed since starttime, as measured by
                /// Epoch.Current, clamped at 0. Example: duration 3600 with 600 elapsed gives 3000,
                /// and 4000 elapsed gives 0. Because it depends on the current time, IsValid can
                /// change between calls.
                /// </summary>
                public int TimeLeftInSeconds
                {
                    get {
                        if (starttime > 0)
                        {
                            var elapse = Epoch.Current() - starttime;
                            return Mathf.Max(duration - elapse, 0);
                        }
                        
                        return duration;
                    }
                }
                
                [Serializable]
                public class RealtimeData
                {
                    public int gameIndex = 0;
                    public int players_count = 0;
                }
            }
            
            [Serializable]
            public struct ClubStat
            {
                public int game;
                public double rake;
                public int hand;
            }
        }
        
        [Serializable]
        public class Product
        {
            public string strategy = null;
            public DemandOffer demand;
            public DemandOffer offer;
            public bool is_active = false;
            public string description = null;
            public string id = null;
            public string name = null;
            public string iap_product_id = null;
            
            [Serializable]
            public struct DemandOffer
            {
                public int diamond;
                public int gold;
                public int chip;
            }
        }
    }
    
    /// <summary>
    /// Serializable record of one change, used both as input to Store and as the payload of
    /// OnChange. kind holds U or D, and scope holds a lowercase name; which payload field is filled
    /// depends on the scope, as the factory methods show. Its interface properties read the same
    /// fields, so clubid serves as both ClubId and RemovedClubId.
    /// </summary>
    [Serializable]
    public class Change : IClubUpdate, IMemberUpdate, ITableUpdate, IClubRemove, IMemberRemove, ITableRemove
    {
        public enum ChangeScope
        {
            None = 0,
            Me,
            Club,
            Member,
            Table,
            Clubs,
            Members,
            Tables,
            Products,
        }
        
        public string kind;
        public string scope;
        
        public string clubid;
        public string memberid;
        public string tableid;
        
        public State.User me;
        public State.Club club;
        public State.Club.Member member;
        public State.Club.Table table;
        public State.Club[] clubs;
        public State.Club.Member[] members;
        public State.Club.Table[] tables;
        public State.Product[] products;
        
        public string ClubId                     { get { return clubid; } }
        public State.Club UpdatedClub            { get { return club; } }
        public State.Club.Member UpdatedMember   { get { return member; } }
        public State.Club.Table UpdatedTable     { get { return table; } }
        
        public string RemovedClubId              { get { return clubid; } }
        public string RemovedMemberId            { get { return memberid; } }
        public string RemovedTableId             { get { return tableid; } }
        
        /// <summary>
        /// Any kind other than U or D is neither an update nor a delete, and _Store ignores it.
        /// </summary>
        public bool IsUpdate                     { get { return kind == "U"; } }
        public bool IsDelete                     { get { return kind == "D"; } }
        
        /// <summary>
        /// Maps the scope text to the enum by exact, case-sensitive matching; any other text gives
        /// None.
        /// </summary>
        public ChangeScope Scope
        {
            get
            {
                switch(scope)
                {
                    case "club":
                        return ChangeScope.Club;
                    case "member":
                        return ChangeScope.Member;
                    case "table":
                        return ChangeScope.Table;
                    case "clubs":
                        return ChangeScope.Clubs;
                    case "members":
                        return ChangeScope.Members;
                    case "tables":
                        return ChangeScope.Tables;
                    case "products":
                        return ChangeScope.Products;
                    case "me":
                        return ChangeScope.Me;
                    default:
                        return ChangeScope.None;
                }
            }
        }
        
        /// <summary>
        /// Each factory fills only the fields its scope uses, and the rest stay null.
        /// </summary>
        public static Change UPDATE_CLUB(State.Club club)
        {
            return new Local.Change{ kind = "U", scope = "club", club = club };
        }
        
        public static Change UPDATE_CLUBS(State.Club[] clubs)
        {
            return new Local.Change{ kind = "U", scope = "clubs", clubs = clubs };
        }
        
        public static Change DELETE_CLUB(string clubid)
        {
            return new Local.Change{ kind = "D", scope = "club", clubid = clubid };
        }
        
        public static Change UPDATE_MEMBER(string clubid, State.Club.Member member)
        {
            return new Local.Change{ kind = "U", scope = "member", clubid = clubid , member = member };
        }
        
        public static Change UPDATE_MEMBERS(string clubid, State.Club.Member[] members)
        {
            return new Local.Change{ kind = "U", scope = "members", clubid = clubid , members = members };
        }
        
        public static Change DELETE_MEMBER(string clubid, string memberid)
        {
            return new Local.Change{ kind = "D", scope = "member", clubid = clubid, memberid = memberid };
        }
        
        public static Change UPDATE_TABLE(string clubid, State.Club.Table table)
        {
            return new Local.Change{ kind = "U", scope = "table", clubid = clubid , table = table };
        }
        
        public static Change UPDATE_TABLES(string clubid, State.Club.Table[] tables)
        {
            return new Local.Change{ kind = "U", scope = "tables", clubid = clubid , tables = tables };
        }
        
        public static Change DELETE_TABLE(string clubid, string tableid)
        {
            return new Local.Change{ kind = "D", scope = "table", clubid = clubid, tableid = tableid };
        }
        
        public static Change UPDATE_PRODUCTS(State.Product[] products)
        {
            return new Local.Change{ kind = "U", scope = "products", products = products };
        }
        
        public static Change UPDATE_ME(State.User me)
        {
            return new Local.Change{ kind = "U", scope = "me", me = me};
        }
    }
    
    #region Interface
    
    public interface IMeUpdate
    {
        State.User Me { get; }
    }
    
    public interface IClubUpdate
    {
        State.Club UpdatedClub { get; }
    }
    
    public interface IMemberUpdate
    {
        string ClubId { get; }
        State.Club.Member UpdatedMember { get; }
    }
    
    public interface ITableUpdate
    {
        string ClubId { get; }
        State.Club.Table UpdatedTable { get; }
    }

    public interface IClubsUpdate
    {
        State.Club[] UpdatedClubs { get; }
    }
    
    public interface IMembersUpdate
    {
        string ClubId { get; }
        State.Club.Member[] UpdatedMembers { get; }
    }
    
    /// <summary>
    /// Same shape as IMembersUpdate; only the interface type tells Store to merge instead of
    /// replace.
    /// </summary>
    public interface IPartialMembersUpdate
    {
        string ClubId { get; }
        State.Club.Member[] UpdatedMembers { get; }
    }
    
    public interface ITablesUpdate
    {
        string ClubId { get; }
        State.Club.Table[] UpdatedTables { get; }
    }
    
    public interface IProductsUpdate
    {
        State.Product[] UpdatedProducts { get; }
    }

    public interface IClubRemove
    {
        string RemovedClubId { get; }
    }
    
    public interface IMemberRemove
    {
        string ClubId { get; }
        string RemovedMemberId { get; }
    }
    
    public interface ITableRemove
    {
        string ClubId { get; }
        string RemovedTableId { get; }
    }
    
    #endregion Interface
}
