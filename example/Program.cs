// The start. It does the host's part and no more: starts the engine stand-in (running the game's
// [RuntimeInitializeOnLoadMethod] methods), puts a Bootstrap on the first scene and runs frames.
// Bootstrap.Start calls App.Init, then Bootstrap.Update switches to BaseScene. The program prints
// the active scene as it changes and ends with 0 once BaseScene is active (scene content is not
// written, so nothing follows it here).
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        Engine.Start("Bootstrap", typeof(Bootstrap).Assembly);
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        // The game's own hosts are never called: once App.Init has run, the API endpoint is this
        // machine's (the backend stand-in, stubs/server), from the GAME_API_ENDPOINT setting.
        string endpoint = Environment.GetEnvironmentVariable("GAME_API_ENDPOINT") ?? "http://127.0.0.1:8080";
        string shown = null;
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            Engine.Frame(1f / 60f);
            RESTHub.EndPoint = endpoint;
            string active = SceneManager.GetActiveScene().name;
            if (active != shown)
            {
                Console.WriteLine("Active scene: " + active);
                shown = active;
            }
            if (active == "BaseScene" && SceneSwitcher.IsReady) return 0;
            Thread.Sleep(16);
        }
        return 1;
    }
}
