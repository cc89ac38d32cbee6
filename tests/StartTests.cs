/*
 * Covers start-up and scene switching: Bootstrap initializes the App once and moves to BaseScene,
 * SceneSwitcher hands configs to ConfigurableScene and becomes ready only after the old scene
 * unloads, and App.Restart returns to BaseScene. WithSceneContent hooks sceneLoaded to place a
 * TableConfigScene in each scene as it loads and returns them in load order.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    class TableConfigScene : ConfigurableScene
    {
        /// <summary>
        /// Holds whatever Config received, so the test can see which config reached the scene.
        /// </summary>
        public object received;
        public override Type ConfigType { get { return typeof(string); } }
        /// <summary>
        /// A null default makes a refused config show up as null in received.
        /// </summary>
        public override object DefaultConfig { get { return null; } }
        public override void Config(object config) { received = config; }
    }

    [Fact]
    public void BootstrapInitsTheAppAndSwitchesOnceToBaseScene()
    {
        Host.Start();
        var bootstrap = new GameObject("Bootstrap").AddComponent<Bootstrap>();
        Host.Frames(4);
        Assert.Equal("BaseScene", SceneManager.GetActiveScene().name);
        Assert.True(SceneSwitcher.IsReady);
        // Unity's overloaded == reports the destroyed Bootstrap as null.
        Assert.True(bootstrap == null);
        Assert.Equal(App.PRODUCTION_API_ENDPOINT, RESTHub.EndPoint);
        Assert.NotNull(Local.Instance);
        // A second Init throws: the app initializes only once.
        Assert.Throws<InvalidOperationException>(() => App.Init());
    }

    /// <summary>Puts a ConfigurableScene on each scene as it loads, as the scene's own content would.</summary>
    static TableConfigScene[] WithSceneContent(Action body)
    {
        var made = new System.Collections.Generic.List<TableConfigScene>();
        Action<Scene, LoadSceneMode> content = (scene, mode) =>
        {
            // Making the new scene active puts the created object into it.
            SceneManager.SetActiveScene(scene);
            made.Add(new GameObject(scene.name).AddComponent<TableConfigScene>());
        };
        SceneManager.sceneLoaded += content;
        try { body(); } finally { SceneManager.sceneLoaded -= content; }
        return made.ToArray();
    }

    [Fact]
    public void SwitchPassesTheConfigAndIsReadyOnlyAfterTheOldSceneUnloads()
    {
        Host.Start();
        var scenes = WithSceneContent(() =>
        {
            SceneSwitcher.Switch("ClubScene", "club-1");
            Assert.False(SceneSwitcher.IsReady);
            // A second Switch while one is still running throws.
            Assert.Throws<InvalidOperationException>(() => SceneSwitcher.Switch("MenuScene"));
            Host.Frames(1);
            Assert.Equal("ClubScene", SceneSwitcher.CurrentScene);
            Assert.False(SceneSwitcher.IsReady);
            Host.Frames(1);
            Assert.True(SceneSwitcher.IsReady);
            Assert.Equal("Bootstrap", SceneSwitcher.LastUnloadedScene);

            // Added, not switched, with an int config that the string-typed scene rejects.
            SceneSwitcher.Add("GameScene", 42);
            Host.Frames(2);
        });
        Assert.Equal("club-1", scenes[0].received);
        // An int config for a string scene is refused; the added scene keeps ClubScene loaded.
        Assert.Null(scenes[1].received);
        // The first scene's object still exists, so ClubScene stayed loaded beside the added
        // scene.
        Assert.True(scenes[0] != null);
    }

    [Fact]
    public void RestartReplacesTheSceneWithBaseSceneAfterTwoReadyFrames()
    {
        Host.StartApp();
        Host.Overlays();
        SceneSwitcher.Switch("MenuScene");
        Host.Frames(2);
        var menuObject = new GameObject("menu");
        App.Restart();
        Host.Frames(2);
        // Two frames after Restart the old scene is still current; the switch waits two more
        // frames.
        Assert.Equal("MenuScene", SceneSwitcher.CurrentScene);
        Host.Frames(2);
        Assert.Equal("BaseScene", SceneSwitcher.CurrentScene);
        // The object made in MenuScene is destroyed with that scene.
        Assert.True(menuObject == null);
    }
}
