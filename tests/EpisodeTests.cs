/*
 * These tests drive episode start-up, key checks, key activation and bundle downloads against the
 * local episodes server that SceneTest starts. Each test loads the main scene, starts an
 * asynchronous action, then steps frames with RunUntil or Await until a flag set by a callback or
 * event changes. Only then does it read the state the episode manager or its UI reached.
 */
using System.Diagnostics;
using System.IO;
using AssetBundles;
using RalviTra.IxneRia.UI;
using UnityEngine;
using Xunit;

public class EpisodeTests : SceneTest
{
    [Fact]
    public void StartUpHoldsEpisodesOneToFourAfterHalfASecond()
    {
        var clock = Stopwatch.StartNew();
        MainScene.Load(Host);
        var done = false;
        // The handler is attached only after Load returns, so the test relies on the done event
        // being raised in a later frame, which RunUntil then drives.
        EpisodeManager.Instance.InitializeDoneEvent += (sender, e) => done = true;
        Assert.True(RunUntil(() => done));
        // Start-up may not finish sooner than half a second of wall time after the load began.
        Assert.True(clock.Elapsed.TotalSeconds >= 0.5);

        var manager = EpisodeManager.Instance;
        Assert.True(manager.HasContent);
        // The manifest must list exactly these four bundle names, in this order.
        Assert.Equal(new[] { "app1", "app2", "app3", "app4" }, AssetBundleManager.AssetBundleManifestObject);
        Assert.Equal(Episode.EpisodeState.DownloadNeeded, manager.GetEpisode("4").State);
        // Episode 4, which has a bundle, only needs a download, while episode 5, beyond the four
        // bundles, is expected to be Unavailable.
        Assert.Equal(Episode.EpisodeState.Unavailable, manager.GetEpisode("5").State);
    }

    [Fact]
    public void SavedKeyComesBackAndIsRefusedByTheShop()
    {
        // The saved episode file goes into the fresh data folder that SceneTest's constructor set
        // up, and it is written before the scene loads so that start-up reads the key back.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "e_data"),
            "{\"Episodes\":[{\"id\":\"2\",\"name\":\"Appisode 2\",\"key\":\"KEY-2\",\"released\":\"Y\"}]}");
        var episode = LoadScene().GetEpisode("2");
        Assert.Equal("KEY-2", episode.Key);
        Assert.Equal(Episode.EpisodeState.DownloadNeeded, episode.State);

        Await(episode.ValidateKey());
        Assert.Equal(Episode.EpisodeState.Locked, episode.State);
        // An episode without a saved key is expected to give null from ValidateKey rather than an
        // instruction to await.
        Assert.Null(EpisodeManager.Instance.GetEpisode("1").ValidateKey());
    }

    [Fact]
    public void ActivatingAKeyIsRefusedByTheShop()
    {
        bool? activated = null;
        LoadScene().ActivateKey("KEY-1", ok => activated = ok);
        Assert.True(RunUntil(() => activated.HasValue));
        Assert.False(activated.Value);
        // A refusal from the shop leaves the popup hidden, unlike the network failure in the next
        // test, which shows it.
        Assert.Equal(UIView.States.Hidden, Find<UIPopupView>().State);
    }

    [Fact]
    public void ServerDownShowsThePopup()
    {
        bool? activated = null;
        // FreePort gives a port that no listener holds, so the activation request cannot connect.
        LoadScene("localhost:" + FreePort()).ActivateKey("KEY-1", ok => activated = ok);
        Assert.True(RunUntil(() => activated.HasValue));
        Assert.False(activated.Value);
        Assert.StartsWith("OEPS!", Find<UIPopupView>().Message);
        Assert.NotEqual(UIView.States.Hidden, Find<UIPopupView>().State);
    }

    [Fact]
    public void DownloadFetchesTheBundleIntoTheCache()
    {
        var episode = LoadScene().GetEpisode("1");
        bool? success = null;
        episode.DownloadDoneEvent += (sender, e) => success = e.Success;
        Assert.Equal(Episode.EpisodeState.DownloadNeeded, episode.State);
        episode.Download();
        Assert.True(RunUntil(() => success.HasValue));
        Assert.True(success.Value);
        Assert.Equal(Episode.EpisodeState.Available, episode.State);
        Assert.True(AssetBundleManager.IsCached("app1"));
    }

    [Fact]
    public void DownloadOfABundleTheHostLacksFails()
    {
        var episode = LoadScene().GetEpisode("3");
        // Pointing the bundle source at a folder the host lacks makes the download fail, and the
        // episode stays DownloadNeeded.
        AssetBundleManager.SetSourceAssetBundleURL("http://" + Host + "/files/missing/");
        bool? success = null;
        episode.DownloadDoneEvent += (sender, e) => success = e.Success;
        episode.Download();
        Assert.True(RunUntil(() => success.HasValue));
        Assert.False(success.Value);
        Assert.Equal(Episode.EpisodeState.DownloadNeeded, episode.State);
    }
}
