using UnityEngine;
using System;

public class AppVersionAndMaintenanceCheck : MonoBehaviour
{
	private float elapsedTime;
	private int lastCheckedSecond;
	private bool maintenanceOn;
	private int? maintenanceStartTime;
	private int? maintenanceEndTime;

	public event Action<AppVersionAndMaintenanceCheck> Updated;

	private static AppVersionAndMaintenanceCheck _instance;
	public static AppVersionAndMaintenanceCheck Instance
	{
		get
		{
			if(_instance == null)
			{
				GameObject go = new GameObject("AppVersionAndMaintenanceCheck");
				_instance = go.AddComponent<AppVersionAndMaintenanceCheck>();
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}

	public static void Check()
	{
		if(_instance == null)
		{
			throw new System.InvalidOperationException();
		}
		
		RemoteSettings.ForceUpdate();
	}

	void Start()
	{
		if(_instance == null)
		{
			throw new System.InvalidOperationException();
		}

		RemoteSettings.Updated += HandleRemoteUpdate;
	}

	void OnDestroy()
	{
		RemoteSettings.Updated -= HandleRemoteUpdate;
	}

	private int showDialogCount = 0;
	private void HandleRemoteUpdate()
	{
		AppDialog.ForceCloseAll();
		IsDeprecated = false;
		NewerAvailable = false;
		IsDeprecating = false;

		System.Version versionMinusRevision = new System.Version(App.VERSION.Major, App.VERSION.Minor, App.VERSION.Build);
		Debug.Log("app-version = " + versionMinusRevision);
		System.Version version;
		string platform = "ios";
		#if UNITY_IPHONE
		platform = "ios";
		#elif UNITY_ANDROID
		platform = "android";
		#endif

		if(GetVersion("current-app-"+platform+"-version", out version))
		{
			NewerAvailable = versionMinusRevision < version;
		}

		if(GetVersion("warning-app-"+platform+"-version", out version))
		{
			IsDeprecating = versionMinusRevision <= version;
		}

		if(GetVersion("support-app-"+platform+"-version", out version))
		{
			IsDeprecated = versionMinusRevision < version;
		}

		// maintenance settings

		maintenanceOn = RemoteSettings.GetBool("maintenance-on");
		GetMaintenanceTime("maintenance-start", out maintenanceStartTime);
		GetMaintenanceTime("maintenance-end", out maintenanceEndTime);

		FirstChecked = true;

		OnRemoteUpdated();
	}

	private void OnRemoteUpdated()
	{
		LastWarningMessage = null;
		showDialogCount = 0;

		if(IsDeprecated)
		{
			ShowDialog(LocalizationService.Get("appversion_deprecated", "Please update app to latest version.", "version", App.VERSION.ToString()), 
				"Ok");
			return;
		}

		if(IsGoingToMaintenance)
		{
			System.DateTime t = Epoch.ConvertFromUnixTimestamp(maintenanceStartTime.Value).ToLocalTime();
			string time = t.ToShortDateString() + " " + t.ToShortTimeString();
			ShowDialog(LocalizationService.Get("appmaintenance_goingto", "Scheduled server maintenance happening soon at about : " + time, "time", time),
				"Ok");
		}
		else if(IsUnderMaintenance)
		{
			string text = LocalizationService.Get("appmaintenance_undergoing", "Our server is undergoing scheduled maintenance. We will be back online shortly. Sorry for the inconvinence.");
			if(maintenanceEndTime.HasValue && maintenanceEndTime.Value > Epoch.ConvertToUnixTimestamp(System.DateTime.UtcNow))
			{
				System.DateTime t = Epoch.ConvertFromUnixTimestamp(maintenanceEndTime.Value).ToLocalTime();
				string time = t.ToShortDateString() + " " + t.ToShortTimeString();
				text += " " + LocalizationService.Get("appmaintenance_backtime", null, "time", time);
			}
			else
			{
				text += " " + LocalizationService.Get("appmaintenance_shortly", "We will be back online shortly.");
			}

			// special case for maintenance
			if(RemoteSettings.HasKey("maintenance-message-override"))
			{
				text = RemoteSettings.GetString("maintenance-message-override");
			}

			ShowDialog(text,
				"Ok");
			return;
		}

		if(IsDeprecating)
		{
			ShowDialog(LocalizationService.Get("appversion_deprecating", "Please update app to latest version.", "version", App.VERSION.ToString()),
				"Ok");
		}
		else if(NewerAvailable)
		{
			ShowDialog(LocalizationService.Get("appversion_neweravailable", "Please update app to latest version."),
				"Ok");
		}

		HandleUpdateDone();
	}

	private void HandleUpdateDone()
	{
		if(showDialogCount == 0)
		{
			InitWarn();
			if(Updated != null)
			{
				Updated(this);
			}
		}
	}

	#region Warning message
	public bool FirstChecked { get; private set; }
	public bool IsDeprecated { get; private set; }
	public bool IsDeprecating { get; private set; }
	public bool NewerAvailable { get; private set; }
	public bool IsGoingToMaintenance { get { return maintenanceOn && maintenanceStartTime.HasValue && maintenanceStartTime.Value > Epoch.ConvertToUnixTimestamp(System.DateTime.UtcNow); } }
	public bool IsUnderMaintenance { get { return maintenanceOn && !IsGoingToMaintenance; } }
	public bool IsValidToLaunch { get { return FirstChecked && !IsDeprecated && !IsUnderMaintenance; } }

	public string LastWarningMessage { get; private set; }

	private readonly int[] warn_minutes = new int[] { 1, 5, 10 };
	private int currentWarnTarget_second = -1;
	private void InitWarn()
	{
		if(IsUnderMaintenance)
		{
			currentWarnTarget_second = -1; // no need for this check
			App.Restart();
		}
		else if(IsGoingToMaintenance)
		{
			currentWarnTarget_second = 0; // scheduled at this time
			int epochNow = Epoch.ConvertToUnixTimestamp(DateTime.UtcNow);
			int diffSeconds = maintenanceStartTime.Value - epochNow;
			Debug.Log(diffSeconds + " seconds until maintenance");

			// find nearest warn target
			for(int i=warn_minutes.Length-1; i>=0; i--)
			{
				if(warn_minutes[i]*60 <= diffSeconds)
				{
					currentWarnTarget_second = warn_minutes[i]*60;
					break;
				}
			}
			Debug.Log("currentWarnTarget = " + currentWarnTarget_second/60 + " min");
			elapsedTime = 0;
			lastCheckedSecond = 0;
		}
		else
		{
			currentWarnTarget_second = -1;
		}
	}

	void Update()
	{
		if(currentWarnTarget_second != -1)
		{
			elapsedTime += Time.deltaTime;
			int round = Mathf.RoundToInt(elapsedTime%(1f));
			if(round != lastCheckedSecond)
			{
				lastCheckedSecond = round;
				int epochNow = Epoch.ConvertToUnixTimestamp(DateTime.UtcNow);
				int diffSeconds = maintenanceStartTime.Value - epochNow;
				if(diffSeconds < currentWarnTarget_second)
				{
					if(currentWarnTarget_second == 0)
					{
						currentWarnTarget_second = -1;
						App.Restart();
					}
					else
					{
						int minutes = currentWarnTarget_second/60;
						string warnMessage = LocalizationService.Get("appmaintenance_warning", "Warning : Server is undergoing in " + minutes + " min.", "minute", minutes.ToString());
						currentWarnTarget_second = -1;
						InitWarn();
						AppDialog.Ok(warnMessage);
					}
				}
			}
		}
	}

	private void ShowDialog(string caption, string buttonLabel = "Ok")
	{
		showDialogCount++;
		AppDialog.OneButton(caption, 
			buttonLabel, AppDialog.Result.Ok, 
			delegate(AppDialog dialog){
				showDialogCount--;
				HandleUpdateDone();
			});

		LastWarningMessage += (string.IsNullOrEmpty(LastWarningMessage) ? string.Empty : "\n\n");
		LastWarningMessage += caption;
	}

	private bool GetVersion(string key, out System.Version version)
	{
		if(!RemoteSettings.HasKey(key))
		{
			version = null;
			return false;
		}

		try
		{
			version = new System.Version(RemoteSettings.GetString(key));
			Debug.Log(key + " = " + version);
		}
		catch(Exception e)
		{
			version = null;
		}
		return version != null;
	}

	private bool GetMaintenanceTime(string key, out int? time)
	{
		if(!RemoteSettings.HasKey(key))
		{
			time = null;
			return false;
		}

		try
		{
			time = RemoteSettings.GetInt(key);
			Debug.Log(key + " = " + time);
		}
		catch(Exception e)
		{
			time = null;
		}
		return time != null;
	}
	#endregion
}
