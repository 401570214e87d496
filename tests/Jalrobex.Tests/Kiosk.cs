using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Boots the kiosk once for all tests, as the start program does, in a copy of Assets/ and Media/,
// so nothing is written into the repository. The project's singletons are static: every test class
// joins the "kiosk" collection.
public sealed class Kiosk : IDisposable
{
    public static readonly StringBuilder Log = new StringBuilder();
    // The working directory is a sub-folder: the app writes ../pov/pov.txt beside it.
    public readonly string Root = Path.Combine(Path.GetTempPath(), "jalrobex-tests-" + Guid.NewGuid().ToString("N"), "kiosk");

    public Kiosk()
    {
        string repo = RepoRoot();
        CopyDir(Path.Combine(repo, "Assets"), Path.Combine(Root, "Assets"));
        CopyDir(Path.Combine(repo, "Media"), Path.Combine(Root, "Media"));
        Directory.SetCurrentDirectory(Root);
        Serve(repo);
        MailServerListens(true);
        Console.SetOut(new StringWriter(Log));
        Program.BuildScene();
        for (int i = 0; i < 3000 && !BaseApplication.GetModule(out DownloadModule _); i++)
            Player.RunFrame();
        Wait(2);
        BootScreen = Run("screen");
        BootLog = Log.ToString();
    }

    // What the boot printed, and the screen it ended on.
    public readonly string BootLog, BootScreen;

    public static void Wait(float seconds) => Player.Execute("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

    // Runs a player command and returns what it printed (the log lines added meanwhile).
    public static string Run(string command)
    {
        int start = Log.Length;
        Player.Execute(command);
        return Log.ToString(start, Log.Length - start);
    }

    // Shared steps of the tests. A path is under the main canvas; Click then lets the given seconds pass.
    public static Transform At(string path) => GameObject.Find("JalrobexCanvas(Clone)").transform.Find(path);

    public static string Click(string path, float seconds = 2)
    {
        string printed = Run("click JalrobexCanvas(Clone)/" + path);
        Wait(seconds);
        return printed;
    }

    // Today's statistics file (in the working directory).
    public static string StatsFile => Path.Combine("Stats", "stats_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");

    public static void Open(string url)
    {
        BaseApplication.GetInstance().MenuMgr.NavigateTo(url);
        Wait(2);
    }

    // Through the Home button, which the home screen covers: from there, Démarrer first.
    public static void Home()
    {
        if (At("Accueil").gameObject.activeSelf)
            Click("Accueil/Demarrer");
        Click("BoutonsNavigation/HomeButton");
    }

    // Runs a coroutine on the host to its end, frames stepped (eachFrame after each).
    public static void RunToEnd(MonoBehaviour host, IEnumerator routine, Action eachFrame = null)
    {
        bool done = false;
        host.StartCoroutine(Then(host, routine, () => done = true));
        for (int i = 0; i < 3000 && !done; i++)
        {
            Player.RunFrame();
            eachFrame?.Invoke();
        }
        Assert.True(done);
    }

    static IEnumerator Then(MonoBehaviour host, IEnumerator routine, Action end)
    {
        yield return host.StartCoroutine(routine);
        end();
    }

    // The servers that config.json names on this machine (http://127.0.0.1:8765/...): the repository's files.
    readonly HttpListener server = new HttpListener();

    void Serve(string folder)
    {
        server.Prefixes.Add("http://127.0.0.1:8765/");
        try { server.Start(); }
        catch (HttpListenerException) { return; } // another run serves the same files there
        new System.Threading.Thread(() =>
        {
            while (server.IsListening)
            {
                try
                {
                    HttpListenerContext context = server.GetContext();
                    string file = Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
                    if (File.Exists(file))
                        context.Response.OutputStream.Write(File.ReadAllBytes(file));
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
                catch (HttpListenerException) { }
            }
        }) { IsBackground = true }.Start();
    }

    // The mail server that config.json names (localhost:25): the stand-in, writing the mails it accepts to Mails/.
    static System.Threading.CancellationTokenSource mailServer;
    static System.Threading.Tasks.Task mailServerRun;

    public static void MailServerListens(bool listens)
    {
        if (listens)
        {
            mailServer = new System.Threading.CancellationTokenSource();
            mailServerRun = MailServer.Start(Path.GetFullPath("Mails"), mailServer.Token);
        }
        else
        {
            mailServer.Cancel();
            mailServerRun.Wait();
        }
    }

    public static string RepoRoot([CallerFilePath] string path = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));

    static void CopyDir(string from, string to)
    {
        foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to));
    }

    public void Dispose()
    {
        if (server.IsListening) server.Stop();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        try { Directory.Delete(Path.GetDirectoryName(Root), true); } catch (IOException) { }
    }
}

[CollectionDefinition("kiosk")]
public class KioskCollection : ICollectionFixture<Kiosk> { }
