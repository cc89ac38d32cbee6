using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Member = Local.State.Club.Member;

/// <summary>The club screen's rules that live in its own non-visual code: the create-table form and the member sort.</summary>
public class ClubFormTests
{
    /// <summary>
    /// Gives a fresh GameObject named name holding one new T, placed under parent when one is
    /// given.
    /// </summary>
    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    [Fact]
    public void NewRoomFormBuildsTheCreateTableRequestOverTheFullBuyInRange()
    {
        Host.Start();
        var form = Make<ClubSceneUI_NewRoomForm>("form");
        form.roomNameInput = Make<InputField>("name", form.transform);
        form.playersLimitToggles = Make<ToggleGroup>("players", form.transform);
        form.actionTimeToggles = Make<ToggleGroup>("times", form.transform);
        form.pokdengModeToggles = Make<ToggleGroup>("modes", form.transform);
        form.pokdengModeTogglesRoot = form.pokdengModeToggles.gameObject;
        form.blindsSlider = Make<Slider>("blinds", form.transform);
        form.buyinSlider = Make<LowHighSlider>("buyin", form.transform);
        form.rakeDropdown = Make<Dropdown>("rake", form.transform);
        form.capDropdown = Make<Dropdown>("cap", form.transform);
        form.capDropdownRoot = form.capDropdown.gameObject;
        form.gpsRestrictedToggle = Make<Toggle>("gps", form.transform);
        form.timeLimitSlider = Make<Slider>("time", form.transform);
        form.blindsText = Make<Text>("blindsText", form.transform);
        form.buyinText = Make<Text>("buyinText", form.transform);
        form.maxBuyinText = Make<Text>("maxBuyinText", form.transform);
        form.timeLimitTexts = new GameObject("timeTexts");
        form.playersLimitToggle_Prefab = Make<ClubSceneUI_NewRoomForm_PlayersLimitToggle>("playersPrefab");
        form.actionTimeToggle_Prefab = Make<ClubSceneUI_NewRoomForm_ActionTimeToggle>("timePrefab");
        form.timeLimitText_Prefab = Make<Text>("timeTextPrefab").gameObject.AddComponent<ClubSceneUI_NewRoomForm_TimeLimitText>();
        // A single pokdeng mode toggle sits under the modes group, and switching it on below is
        // what makes gamemode come out as "shot".
        var shot = Make<Toggle>("shot", form.pokdengModeToggles.transform);
        shot.gameObject.AddComponent<ClubSceneUI_NewRoomForm_PokdengMode>().mode = "shot";

        ClubSceneUI_NewRoomForm started = null;
        // Init with the pokdeng gameplay hides the cap dropdown and shows the lowest blinds, 1,
        // with a maximum buy-in of 200,000.
        form.Init(API999K.RoomGamePlay.pokdeng, f => started = f);
        Assert.False(form.capDropdownRoot.activeSelf);
        Assert.Equal("1", form.blindsText.text);
        Assert.Equal("200,000", form.maxBuyinText.text);

        // Players limit, action time, rake and cap are never set here, so the 6, 20, 5 and 3 below
        // are the form's own defaults.
        form.roomNameInput.text = "Friday";
        // These are slider positions, not amounts: blinds 12 yields 1000 for both blinds, buy-in
        // low 1 yields a minimum of 200,000, and time limit 6 yields a duration of 43200.
        form.blindsSlider.value = 12;
        form.buyinSlider.lowValue = 1;
        form.timeLimitSlider.value = 6;
        form.gpsRestrictedToggle.isOn = true;
        shot.isOn = true;
        form.ButtonClicked_Start();

        var data = started.FormData;
        Assert.Equal(new object[] { "Friday", "pokdeng", 6, 20f, 1000f, 1000f, 200000f, 200000000f, 5f, 3f, 43200, true, "shot" },
            new object[] { data.display_name, data.gameplay, data.players_limit, data.action_time, data.blinds_small, data.blinds_big, data.buyin_min, data.buyin_max, data.rake, data.cap, data.duration, data.gps_restricted, data.gamemode });
        // The maximum buy-in follows the blind: 200,000 at a big blind of 1 and 200,000,000 at
        // 1000, which is 200,000 big blinds in both asserted cases.
        Assert.Equal("200,000,000", form.maxBuyinText.text);
    }

    static Member Row(string id, double rake, int hand, double winloss, double tableWinloss)
    {
        return new Member { id = id, stat = new Member.MemberStat { rake = rake, hand = hand, winlossamount = winloss, tables = new[] { new Member.MemberStat.TableData { winlossamount = tableWinloss } } } };
    }

    [Fact]
    public void MemberSortOrdersDescendingByTheChosenColumn()
    {
        Host.Start();
        var dropdown = Make<Dropdown>("sort");
        var sorting = new ClubScene_MemberSortingHelper(dropdown);
        Assert.Equal(new[] { "Fee", "Hands", "Winnings" }, dropdown.options.Select(o => o.text));
        Assert.Equal(ClubSceneUI_MemberItem.Sort.Fee, sorting.CurrentSorting);

        var members = new List<Member> { Row("a", 1.5, 3, -20, 5), Row("b", 2.25, 1, 10, 10), Row("c", 0.5, 7, 40, -50) };
        // Sort reorders the list in place, highest first: by fee b 2.25, a 1.5, c 0.5; by hands c
        // 7, a 3, b 1.
        sorting.Sort(members);
        Assert.Equal("bac", string.Concat(members.Select(m => m.id)));
        sorting.CurrentSorting = ClubSceneUI_MemberItem.Sort.Hands;
        sorting.Sort(members);
        Assert.Equal("cab", string.Concat(members.Select(m => m.id)));
        // Winnings add the per-table results: b 20, c -10, a -15.
        sorting.CurrentSorting = ClubSceneUI_MemberItem.Sort.Winnings;
        sorting.Sort(members);
        Assert.Equal("bca", string.Concat(members.Select(m => m.id)));
    }
}
