/*
 * These tests check UI views mostly through the states they pass through: scanning a key, an empty
 * scan, going back to the code choice, an animated show and hide, the transition into an episode
 * scene, and the theme music fade-in. Record collects each new state from StateChangedEvent so a
 * test can compare whole sequences. Most tests load the main scene first, but the animation and
 * music tests build their own GameObject.
 */
using System.Collections.Generic;
using System.Diagnostics;
using RalviTra.IxneRia.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ViewTests : SceneTest
{
    /// <summary>
    /// The list fills as events fire after this subscription, so callers read it later and never
    /// see earlier states.
    /// </summary>
    private static List<UIView.States> Record(UIView view)
    {
        var states = new List<UIView.States>();
        view.StateChangedEvent += (sender, e) => states.Add(e.NewState);
        return states;
    }

    [Fact]
    public void ScannedKeyShowsLoadingThenWrongCodeThatHidesItself()
    {
        LoadScene();
        var loading = Record(Find<UILoadingScreen>());
        var wrongCode = Find<UIWrongCodeView>();
        Find<QRCodeDecodeController>().Scan("KEY-1");
        // The loading screen starts showing within Scan itself, before any frame has run.
        Assert.Contains(UIView.States.TransitionToVisible, loading);

        Assert.True(RunUntil(() => wrongCode.State == UIView.States.Visible));
        Assert.Equal(UIView.States.Hidden, Find<UILoadingScreen>().State);
        var clock = Stopwatch.StartNew();
        Assert.True(RunUntil(() => wrongCode.State == UIView.States.Hidden));
        // Once visible, the wrong-code view hides itself after 1.5 to 4 seconds.
        Assert.InRange(clock.Elapsed.TotalSeconds, 1.5, 4);
    }

    [Fact]
    public void EmptyScanShowsNothing()
    {
        LoadScene();
        Find<QRCodeDecodeController>().Scan(string.Empty);
        // With a condition that never holds, RunUntil just runs frames for 0.3 seconds, and its
        // false result is ignored.
        RunUntil(() => false, 0.3);
        Assert.Equal(UIView.States.Hidden, Find<UILoadingScreen>().State);
        Assert.Equal(UIView.States.Hidden, Find<UIWrongCodeView>().State);
    }

    [Fact]
    public void BackShowsCodeChoiceAndHidesScanView()
    {
        LoadScene();
        var scan = Find<UIScanQRView>();
        scan.Show();
        scan.BackPressed();
        Assert.True(RunUntil(() => scan.State == UIView.States.Hidden && Find<UICodeChoiceView>().State == UIView.States.Visible));
        var scanner = Find<QRCodeDecodeController>();
        scanner.StartWork();
        scanner.Scan("KEY-1");
        // Scan already starts the loading screen during the call, as the first test shows, so
        // Hidden here means the scan after going back started no loading.
        Assert.Equal(UIView.States.Hidden, Find<UILoadingScreen>().State);
    }

    [Fact]
    public void AnimatedShowAndHideGoThroughTransitions()
    {
        var gameObject = new GameObject("View");
        // The Animator is added before UIView so the view takes its animated path; the recorded
        // sequence begins with a Hidden state raised after Record subscribed.
        gameObject.AddComponent<Animator>();
        var view = gameObject.AddComponent<UIView>();
        var states = Record(view);
        int started = 0, ended = 0;
        view.AnimationStartedEvent += (sender, e) => started++;
        view.AnimationEndedEvent += (sender, e) => ended++;
        Engine.RunFrame();

        view.Show();
        Assert.True(RunUntil(() => view.State == UIView.States.Visible));
        view.Hide();
        Assert.True(RunUntil(() => view.State == UIView.States.Hidden));
        Assert.Equal(new[] { UIView.States.Hidden, UIView.States.TransitionToVisible, UIView.States.Visible, UIView.States.TransitionToHidden, UIView.States.Hidden }, states);
        Assert.Equal(2, started);
        Assert.Equal(2, ended);
        // Once hidden, the view's GameObject is left inactive.
        Assert.False(gameObject.activeSelf);
    }

    [Fact]
    public void TransitionFadesMusicOutAndStartsTheEpisode()
    {
        var episode = LoadScene().GetEpisode("1");
        episode.Download();
        Assert.True(RunUntil(() => episode.State == Episode.EpisodeState.Available));

        var scenes = new List<string>();
        UIManager.Instance.ShowView<UITransitionView>().Episode = episode;
        Assert.True(RunUntil(() =>
        {
            var name = SceneManager.GetActiveScene().name;
            // A name is added only when it differs from the last one, so the list holds each scene
            // once per visit.
            if (scenes.Count == 0 || scenes[^1] != name)
                scenes.Add(name);
            return name == "app1_s0";
        }));
        // The last two scenes must be TransitionScene followed by the episode's first scene.
        Assert.Equal(new[] { "TransitionScene", "app1_s0" }, scenes.GetRange(scenes.Count - 2, 2));
        // The music must have faded fully out by the time the episode scene is active.
        Assert.Equal(0f, Find<AudioSource>().volume);

        EpisodeManager.Instance.LoadScene("MainMenu");
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
    }

    [Fact]
    public void ThemeMusicFadesIn()
    {
        var music = new GameObject("ThemeMusic").AddComponent<ThemeMusic>();
        var source = music.GetComponent<AudioSource>();
        source.volume = 0f;
        music.FadeIn();
        // Starting from a volume of 0, the fade must reach full volume within three seconds.
        Assert.True(RunUntil(() => source.volume >= 1f, 3));
    }
}
