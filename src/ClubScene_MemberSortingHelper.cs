/*
 * Orders club members for display by one of three statistics chosen from a dropdown. The
 * constructor fills the dropdown with one option per entry of sorts, labelled by the enum name,
 * and selects Fee. CurrentSorting holds the chosen key, and Sort orders a member list by it from
 * largest to smallest.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ClubScene_MemberSortingHelper
{
	private Dropdown memberSortDropdown;

	public ClubScene_MemberSortingHelper(Dropdown memberSortDropdown)
	{
		this.memberSortDropdown = memberSortDropdown;
		this.CurrentSorting = ClubSceneUI_MemberItem.Sort.Fee;

		MemberSortDropdownItem[] memberSortDropdownItems = Array.ConvertAll(sorts, sort => { return new MemberSortDropdownItem(sort); } );
		memberSortDropdown.ClearOptions();
		memberSortDropdown.AddOptions(new List<Dropdown.OptionData>(memberSortDropdownItems));
		memberSortDropdown.value = (int)CurrentSorting;
	}

	private class MemberSortDropdownItem : Dropdown.OptionData
	{
		public MemberSortDropdownItem(ClubSceneUI_MemberItem.Sort sort) : base(sort.ToString())
		{
			this.Sort = sort;
		}
		public ClubSceneUI_MemberItem.Sort Sort { get; private set; }
	}

	/// <summary>
	/// Order of the options shown in the dropdown.
	/// </summary>
	public static ClubSceneUI_MemberItem.Sort[] sorts = new ClubSceneUI_MemberItem.Sort[] { ClubSceneUI_MemberItem.Sort.Fee, ClubSceneUI_MemberItem.Sort.Hands, ClubSceneUI_MemberItem.Sort.Winnings };

	public ClubSceneUI_MemberItem.Sort CurrentSorting { get; set; }

	public void Sort(List<Local.State.Club.Member> members)
	{
		members.Sort(delegate(Local.State.Club.Member a, Local.State.Club.Member b)
		{
			// b is compared with a, so larger values come first; members with 30 and 12 hands end
			// up ordered 30, 12.
			return GetSortValue(CurrentSorting, b).CompareTo(GetSortValue(CurrentSorting, a));
		});
	}

	/// <summary>
	/// Values are scaled by 100 to an int so the comparer can compare them. For example, rake
	/// 1.234 becomes 123, so differences below 0.01 count as ties. Winnings are truncated to a
	/// whole number before scaling.
	/// </summary>
	private int GetSortValue(ClubSceneUI_MemberItem.Sort sort, Local.State.Club.Member member)
	{

		double value;

		switch (sort)
		{
		case ClubSceneUI_MemberItem.Sort.Fee:
			value = member.stat.rake;
			break;
		case ClubSceneUI_MemberItem.Sort.Hands:
			value = member.stat.hand;
			break;
		case ClubSceneUI_MemberItem.Sort.Winnings:
			value = (int)member.stat.GetSumWinlossAmount();
			break;
		default:
			value = 0;
			break;
		}

		return (int)(value * 100);
	}
}
