/*
 * Builds the create-room form for a club game from static option tables and turns the user's
 * choices into NewRoomFormData. Init must run before anything else. It records the gameplay that
 * buyIns depends on, rebuilds the toggle groups from prefabs, and sets slider ranges so that
 * slider positions are indices into the tables. Displayed buy-ins are a multiplier times the small
 * blind, so moving the blinds slider also refreshes the buy-in labels. FormData reads the same
 * indices back, and ButtonClicked_Start hands the form to the callback given to Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static API999K;

public class ClubSceneUI_NewRoomForm : MonoBehaviour
{
	#region Data
	/// <summary>
	/// Player-count choices. The toggle equal to playersLimit_default starts on, so if that default
	/// were missing from the array, no toggle would start on.
	/// </summary>
	private static readonly int[] playersLimits = new int[] { 2, 6, 9 };
	private static readonly int playersLimit_default = 6;
	/// <summary>
	/// Seconds per action; the 20 entry starts selected through an exact float comparison with
	/// actionTime_default.
	/// </summary>
	private static readonly float[] actionTimes = new float[] { 15, 20, 30 };
	private static readonly float actionTime_default = 20;
	/// <summary>
	/// Rake percentages, shown as "5%" and so on; the first entry is selected by default.
	/// </summary>
	private static readonly float[] rakes = new float[] { 5f, 3f, 2f, 1f };
	private static readonly float[] caps = new float[] { 10f, 9f, 8f, 7f, 6f, 5f, 4f, 3f, 2f, 1f, 0.5f };
	/// <summary>
	/// Found in caps with Array.IndexOf (index 7); if it were absent, the first cap would be used.
	/// </summary>
	private static readonly float defaultCap = 3;
	/// <summary>
	/// Room durations in hours; FormData converts the selected one to seconds.
	/// </summary>
	private static readonly float[] timeLimits = new float[] { 0.5f, 1f, 2f,3f, 5f, 8f, 12f };
	private struct Blind
	{
		public int small;
		public int big;
		/// <summary>
		/// Of(small) makes the big blind double the small blind; the table below uses Of(small,
		/// big) with equal values instead.
		/// </summary>
		public static Blind Of(int small) => new Blind() { small = small, big = small * 2 };
		public static Blind Of(int small, int big) => new Blind() { small = small, big = big };
	}
	private static readonly Blind[] blinds = new Blind[]
	{
		Blind.Of(1, 1),
		Blind.Of(3, 3),
		Blind.Of(5, 5),
		Blind.Of(10, 10),
		Blind.Of(15, 15),
		Blind.Of(20, 20),
		Blind.Of(30, 30),
		Blind.Of(50, 50),
		Blind.Of(100, 100),
		Blind.Of(200, 200),
		Blind.Of(300, 300),
		Blind.Of(500, 500),
		Blind.Of(1000, 1000),
	};
	/// <summary>
	/// Buy-in multipliers of the small blind for the current gameplay. Any gameplay other than
	/// ninek or pokdeng throws, so Init, the labels and FormData all fail for it.
	/// </summary>
	private int[] buyIns { get { 
			if (gameplay == RoomGamePlay.ninek) return buyInsX50;
			if (gameplay == RoomGamePlay.pokdeng) return buyInsX100;
			throw new NotSupportedException();
		} }
	private static readonly int[] buyInsX50 = new int[] {
		50,
		100,
		200,
		300,
		400,
		500,
		600,
		700,
		800,
		900,
		1000,
		2000,
		3000,
		4000,
		5000,
		10000,
		20000,
		30000,
		50000,
		100000,
	};
	/// <summary>
	/// Every entry is twice the entry at the same index in buyInsX50. Both tables have 20 entries,
	/// so the buy-in slider range is the same for both games.
	/// </summary>
	private static readonly int[] buyInsX100 = new int[] {
		100,
		200,
		400,
		600,
		800,
		1000,
		1200,
		1400,
		1600,
		1800,
		2000,
		4000,
		6000,
		8000,
		10000,
		20000,
		40000,
		60000,
		100000,
		200000,
	};
	#endregion

	#region Form
	[Header("Form")]
	public InputField roomNameInput;
	public ToggleGroup playersLimitToggles;
	public ToggleGroup actionTimeToggles;
	public GameObject pokdengModeTogglesRoot;
	public ToggleGroup pokdengModeToggles;
	public Slider blindsSlider;
	public LowHighSlider buyinSlider;
	public Dropdown rakeDropdown;
	public Dropdown capDropdown;
	public GameObject capDropdownRoot;
	public Toggle gpsRestrictedToggle;
	public Slider timeLimitSlider;
	#endregion

	#region UI Elements
	[Header("UI Elements")]
	public Text blindsText;
	public Text buyinText;
	public Text maxBuyinText;
	public GameObject timeLimitTexts;
	#endregion

	#region UI Prefabs
	[Header("UI Prefabs")]
	public ClubSceneUI_NewRoomForm_PlayersLimitToggle playersLimitToggle_Prefab;
	public ClubSceneUI_NewRoomForm_ActionTimeToggle actionTimeToggle_Prefab;
	public ClubSceneUI_NewRoomForm_TimeLimitText timeLimitText_Prefab;
	#endregion

	private RoomGamePlay gameplay;
	private Action<ClubSceneUI_NewRoomForm> createRoomCallback;

	public void Init(RoomGamePlay gameplay, Action<ClubSceneUI_NewRoomForm> createRoomCallback)
	{
		this.gameplay = gameplay;
		this.createRoomCallback = createRoomCallback;
		// The cap dropdown is shown only for ninek and the mode toggles only for pokdeng, although
		// FormData still reads the cap for both.
		capDropdownRoot.SetActive(gameplay == RoomGamePlay.ninek);
		pokdengModeTogglesRoot.SetActive(gameplay == RoomGamePlay.pokdeng);
		// playersLimitToggles
		for (int i = 0; i < playersLimitToggles.transform.childCount; ++i)
		{
			// Children left from an earlier setup are destroyed before the new toggles are built.
			Destroy(playersLimitToggles.transform.GetChild(i).gameObject);
		}
		foreach (var playersLimit in playersLimits)
		{
			var playersLimitToggle = Instantiate(playersLimitToggle_Prefab, playersLimitToggles.transform, false);
			playersLimitToggle.group = playersLimitToggles;
			playersLimitToggle.PlayersLimit = playersLimit;
			if (playersLimit == playersLimit_default) playersLimitToggle.isOn = true;
		}
		// actionTimeToggles
		for (int i = 0; i < actionTimeToggles.transform.childCount; ++i)
		{
			Destroy(actionTimeToggles.transform.GetChild(i).gameObject);
		}
		foreach (var actionTime in actionTimes)
		{
			var actionTimeToggle = Instantiate(actionTimeToggle_Prefab, actionTimeToggles.transform, false);
			actionTimeToggle.group = actionTimeToggles;
			actionTimeToggle.ActionTime = actionTime;
			if (actionTime == actionTime_default) actionTimeToggle.isOn = true;
		}
		// blindSlider
		blindsSlider.minValue = 0;
		blindsSlider.maxValue = blinds.Length - 1;
		blindsSlider.value = 0;
		blindsSlider.wholeNumbers = true;
		UpdateBlindsText(blindsSlider.value);
		blindsSlider.onValueChanged.AddListener(UpdateBlindsText);
		// buyinSlider
		buyinSlider.minValue = 0;
		// The low and high handles start at the smallest and largest multipliers, indices 0 and
		// 19.
		buyinSlider.maxValue = buyIns.Length - 1;
		buyinSlider.lowValue = 0;
		buyinSlider.highValue = buyIns.Length - 1;
		buyinSlider.wholeNumbers = true;
		UpdateBuyInText(buyinSlider.lowValue, buyinSlider.highValue);
		buyinSlider.LowHighChanged.AddListener(UpdateBuyInText);
		// rakeDropdown
		var rakeOptions = Array.ConvertAll(rakes, input => new ClubSceneUI_NewRoomForm_RakeOption(input));
		rakeDropdown.ClearOptions();
		rakeDropdown.AddOptions(new List<Dropdown.OptionData>(rakeOptions));
		rakeDropdown.value = 0;
		// capDropdown
		var capOptions = Array.ConvertAll(caps, input => new ClubSceneUI_NewRoomForm_CapOption(input));
		capDropdown.ClearOptions();
		capDropdown.AddOptions(new List<Dropdown.OptionData>(capOptions));
		var capDefaultIndex = Array.IndexOf(caps, defaultCap);
		capDropdown.value = capDefaultIndex >= 0 ? capDefaultIndex : 0;
		// Only the maximum is set here. Each slider step maps to one timeLimits entry, and one
		// label per entry is added below.
		timeLimitSlider.maxValue = timeLimits.Length - 1;
		// timeLimitTexts
		for (int i = 0; i < timeLimitTexts.transform.childCount; ++i)
		{
			Destroy(timeLimitTexts.transform.GetChild(i).gameObject);
		}
		foreach (var timeLimit in timeLimits)
		{
			var timeLimitText = Instantiate(timeLimitText_Prefab, timeLimitTexts.transform, false);
			timeLimitText.TimeLimit = timeLimit;
		}
	}

	private void UpdateBlindsText(float sliderValue)
	{
		// The blinds label shows the big blind.
		blindsText.text = blinds[(int)sliderValue].big.ToString();
		UpdateBuyInText(buyinSlider.lowValue, buyinSlider.highValue);
	}

	private void UpdateBuyInText(float lowSliderValue, float highSliderValue)
	{
		// Buy-in is the multiplier times the small blind. With blinds index 2 (5/5) and ninek, the
		// lowest handle gives 50 × 5 = 250 and the highest gives 100000 × 5 = 500,000, written
		// with group separators by "#,#".
		buyinText.text = (buyIns[(int)lowSliderValue] * blinds[(int)blindsSlider.value].small).ToString("#,#");
		maxBuyinText.text = (buyIns[(int)highSliderValue] * blinds[(int)blindsSlider.value].small).ToString("#,#");
	}

	public NewRoomFormData FormData
	{
		get
		{
			var formData = new NewRoomFormData();
			formData.display_name = roomNameInput.text;
			formData.gameplay = gameplay.ToString();
			// The first toggle found on wins; if none is on, players_limit keeps its default
			// value.
			foreach (var playersLimitToggle in playersLimitToggles.GetComponentsInChildren<ClubSceneUI_NewRoomForm_PlayersLimitToggle>())
			{
				if (playersLimitToggle.isOn)
				{
					formData.players_limit = playersLimitToggle.PlayersLimit;
					break;
				}
			}
			foreach (var actionTimeToggle in actionTimeToggles.GetComponentsInChildren<ClubSceneUI_NewRoomForm_ActionTimeToggle>())
			{
				if (actionTimeToggle.isOn)
				{
					formData.action_time = actionTimeToggle.ActionTime;
					break;
				}
			}
			formData.blinds_small = blinds[(int)blindsSlider.value].small;
			formData.blinds_big = blinds[(int)blindsSlider.value].big;
			formData.buyin_min = buyIns[(int)buyinSlider.lowValue] * blinds[(int)blindsSlider.value].small;
			formData.buyin_max = buyIns[(int)buyinSlider.highValue] * blinds[(int)blindsSlider.value].small;
			formData.rake = ((ClubSceneUI_NewRoomForm_RakeOption)rakeDropdown.options[rakeDropdown.value]).Rake;
			formData.cap = ((ClubSceneUI_NewRoomForm_CapOption)capDropdown.options[capDropdown.value]).Cap;
			// Hours become whole seconds: 0.5 gives 1800 and 12 gives 43200.
			formData.duration = (int)(timeLimits[(int)timeLimitSlider.value] * 60f * 60f);
			formData.gps_restricted = gpsRestrictedToggle.isOn;
			// gamemode is filled only for pokdeng, from the ClubSceneUI_NewRoomForm_PokdengMode on
			// the first toggle that is on.
			if (gameplay == RoomGamePlay.pokdeng)
			{
				foreach (var toggle in pokdengModeToggles.GetComponentsInChildren<Toggle>())
				{
					if (toggle.isOn)
					{
						var mode = toggle.GetComponent<ClubSceneUI_NewRoomForm_PokdengMode>();
						formData.gamemode = mode.mode;
						break;
					}
				}
			}
			return formData;
		}
	}

	public void ButtonClicked_Start()
	{
		// Passes the form itself so the callback can read FormData; Init must have supplied the
		// callback first.
		createRoomCallback(this);
	}
}

public class ClubSceneUI_NewRoomForm_RakeOption : Dropdown.OptionData
{
	/// <summary>
	/// The label is the rake with a percent sign, so 5 shows "5%".
	/// </summary>
	public ClubSceneUI_NewRoomForm_RakeOption(float rake) : base(rake + "%")
	{
		Rake = rake;
	}
	public float Rake { get; private set; }
}

public class ClubSceneUI_NewRoomForm_CapOption : Dropdown.OptionData
{
	/// <summary>
	/// Values above 1 get the plural: 10 shows "10 BBs", while 1 and 0.5 show "1 BB" and "0.5 BB".
	/// </summary>
	public ClubSceneUI_NewRoomForm_CapOption(float cap) : base(cap + (cap > 1 ? " BBs" : " BB"))
	{
		Cap = cap;
	}
	public float Cap { get; private set; }
}
