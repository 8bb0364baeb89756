/*
 * Tests the moves between small scenes that each test registers, built by Scene as a camera plus a
 * callback, starting from a first scene loaded with Engine.LoadLevelNow. They cover fades and the
 * loading overlay of SceneTransitionManager, the ad scene of the free version, the preload, splash
 * and cinematic scenes, the dialog scene, the exit confirmation, pausing, and the level overlays.
 * ScreenButton and ScreenText build GUITexture buttons and GUIText labels placed by local
 * position, which tapping and "show" find by name. FadeAlpha reads how far CameraFade covers the
 * screen, with 1 for fully covered and 0 for clear, and Shown checks whether Player.Find returns
 * the named object.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Internal;
using Xunit;

/// <summary>Scene flow: each test registers the scenes it moves between, as the game's build would hold them.</summary>
public class SceneFlowTests : World
{
    /// <summary>A scene with a camera and whatever the build adds.</summary>
    static void Scene(string name, Action build = null)
    {
        // The camera sits at z -10, and the build callback runs after it is made.
        Engine.RegisterScene(name, () =>
        {
            MakeCamera(new Vector3(0, 0, -10));
            build?.Invoke();
        });
    }

    static GameObject ScreenButton(string name, Transform parent, float x, float y, params Type[] more)
    {
        return Make(name, g =>
        {
            g.transform.parent = parent;
            g.transform.localPosition = new Vector3(x, y, 0);
            // With zero scale, the GUITexture takes its size from pixelInset: a 100 by 40 pixel
            // rectangle centred on the x, y screen position. A null parent leaves the button at
            // the root.
            g.transform.localScale = Vector3.zero;
            g.GetComponent<GUITexture>().pixelInset = new Rect(-50, -20, 100, 40);
        }, new[] { typeof(GUITexture), typeof(Button2D) }.Concat(more).ToArray());
    }

    static GUIText ScreenText(string name, Transform parent, float x, float y)
    {
        var text = new GameObject(name).AddComponent<GUIText>();
        text.transform.parent = parent;
        text.transform.localPosition = new Vector3(x, y, 0);
        return text;
    }

    /// <summary>
    /// Finds the CameraFade in the scene each time it is read, so it follows the fade of whichever
    /// scene is loaded.
    /// </summary>
    static float FadeAlpha { get { return UnityEngine.Object.FindObjectOfType<CameraFade>().currentScreenOverlayColor.a; } }

    static bool Shown(string name) { return Player.Find(name) != null; }

    // ---- S2: transitions ----

    [Fact]
    public void ATransitionFadesOutShowsTheLoadingOverlayLoadsAndFadesIn()
    {
        var overlay = Engine.Asset(() => { var go = new GameObject("LoadingOverlay"); go.AddComponent<TextMesh>().text = "Loading..."; return go; });
        // The title scene holds the transition manager, with the overlay asset as its loading
        // overlay prefab.
        Scene("TitleScene", () => new GameObject("Transitions").AddComponent<SceneTransitionManager>().loadingOverlayPrefab = overlay);
        Scene("MapScene");
        Engine.LoadLevelNow("TitleScene");
        Frames(1);
        SceneTransitionManager.StartFadeToNextScreen("MapScene");
        Seconds(0.5f);
        // Half a second into the fade-out, the screen is about half covered.
        Assert.InRange(FadeAlpha, 0.4f, 0.6f);
        var fade = UnityEngine.Object.FindObjectOfType<CameraFade>();
        var overlaySeen = false;
        // Runs for at most 60 frames until the level changes, recording whether the loading
        // overlay ever appeared on screen.
        for (var i = 0; i < 60 && Application.loadedLevelName == "TitleScene"; i++)
        {
            Frames(1);
            overlaySeen |= Do("show").Contains("LoadingOverlay(Clone): Loading...");
        }
        Assert.Equal("MapScene", Application.loadedLevelName);
        Assert.True(overlaySeen);
        // The zero-length fade cleared the screen for the overlay, and the old fade-out did not start again.
        Assert.Equal(0, fade.currentScreenOverlayColor.a);
        // The activity indicator is still on once the new scene has loaded.
        Assert.True(Engine.activityIndicatorOn);
        Frames(2);
        // The new scene starts almost fully covered, with the overlay gone, and it is fully clear
        // within 1.1 seconds.
        Assert.InRange(FadeAlpha, 0.9f, 1f);
        Assert.False(Shown("LoadingOverlay(Clone)"));
        Seconds(1.1f);
        Assert.Equal(0, FadeAlpha);
        Assert.Empty(errors);
    }

    [Fact]
    public void ATransitionAskedForWhileOneIsLoadingIsIgnored()
    {
        Scene("TitleScene");
        Scene("MapScene");
        Scene("ShopScene");
        Engine.LoadLevelNow("TitleScene");
        SceneTransitionManager.StartFadeToNextScreen("MapScene");
        Seconds(0.5f);
        // This request comes while the first transition is still running, so it is dropped:
        // MapScene loads and stays loaded. A request made once things are idle goes through.
        SceneTransitionManager.StartFadeToNextScreen("ShopScene");
        Seconds(1);
        Assert.Equal("MapScene", Application.loadedLevelName);
        Seconds(2);
        Assert.Equal("MapScene", Application.loadedLevelName);
        SceneTransitionManager.StartFadeToNextScreen("ShopScene");
        Seconds(1.5f);
        Assert.Equal("ShopScene", Application.loadedLevelName);
    }

    [Fact]
    public void EveryFourthTransitionOfTheFreeVersionGoesThroughTheAdScene()
    {
        // The settings prefab marks the build as free, so transitions are counted for the ad
        // scene.
        Engine.RegisterPrefab("FreeVsPaidSettings", () => Make("FreeVsPaidSettings", g => g.GetComponent<FreeVsPaidStorageAsset>().isFreeVersion = true, typeof(FreeVsPaidStorageAsset)));
        foreach (var name in new[] { "TitleScene", "MapScene", "AdScene" }) Scene(name);
        Engine.LoadLevelNow("TitleScene");
        // The first three transitions each reach their target within 2.5 seconds.
        foreach (var next in new[] { "MapScene", "TitleScene", "MapScene" })
        {
            SceneTransitionManager.StartFadeToNextScreen(next);
            Seconds(2.5f);
            Assert.Equal(next, Application.loadedLevelName);
        }
        SceneTransitionManager.StartFadeToNextScreen("TitleScene");
        Seconds(2.5f);
        // The fourth goes to the ad scene instead and stores its real target under postAdSceneKey.
        Assert.Equal("AdScene", Application.loadedLevelName);
        Assert.Equal("TitleScene", PlayerPrefs.GetString(SceneTransitionManager.postAdSceneKey));
    }

    // ---- S1, S3, S4: preload, splash, cinematic ----

    [Fact]
    public void ThePreloadSceneLoadsEachPersistentPrefabWithProgressThenGoesOn()
    {
        Engine.RegisterPrefab("Persistent/Music", () => new GameObject("Music"));
        Engine.RegisterPrefab("Persistent/Settings", () => new GameObject("Settings"));
        Scene("PreloadScene", () =>
        {
            new GameObject("LoadingDetailsText").AddComponent<TextMesh>();
            new GameObject("LoadingItemText").AddComponent<TextMesh>();
            var loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
            // Two prefabs are loaded on demand from the Persistent path. The controller shows
            // "[n/2] name" in LoadingItemText and its progress in LoadingDetailsText.
            loader.loadType = SceneLoader.LoadType.OnDemand;
            loader.prefabList = new[]
            {
                new ScenePrefab { resourcePath = "Persistent/", resourceName = "Music" },
                new ScenePrefab { resourcePath = "Persistent/", resourceName = "Settings" },
            };
            new GameObject("Preload").AddComponent<PreloadSceneController>();
        });
        Scene("TitleScene");
        Engine.LoadLevelNow("PreloadScene");
        var seen = "";
        for (var i = 0; i < 120 && Application.loadedLevelName == "PreloadScene"; i++)
        {
            Frames(1);
            // Each frame's item text and first detail line are joined into one string, so that
            // every step shown during loading can be checked.
            if (Shown("LoadingItemText")) seen += Text("LoadingItemText") + "|" + Text("LoadingDetailsText").Split('\n')[0] + "|";
        }
        Assert.Contains("[1/2] Music", seen);
        Assert.Contains("[2/2] Settings", seen);
        Assert.Contains("Complete!", seen);
        Seconds(1.5f);
        Assert.Equal("TitleScene", Application.loadedLevelName);
        // After "Complete!" the title scene loads, and both loaded prefabs are still present
        // there.
        Assert.True(Shown("Music") && Shown("Settings"));
        Assert.Empty(errors);
    }

    [Fact]
    public void TheSplashFadesInThenGoesToTheIntroScene()
    {
        Scene("SplashScene", () => new GameObject("Splash").AddComponent<SplashSceneController>());
        Scene("IntroScene");
        Engine.LoadLevelNow("SplashScene");
        Frames(1);
        // The splash switches the main camera to perspective sorting and starts fully covered.
        Assert.Equal(TransparencySortMode.Perspective, Camera.main.transparencySortMode);
        Assert.InRange(FadeAlpha, 0.9f, 1f);
        // The GUI calls OnGUI for its layout and its repaint events; the 2 s fade steps once a frame.
        for (var i = 0; i < 30; i++) { UnityEngine.Object.FindObjectOfType<CameraFade>().SendMessage("OnGUI"); Frames(1); }
        Assert.InRange(FadeAlpha, 0.4f, 0.6f);
        // After another 2.8 seconds the screen is clear and the splash is still showing. It moves
        // to the intro scene within 1.5 seconds more.
        Seconds(2.8f);
        Assert.Equal(0, FadeAlpha);
        Assert.Equal("SplashScene", Application.loadedLevelName);
        Seconds(1.5f);
        Assert.Equal("IntroScene", Application.loadedLevelName);
    }

    [Fact]
    public void TheCinematicPlaysItsCamerasInTurnThenLoadsItsLevel()
    {
        Scene("CinematicScene", () =>
        {
            var cinematic = new GameObject("Cinematic").AddComponent<CinematicController>();
            // Two shots of 2 seconds each. The first has a 0.5-second fade-in and the second a
            // 0.5-second fade-out before TitleScene loads.
            cinematic.sceneArray = new[]
            {
                new CinematicController.CinematicScene { camera = Make("Shot1", null, typeof(Camera)), sceneDuration = 2, fadeInDuration = 0.5f },
                new CinematicController.CinematicScene { camera = Make("Shot2", null, typeof(Camera)), sceneDuration = 2, fadeOutDuration = 0.5f },
            };
            cinematic.LevelNameToLoadOnFinish = "TitleScene";
        });
        Scene("TitleScene");
        Engine.LoadLevelNow("CinematicScene");
        Frames(1);
        // Only the current shot is found: Shot1 first, then Shot2 after 2.1 seconds, and
        // TitleScene after about 4 seconds.
        Assert.True(Shown("Shot1") && !Shown("Shot2"));
        Seconds(2.1f);
        Assert.True(Shown("Shot2") && !Shown("Shot1"));
        Assert.Equal("CinematicScene", Application.loadedLevelName);
        Seconds(2);
        Assert.Equal("TitleScene", Application.loadedLevelName);
    }

    // ---- S5: the dialog scene ----

    void StartDialogScene()
    {
        // Registers the game's own scenes, so the dialog can end in Scenes.Main.
        Scenes.RegisterAll();
        Scene("IntroScene", () =>
        {
            new GameObject("Dialog").AddComponent<DialogSceneManager>();
            ScreenButton("SkipButton", null, 0.9f, 0.1f);
        });
        Engine.LoadLevelNow("IntroScene");
    }

    [Fact]
    public void TheDialogShowsEachBubbleInTurnThenGoesToTheNextScene()
    {
        StartDialogScene();
        Seconds(1);
        // No bubble in the first second. By 4 seconds the first character speaks, and by 10
        // seconds only the second one does.
        Assert.DoesNotContain("BubbleText", Do("show"));
        Seconds(3);
        Assert.Equal("Welcome to town!", Text("Character1(Clone)/TalkBubble/BubbleText").Trim());
        Assert.False(Shown("Character2(Clone)/TalkBubble"));
        Seconds(6);
        Assert.Equal("Let's open a business!", Text("Character2(Clone)/TalkBubble/BubbleText").Trim());
        Assert.False(Shown("Character1(Clone)/TalkBubble"));
        Assert.Equal("IntroScene", Application.loadedLevelName);
        Seconds(7);
        // The dialog hands over to the main scene by 17 seconds.
        Assert.Equal(Scenes.Main, Application.loadedLevelName);
        Assert.Empty(errors);
    }

    [Fact]
    public void TheSkipButtonGoesStraightToTheNextScene()
    {
        StartDialogScene();
        Seconds(1);
        // Skipping one second in reaches the main scene within 1.5 seconds.
        Do("tap SkipButton");
        Seconds(1.5f);
        Assert.Equal(Scenes.Main, Application.loadedLevelName);
    }

    // ---- S6: exit confirmation ----

    void StartLevel(string name = "LevelScene")
    {
        // The level gets an exit confirmation, a pause manager, a pause button at the top right
        // and an exit button at the top left.
        Scenes.RegisterAll();
        Scene(name, () =>
        {
            var level = new GameObject("Level");
            level.AddComponent<ExitConfirmationManager>();
            level.AddComponent<PauseManager>();
            ScreenButton("PauseButton", null, 0.95f, 0.95f);
            ScreenButton("ExitLevelButton", null, 0.05f, 0.95f, typeof(ExitLevelButton));
        });
        // TitleScene is registered only if it is not already the level being built.
        if (name != "TitleScene") Scene("TitleScene");
        Engine.LoadLevelNow(name);
        // Two frames let the level's components start, so an exit button hides itself off iOS.
        Frames(2);
    }

    [Fact]
    public void EscapeOpensTheExitConfirmationAndExitGoesBackToTheTitle()
    {
        StartLevel();
        // Off iOS the level's exit button hides itself.
        Assert.False(Shown("ExitLevelButton"));
        Assert.False(Shown("ExitButton"));
        Do("key Escape");
        // Escape opens the confirmation with Continue and Exit and pauses the game. Exit goes back
        // to the title with timeScale at 1 again.
        Assert.Contains("buttons: ContinueButton, ExitButton", Do("show"));
        Assert.True(PauseManager.IsPaused);
        Do("tap ExitButton");
        Seconds(1.5f);
        Assert.Equal("TitleScene", Application.loadedLevelName);
        Assert.Equal(1, Time.timeScale);
        Assert.Empty(errors);
    }

    [Fact]
    public void ContinueResumesTheLevelAndExitOnTheTopSceneQuits()
    {
        // On iPhone the exit button stays visible, so tapping it opens the confirmation.
        Engine.platform = RuntimePlatform.IPhonePlayer;
        StartLevel();
        Do("tap ExitLevelButton");
        Assert.True(Shown("ContinueButton"));
        // Continue is selected at first, so the confirm button takes it.
        Engine.NamedButton("Attack", true);
        Frames(1);
        Engine.NamedButton("Attack", false);
        Frames(1);
        Assert.False(Shown("ContinueButton"));
        // Continue closes the confirmation and unpauses the game without leaving the level.
        Assert.False(PauseManager.IsPaused);
        Assert.Equal("LevelScene", Application.loadedLevelName);

        StartLevel("TitleScene");
        // On the title scene, the first Escape opens the confirmation and the second asks the
        // application to quit.
        Do("key Escape");
        Do("key Escape");
        Assert.True(Engine.quitRequested);
        Assert.Empty(errors);
    }

    // ---- S7: pause and run in background ----

    [Fact]
    public void LosingFocusPausesUntilATapAndMobileRunsInBackground()
    {
        Engine.platform = RuntimePlatform.Android;
        // Starts with runInBackground off, so the true value read after two frames comes from
        // RunInBackground on Android.
        Application.runInBackground = false;
        Scene("LevelScene", () =>
        {
            new GameObject("Level").AddComponent<PauseManager>().pauseButtonTexture = new Texture2D(1, 1) { name = "Paused" };
            new GameObject("Background").AddComponent<RunInBackground>();
            ScreenButton("PauseButton", null, 0.95f, 0.95f);
        });
        Engine.LoadLevelNow("LevelScene");
        Frames(2);
        Assert.True(Application.runInBackground);
        Engine.SetFocus(false);
        Assert.True(PauseManager.IsPaused);
        Engine.SetFocus(true);
        // Getting focus back does not resume the game: it stays paused, and Time.time does not
        // move over ten frames.
        Frames(2);
        Assert.True(PauseManager.IsPaused);
        var time = Time.time;
        Frames(10);
        Assert.Equal(time, Time.time);
        // Exactly one GUI button is drawn. Its label is either the "tap to continue" text or the
        // name of the pause texture, and tapping that label resumes the game.
        var label = Engine.guiDrawn.Single(d => d.StartsWith("button")).Contains("tap to continue") ? "tap to continue" : "Paused";
        Do("tap " + label);
        Assert.False(PauseManager.IsPaused);
        Frames(1);
        Assert.True(Time.time > time);
    }

    // ---- S8: level overlays ----

    [Fact]
    public void TheLevelIntroGoesAwayOnGoTheWinOverlayShowsAndGoButtonGoesOn()
    {
        Scene("LevelScene", () =>
        {
            var intro = Make("LevelIntroOverlay", null, typeof(MoveTo));
            // The intro starts at height 18. MoveTo slides it almost to 0 within 1.5 seconds while
            // the intro sequence runs.
            intro.transform.position = new Vector3(0, 18, 0);
            ScreenText("IntroTitleText", intro.transform, 0.5f, 0.7f).text = "Level 1";
            ScreenButton("GoButton", intro.transform, 0.5f, 0.3f);
            var win = Make("LevelWinOverlay", null, typeof(MoveTo));
            ScreenText("WinText", win.transform, 0.5f, 0.7f);
            for (var i = 1; i <= 3; i++) ScreenText("Award" + i, win.transform, 0.5f, 0.5f).text = i + " stars";
            ScreenButton("NextButton", win.transform, 0.5f, 0.2f, typeof(GoButton));
            Make("LevelLoseOverlay", null, typeof(MoveTo));
            new GameObject("GameOverlays").AddComponent<GameOverlayManager>();
        });
        Scene("MapScene");
        Engine.LoadLevelNow("LevelScene");
        Seconds(1.5f);
        Assert.True(GameOverlayManager.introOverlay.transform.position.y < 0.1f);
        Assert.True(GameOverlayManager.isIntroSequenceRunning);
        Assert.Contains("LevelIntroOverlay/IntroTitleText: Level 1", Do("show"));
        // Go ends the intro: within half a second the overlay is hidden and no sequence is
        // running.
        Do("tap GoButton");
        Seconds(0.5f);
        Assert.False(GameOverlayManager.introOverlay.activeSelf);
        Assert.False(GameOverlayManager.isSequenceRunning);

        // With two stars, only the second award text is shown next to the win text.
        UnityEngine.Object.FindObjectOfType<GameOverlayManager>().StartCoroutine(GameOverlayManager.DoWinSequence("You won!", 2));
        var screen = Do("show");
        Assert.Contains("LevelWinOverlay/WinText: You won!", screen);
        Assert.Contains("LevelWinOverlay/Award2: 2 stars", screen);
        Assert.DoesNotContain("Award1", screen);
        Assert.DoesNotContain("Award3", screen);
        // The next button carries a GoButton and loads MapScene within 1.5 seconds.
        Do("tap NextButton");
        Seconds(1.5f);
        Assert.Equal("MapScene", Application.loadedLevelName);
    }

    [Fact]
    public void TheWinOverlayHidesItselfAfterFourAndAHalfSeconds()
    {
        Scene("LevelScene", () =>
        {
            ScreenButton("GoButton", Make("LevelIntroOverlay", null, typeof(MoveTo)).transform, 0.5f, 0.3f);
            var win = Make("LevelWinOverlay", null, typeof(MoveTo));
            for (var i = 1; i <= 3; i++) ScreenText("Award" + i, win.transform, 0.5f, 0.5f).text = i + " stars";
            Make("LevelLoseOverlay", null, typeof(MoveTo));
            new GameObject("GameOverlays").AddComponent<GameOverlayManager>();
        });
        Engine.LoadLevelNow("LevelScene");
        Frames(1);
        // Joystick button 0 ends the intro, and 0.6 seconds later the win sequence starts without
        // arguments.
        Do("key JoystickButton0");
        Seconds(0.6f);
        UnityEngine.Object.FindObjectOfType<GameOverlayManager>().StartCoroutine(GameOverlayManager.DoWinSequence());
        Frames(1);
        // Joystick button 0 once the intro is gone leaves the win sequence running.
        Do("key JoystickButton0");
        Assert.True(GameOverlayManager.winOverlay.activeSelf);
        // With no stars given, no award text is shown.
        Assert.DoesNotContain("stars", Do("show"));
        // The overlay hides itself between 4.4 and 4.6 seconds after the sequence starts, and the
        // sequence ends at the same time.
        Seconds(4.4f);
        Assert.True(GameOverlayManager.isSequenceRunning);
        Seconds(0.2f);
        Assert.False(GameOverlayManager.winOverlay.activeSelf);
        Assert.False(GameOverlayManager.isSequenceRunning);
    }
}
