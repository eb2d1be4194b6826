/*
 * Each test gets a freshly loaded MainScene, its own PLAYER_DATA directory and an empty question
 * store on one in-process QuestionServer that all tests share. The constructor resets static state
 * and sends Console output into Output before the scene loads. Dispose restores the console and
 * culture, deletes the directory and fails the test if Host logged errors. Tests run one at a time
 * because they share statics, environment variables and Console.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 各テストの土台：新しい MainScene、自前の PLAYER_DATA、同じプロセスのサーバー
public abstract class GameTest : IDisposable
{
    static QuestionServer server;
    static string serverUrl;
    readonly TextWriter console = Console.Out;
    readonly CultureInfo culture = CultureInfo.CurrentCulture;
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "pandog-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Output = new StringWriter();

    protected QuestionServer Server { get { return server; } }

    protected GameTest()
    {
        // The server is started once per process on a free loopback port; later tests reuse it and
        // only clear its questions.
        if (server == null)
        {
            server = new QuestionServer();
            server.Start(FreePort());
            serverUrl = server.Url;
        }
        lock (server.Questions)
        {
            server.Questions.Clear();
        }
        server.Settings["AndAppVer"] = "1.0.0";
        server.Settings["iOSAppVer"] = "1.0.0";
        Application.platform = RuntimePlatform.Android;
        Environment.SetEnvironmentVariable("SERVER_URL", serverUrl);
        Environment.SetEnvironmentVariable("PLAYER_DATA", dataPath);
        Console.SetOut(Output);
        Host.Clear();
        UserMng.initFlag = false;
        SelectMng.initFlag = SelectMng.loadFlag = false;
        CreateMng.slctCharaObj = null;
        PurchaseMng.storeController = null;
        PurchaseMng.extensionProvider = null;
        MainScene.Load();
        Host.Run(3);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        CultureInfo.CurrentCulture = culture;
        Directory.Delete(dataPath, true);
        Assert.Empty(Host.Errors);
    }

    protected static void Run(float seconds)
    {
        Host.Run(seconds);
    }

    protected static T Scene<T>(GameObject scene)
    {
        return scene.GetComponent<T>();
    }

    // タイトルから開始メニューへ
    protected static StartMng OpenStart()
    {
        Scene<TopMng>(UiMng.mng.TopScene).MenuCtr("start");
        Run(2);
        return Scene<StartMng>(UiMng.mng.StartScene);
    }

    protected static void ServerDown(bool down)
    {
        // A port that was just freed has no listener, so requests to it fail as they would with a
        // dead server; false points back at the real one.
        Environment.SetEnvironmentVariable("SERVER_URL", down ? "http://127.0.0.1:" + FreePort() : serverUrl);
    }

    // 問題をサーバーへ直接置く。後に置いたものほど新しい
    protected string Put(string id, int type, string json, string uuid = "someone")
    {
        lock (server.Questions)
        {
            // Posted is offset by the current count, so the first put is now and the second is now
            // plus one second, which keeps the order even within one clock tick.
            server.Questions[id] = new Question { Id = id, Uuid = uuid, Type = type, Json = json, Posted = DateTime.Now.AddSeconds(server.Questions.Count) };
        }
        return id;
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
