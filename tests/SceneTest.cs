using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RalviTra.IxneRia.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs each test in a fresh data folder against the stand-in server, and quits the engine after it.</summary>
public abstract class SceneTest : IDisposable
{
    private static readonly Lazy<int> ServerPort = new(() =>
    {
        var port = FreePort();
        new EpisodesServer(port, Path.Combine(AppContext.BaseDirectory, "files"));
        return port;
    });

    protected SceneTest()
    {
        var folder = Path.Combine(Path.GetTempPath(), "RalviTraTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
    }

    protected static string Host => "localhost:" + ServerPort.Value;

    protected static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Loads the example's main scene and runs frames until start-up is done.</summary>
    protected static EpisodeManager LoadScene(string host = null)
    {
        MainScene.Load(host ?? Host);
        Assert.True(RunUntil(() => !EpisodeManager.Instance.IsInitializing && Find<UIScanQRView>().State == UIView.States.Visible));
        return EpisodeManager.Instance;
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);

    /// <summary>Runs frames until the condition holds; false when it still fails after the timeout.</summary>
    protected static bool RunUntil(Func<bool> condition, double seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                return false;
            Engine.RunFrame();
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>Yields the instruction from a coroutine and runs frames until it is done.</summary>
    protected static void Await(object instruction)
    {
        var done = false;
        IEnumerator Waiting()
        {
            yield return instruction;
            done = true;
        }
        new GameObject("Waiter").AddComponent<MonoBehaviour>().StartCoroutine(Waiting());
        Assert.True(RunUntil(() => done));
    }

    public void Dispose() => Engine.Quit();
}
