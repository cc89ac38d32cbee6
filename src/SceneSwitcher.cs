/*
 * Wraps SceneManager behind static calls that create one persistent SceneSwitcher on first use and
 * hand an optional config object to the next scene that loads. Switch loads the target additively
 * and remembers the active scene. When the new scene's sceneLoaded fires, that scene becomes
 * active, its root ConfigurableScene receives the config, and the remembered scene is unloaded
 * asynchronously. IsReady stays false from a Switch until that old scene's sceneUnloaded arrives,
 * so callers check it before switching again. Add loads additively without recording a scene to
 * unload, and Replace loads in Single mode either now or on the next Update.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    bool isReady = false;
    string previousSceneToUnload;
    /// <summary>
    /// Handed to the next loaded scene's ConfigurableScene and cleared there, so a later Add,
    /// Switch or Replace before that load overwrites it.
    /// </summary>
    object configNextLoadedScene;
    /// <summary>
    /// Scene name to load in Single mode on the next Update; null or empty means nothing is
    /// pending.
    /// </summary>
    string nextFrameReplace;
    string lastUnloadedScene;

    static SceneSwitcher _instance;

    public static bool IsReady => Instance.isReady;
    public static string LastUnloadedScene => Instance.lastUnloadedScene;

    public static string CurrentScene => SceneManager.GetActiveScene().name;

    public static void Add(string sceneName, object config = null)
    {
        Instance._Add(sceneName, config);
    }
    public static void Add<T>(object config = null) {
        Instance._Add(typeof(T).Name, config);
    }

    public static void Switch(string sceneName, object config = null)
    {
        Instance._Switch(sceneName, config);
    }
    public static void Switch<T>(object config = null)
    {
        Instance._Switch(typeof(T).Name, config);
    }

    public static void Replace(string sceneName, object config = null, bool nextFrame = false)
    {
        Instance._Replace(sceneName, config, nextFrame);
    }
    public static void Replace<T>(object config = null, bool nextFrame = false)
    {
        Instance._Replace(typeof(T).Name, config, nextFrame);
    }

    /// <summary>
    /// On first access this builds a GameObject kept across scene loads. AddComponent runs Awake at
    /// once, so the events are hooked and isReady is true before the getter returns.
    /// </summary>
    static SceneSwitcher Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject obj = new GameObject("SceneSwitcher");
                DontDestroyOnLoad(obj);
                _instance = obj.AddComponent<SceneSwitcher>(); ;
            }
            return _instance;
        }
    }
    private void Awake()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
        isReady = true;
    }

    /// <summary>
    /// Deferring to Update makes the Single load happen on a later frame than the Replace call, not
    /// inside it.
    /// </summary>
    private void Update()
    {
        if (!string.IsNullOrEmpty(nextFrameReplace))
        {
            SceneManager.LoadScene(nextFrameReplace, LoadSceneMode.Single);
            nextFrameReplace = null;
        }
    }

    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= SceneManager_sceneUnloaded;
        SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
    }
    void _Switch(string sceneName, object config)
    {
        if (!isReady)
        {
            throw new InvalidOperationException("check IsReady first before Switch");
        }
        isReady = false;
        if (previousSceneToUnload != null)
        {
            throw new InvalidOperationException();
        }
        // The scene active now is the one to drop; SceneManager_sceneLoaded unloads it once the
        // new scene arrives, and its sceneUnloaded restores isReady.
        previousSceneToUnload = SceneManager.GetActiveScene().name;
        configNextLoadedScene = config;

        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }
    void _Add(string sceneName, object config)
    {
        configNextLoadedScene = config;
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }
    void _Replace(string sceneName, object config, bool nextFrame)
    {
        configNextLoadedScene = config;
        if (nextFrame)
        {
            nextFrameReplace = sceneName;
        }
        else
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
    }
    /// <summary>
    /// Runs for every loaded scene, whether it came from Add, Switch or Replace, and makes it
    /// active before configuring it.
    /// </summary>
    void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        SceneManager.SetActiveScene(scene);
        ConfigurableScene cscene = null;
        // Only root objects are searched, and the first ConfigurableScene found is used.
        foreach (var item in scene.GetRootGameObjects())
        {
            var sComp = item.GetComponent<ConfigurableScene>();
            if (sComp != null)
            {
                cscene = sComp;
                break;
            }
        }
        if (configNextLoadedScene != null && cscene == null)
        {
            Debug.LogWarning("There should be a ConfigurableScene in the root game objects of " + scene.name + " scene to apply config");
        }
        if (cscene != null && configNextLoadedScene == null)
        {
            Debug.LogWarning(scene.name + " scene is expected to have configuration of type " + cscene.ConfigType + " provided because a ConfigurableScene component is founded, Do you for get to supply config?");
        }

        if (cscene != null)
        {
            // A missing config falls back to the scene's DefaultConfig. The type must match
            // ConfigType exactly, so an instance of a subclass is rejected with an error.
            var config = configNextLoadedScene;
            if (config == null)
                config = cscene.DefaultConfig;
            if (config != null && config.GetType() != cscene.ConfigType)
            {
                Debug.LogError(scene.name + " scene config must be type " + cscene.ConfigType + ", instead it is " + config.GetType() );
            }
            else
            {
                cscene.Config(config);
            }
            configNextLoadedScene = null;
        }

        // The unload is requested after SetActiveScene, so the old scene is no longer the active
        // one when it goes.
        if (previousSceneToUnload != null)
        {
            SceneManager.UnloadSceneAsync(previousSceneToUnload);
        }
    }

    /// <summary>
    /// Every unloaded scene is recorded, but only the one remembered by _Switch ends the pending
    /// switch.
    /// </summary>
    private void SceneManager_sceneUnloaded(Scene scene)
    {
        lastUnloadedScene = scene.name;
        if (scene.name == previousSceneToUnload)
        {
            previousSceneToUnload = null;
            isReady = true;
        }
    }
}
