/*
 * The start: loads the main scene against the stand-in server (setting: its host and port) and runs
 * the player loop. Each input line is a press a scene's buttons would make: back, download N,
 * play N, check N, menu, quit; any other line is the text the QR scanner decoded.
 * Usage: Example [host:port]   (default localhost:5080)
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using RalviTra.IxneRia;
using RalviTra.IxneRia.UI;
using RalviTra.Library.Net;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Name of the active scene that was last printed. It starts null, as does the stub scene's
    /// name, so nothing is printed until a scene is loaded.
    /// </summary>
    private static string _scene;

    public static void Main(string[] args)
    {
        MainScene.Load(args.Length > 0 ? args[0] : "localhost:5080");
        var manager = EpisodeManager.Instance;
        manager.InitializeDoneEvent += (sender, e) => PrintEpisodes("initialized");
        foreach (var view in new UIView[]
                 {
                     Find<UIScanQRView>(), Find<UITransitionView>(), Find<UIPopupView>(), Find<UILoadingScreen>(),
                     Find<UIWrongCodeView>(), Find<UICodeChoiceView>(), Find<UICorrectCodeView>()
                 })
            view.StateChangedEvent += PrintView;

        // Console.ReadLine blocks, so a background thread feeds input lines into this queue while
        // the main thread keeps running frames. CompleteAdding at the end of input lets the loop
        // below finish.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (true)
        {
            Engine.RunFrame();
            if (SceneManager.GetActiveScene().name != _scene)
                Console.WriteLine("scene: " + (_scene = SceneManager.GetActiveScene().name));
            // Paces the loop. Time follows a real clock, so waits in seconds still last their real
            // length.
            Thread.Sleep(10);

            string line;
            // A line is taken only when no coroutine is running, so each press acts after the
            // downloads and requests started by the previous press have ended.
            if (!Engine.IsIdle || !lines.TryTake(out line))
            {
                // IsCompleted is true only once input has ended and the queue is empty, so the
                // program ends after every line has been handled.
                if (Engine.IsIdle && lines.IsCompleted)
                    break;
                continue;
            }
            Console.WriteLine("> " + line);
            if (!Press(line.Trim(), manager))
                break;
        }
        Engine.Quit();
    }

    private static bool Press(string line, EpisodeManager manager)
    {
        var words = line.Split(' ');
        // A two-word line is a command and an episode id. Any other line is matched whole, so
        // "play 2 now" falls to the default case and is scanned as QR text.
        var episode = words.Length == 2 ? manager.GetEpisode(words[1]) : null;
        switch (words.Length == 2 ? words[0] : line)
        {
            case "quit":
                return false;
            case "back":
                Find<UIScanQRView>().BackPressed();
                break;
            case "menu":
                manager.LoadScene("MainMenu");
                break;
            case "download":
                // The handler is removed before it is added, so pressing download twice for one
                // episode still prints each completion once.
                episode.DownloadDoneEvent -= PrintDownload;
                episode.DownloadDoneEvent += PrintDownload;
                episode.Download();
                PrintEpisodes("download " + episode.Id);
                break;
            case "play":
                UIManager.Instance.ShowView<UITransitionView>().Episode = episode;
                break;
            case "check":
                var request = episode.ValidateKey();
                if (request == null)
                    Console.WriteLine("episode " + episode.Id + " has no key to check");
                else
                    manager.StartCoroutine(Checking(request, episode));
                break;
            default:
                // The stub scanner drops the text unless it was started and has not been reset
                // since its last read.
                Find<QRCodeDecodeController>().Scan(line);
                break;
        }
        return true;
    }

    private static T Find<T>() where T : Object
    {
        return Object.FindObjectOfType<T>(true);
    }

    private static IEnumerator Checking(ServerRequest<Json<JsonCheckKey>> request, Episode episode)
    {
        // Waits until the request's keepWaiting turns false, that is, until the response is parsed
        // and its callback has run, before printing the states.
        yield return request;
        PrintEpisodes("check " + episode.Id);
    }

    private static void PrintView(UIView sender, UIView.StateChangedArgs e)
    {
        Console.WriteLine(sender.GetType().Name + ": " + e.NewState);
        var popup = sender as UIPopupView;
        if (popup != null && e.NewState == UIView.States.Visible)
            Console.WriteLine("popup: " + popup.Message);
    }

    private static void PrintDownload(Episode sender, Episode.DownloadDoneArgs e)
    {
        PrintEpisodes("download " + sender.Id + (e.Success ? " done" : " failed"));
    }

    private static void PrintEpisodes(string what)
    {
        // Prints episodes 1 to 4 by id, whatever the manifest lists.
        var states = Enumerable.Range(1, 4).Select(i => i + " " + EpisodeManager.Instance.GetEpisode(i.ToString()).State);
        Console.WriteLine("episodes after " + what + ": " + string.Join(", ", states));
    }
}
