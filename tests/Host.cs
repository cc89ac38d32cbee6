using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: a fresh engine for each test, and frames driven until a condition holds.
/// </summary>
public static class Host
{
    public static void Start()
    {
        Engine.Stop();
        Engine.Start("Bootstrap", typeof(App).Assembly);
    }

    /// <summary>Starts the engine and the game as Bootstrap does, with the API pointed at the backend stand-in.</summary>
    public static void StartApp(string endpoint = "http://127.0.0.1:9")
    {
        Start();
        App.Init();
        RESTHub.EndPoint = endpoint;
    }

    static readonly string remoteSettingsFile = Path.Combine(Path.GetTempPath(), "remote-settings-" + Guid.NewGuid().ToString("N") + ".json");

    /// <summary>
    /// Puts these settings (a JSON object) on the remote config stand-in's server side; the game
    /// reads them at its next RemoteSettings.ForceUpdate.
    /// </summary>
    public static void ServeRemoteSettings(string json)
    {
        File.WriteAllText(remoteSettingsFile, json);
        Environment.SetEnvironmentVariable(RemoteSettings.FileSetting, remoteSettingsFile);
    }

    /// <summary>The overlays BaseScene wires in the game's scenes: loading, notification and the AppDialog prefab.</summary>
    public static void Overlays()
    {
        var loading = Overlay<LoadingUI>();
        loading.loadingText = loading.gameObject.AddComponent<UnityEngine.UI.Text>();
        loading.Init();
        var notification = Overlay<NotificationUI>();
        notification.notifcationText = notification.gameObject.AddComponent<UnityEngine.UI.Text>();
        notification.Init();
        var dialog = new GameObject("AppDialog").AddComponent<AppDialog>();
        dialog.caption_Text = Child<UnityEngine.UI.Text>(dialog, "caption");
        dialog.button0 = Child<UnityEngine.UI.Button>(dialog, "button0");
        dialog.button0_Text = Child<UnityEngine.UI.Text>(dialog, "button0_Text");
        dialog.button1 = Child<UnityEngine.UI.Button>(dialog, "button1");
        dialog.button1_Text = Child<UnityEngine.UI.Text>(dialog, "button1_Text");
        Resources.Add("AppDialog", dialog.gameObject);
    }

    static T Overlay<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        Object.DontDestroyOnLoad(go);
        return go.AddComponent<T>();
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    public static void Frames(int count, float deltaTime = 1f / 60f)
    {
        for (int i = 0; i < count; i++) Engine.Frame(deltaTime);
    }

    /// <summary>Runs real-time frames until the condition holds; fails after timeoutSeconds.</summary>
    public static void Until(Func<bool> condition, float timeoutSeconds = 10f)
    {
        var clock = Stopwatch.StartNew();
        var last = clock.Elapsed;
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < timeoutSeconds, "timed out");
            Thread.Sleep(5);
            var now = clock.Elapsed;
            Engine.Frame((float)(now - last).TotalSeconds);
            last = now;
        }
    }

    /// <summary>Makes a call the way the game does (error and success callbacks) and runs frames until it answers; it must succeed.</summary>
    public static T Ok<T>(Action<Action<RESTHub.RESTError>, Action<T>> call)
    {
        var answer = Answer(call);
        Assert.True(answer.Item1 == null, "call failed: " + (answer.Item1 == null ? "" : answer.Item1.apiErrorCode + " " + answer.Item1.systemErrorCode + " " + answer.Item1.errorMessage));
        return answer.Item2;
    }

    /// <summary>As Ok, but the call must fail; its error is returned.</summary>
    public static RESTHub.RESTError Fail<T>(Action<Action<RESTHub.RESTError>, Action<T>> call, float timeoutSeconds = 10f)
    {
        var answer = Answer(call, timeoutSeconds);
        Assert.NotNull(answer.Item1);
        return answer.Item1;
    }

    static Tuple<RESTHub.RESTError, T> Answer<T>(Action<Action<RESTHub.RESTError>, Action<T>> call, float timeoutSeconds = 10f)
    {
        bool done = false;
        RESTHub.RESTError error = null;
        T response = default(T);
        call(e => { error = e; done = true; }, r => { response = r; done = true; });
        Until(() => done, timeoutSeconds);
        return Tuple.Create(error, response);
    }
}
