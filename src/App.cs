/*
 * App is a lazily created singleton that lives across scene loads and adds a Local component to
 * its GameObject. Init runs once at startup: it sets the frame rate, keeps the screen awake, turns
 * off logging and points RESTHub at the production endpoint. Restart does not restart right away.
 * It sets a flag that Update acts on once SceneSwitcher is ready. OnApplicationPause records when
 * the app was paused, and on resume after a long enough gap it re-queries the user through
 * GlobalQuery.Me.
 */
using UnityEngine;

public class App : MonoBehaviour
{
	private const int AWAY_AUTO_REFRESH_SECONDS = 10;

	public static readonly System.Version VERSION = new System.Version(Application.version);
	public static readonly string DEVELOPMENT_API_ENDPOINT = "http://core-server-dev.example/dummy";
	public static readonly string PRODUCTION_API_ENDPOINT = "https://core-server.example/alpha";

	private static App _instance;
	/// <summary>
	/// Start throws while _instance is still null, so an App component is expected to come from
	/// this getter rather than from a scene.
	/// </summary>
	public static App Instance {
		get
		{
			if(_instance == null)
			{
				GameObject go = new GameObject("App");
				_instance = go.AddComponent<App>();
				go.AddComponent<Local>();
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}

	void Start()
	{
		if(_instance == null)
		{
			throw new System.InvalidOperationException();
		}
	}

	/// <summary>
	/// readyFrames counts frames since Restart on which SceneSwitcher was ready; lastPauseEpoch
	/// holds Epoch.Current() at the last pause.
	/// </summary>
	int readyFrames = 0;
	bool needRestart = false;
	int lastPauseEpoch = 0;

	void Update()
	{
		if(needRestart && SceneSwitcher.IsReady)
		{
			LoadingUI.LocalizedShow("global_refreshing", "Loading...");
			readyFrames++;
			// Restart zeroes readyFrames, so the first ready frame only reaches 1 and shows the
			// loading overlay; the second reaches 2 and runs _Restart, giving the overlay one
			// frame on screen before the teardown.
			if(readyFrames >= 2)
			{
				_Restart();
				LoadingUI.Hide();
				needRestart = false;
			}
		}
	}

	private bool initCalled = false;
	public static void Init()
	{
		Instance._Init();
	}
	private void _Init()
	{
		// A second Init throws.
		if(initCalled)
		{
			throw new System.InvalidOperationException();
		}

		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		Debug.unityLogger.logEnabled = false;

		RESTHub.EndPoint = PRODUCTION_API_ENDPOINT;

		initCalled = true;
	}

	public static void Reset()
	{
		Instance._Reset();
	}
	private void _Reset()
	{
		// Tears down requests, game clients and cached data without changing scene.
		RESTHub.AbortAll();
		GambitEngine.Instance.DestroyAllClients();
		Local.ClearCache();
	}

	public static void LogoutAndRestart()
	{
		Instance._LogoutAndRestart();
	}
	private void _LogoutAndRestart()
	{
		Local.ClearCache();
		Restart();
	}

	/// <summary>
	/// Calling Restart again before it runs resets the frame count, delaying it by up to two more
	/// ready frames.
	/// </summary>
	public static void Restart()
	{
		Instance.needRestart = true;
		Instance.readyFrames = 0;
	}
	private bool _Restart()
	{
		if(SceneSwitcher.IsReady)
		{
			AppDialog.ForceCloseAll();
			RESTHub.AbortAll();
			GambitEngine.Instance.DestroyAllClients();

			// LaunchScene is left in place; any other active scene is replaced by BaseScene.
			if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != typeof(LaunchScene).Name)
			{
				SceneSwitcher.Replace<BaseScene>();
			}
			return true;
		}
		return false;
	}

	public static void ShowQuitDialog()
	{
		Instance._ShowQuitDialog();
	}

	private void _ShowQuitDialog()
	{
		// The dialog opens only on the frame Escape goes down, so this has an effect only when
		// called every frame.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			string text = LocalizationService.Get("menu_scene_quit_warn", "Are you sure to quit the game?");
			AppDialog.OkCancel(text,
				delegate(AppDialog dialog) {
					if( dialog.DialogResult == AppDialog.Result.Ok )
					{
						Application.Quit();
					}
				});
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// when unpausing
		if(!pauseStatus)
		{
			// Example: paused at 1000 and resumed at 1012 gives 12 ≥ 10, so the user is refreshed
			// with the loading overlay; resumed at 1005 gives 5 and nothing happens.
			int timeSincePause = Epoch.Current() - lastPauseEpoch;
			if(timeSincePause >= AWAY_AUTO_REFRESH_SECONDS)
			{
				if(SceneSwitcher.CurrentScene == typeof(LaunchScene).Name || SceneSwitcher.CurrentScene == typeof(LoginScene).Name)
				{
					return;
				}
				GlobalQuery.Me(false);
			}
		}
		else
		{
			lastPauseEpoch = Epoch.Current();
		}
	}
}
