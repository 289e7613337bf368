/*
 * xUnit tests for the more-game module, each run against a local HttpListener that serves files
 * from a fresh temp folder and records every requested path. Console output goes into mLog, so the
 * module's logs and the printed Analytics, OpenURL, Android and Gizmos calls can be asserted as
 * text. NewWorld resets the singleton and the data path. Tests run frames by hand, and they are
 * not run in parallel because these statics are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ALVOFEN;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MoreGameTests : IDisposable
{
    /// <summary>
    /// Each test gets a new class instance and so the next port, 47310 and then 47311, so a
    /// listener from an earlier test never clashes.
    /// </summary>
    static int sPort = 47310;
    readonly StringWriter mLog = new StringWriter();
    readonly string mRoot = Directory.CreateTempSubdirectory().FullName;
    readonly List<string> mRequests = new List<string>();
    readonly HttpListener mServer = new HttpListener();
    readonly string mHost = "http://127.0.0.1:" + sPort++ + "/";

    // Serves mRoot on 127.0.0.1 and records the path of each request.
    public MoreGameTests()
    {
        mServer.Prefixes.Add(mHost);
        mServer.Start();
        // GetContext blocks until a request arrives; once Dispose stops the listener, it fails and
        // the loop ends.
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext context = mServer.GetContext();
                string file = mRoot + context.Request.Url.AbsolutePath;
                lock (mRequests) mRequests.Add(context.Request.Url.AbsolutePath);
                if (File.Exists(file)) context.Response.OutputStream.Write(File.ReadAllBytes(file));
                else context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });
        // From here on, everything written to the console, the module's logs included, lands in
        // mLog.
        Console.SetOut(mLog);
        NewWorld();
    }

    public void Dispose() { mServer.Stop(); }

    static void NewWorld()
    {
        // Hide comes first, then the destroy, which only takes effect in the Frame call that
        // follows.
        YHMoreGame.Instance.Hide();
        UnityEngine.Object.Destroy(YHMoreGame.Instance.gameObject);
        EngineLoop.Frame(0);
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
    }

    string[] Requests() { lock (mRequests) return mRequests.ToArray(); }
    static byte[] Sample(string file) { return File.ReadAllBytes(AppContext.BaseDirectory + "moregame/" + file); }
    static void Click(Component target) { target.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData()); }

    void Put(string path, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(mRoot + path));
        File.WriteAllBytes(mRoot + path, bytes);
    }

    void PutManifest(params string[] games) { Put("/manifest.json", System.Text.Encoding.UTF8.GetBytes("{" + string.Join(",", games) + "}")); }

    static string Game(string id, string gif, string texts = "", string hash = "0")
    {
        return "'" + id + "': {'open': true, " + texts + "'gif': '" + gif + "', 'gif-hash': '" + hash + "', 'url': 'https://play.example/" + id + "'}";
    }

    /// <summary>
    /// Runs up to 500 zero-second frames about 10 ms apart, roughly 5 s of real time, then asserts
    /// the condition; game time never moves here.
    /// </summary>
    static void Pump(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            Thread.Sleep(10);
            EngineLoop.Frame(0);
        }
        Assert.True(done());
    }

    static string[] Texts(YHMoreGameView view)
    {
        return new[] { "Name", "Title", "PlayText" }.Select(n => YHUtils.FindComponent<Text>(view.gameObject, n).text).ToArray();
    }

    [Fact]
    public void FetchShowClickHide()
    {
        // The tests expect a relative gif to be fetched under the game's id, as /g/g.gif.
        Put("/g/g.gif", Sample("star-jumper/star-jumper.gif"));
        PutManifest(Game("g", "g.gif", "'name': 'Star', 'title': 'Jump', 'play': 'Go', "));
        YHMoreGame.Instance.Fetch("own", mHost);
        Pump(() => YHMoreGame.Instance.CanShow());
        GameObject canvas = new GameObject("Canvas");

        YHMoreGameView view = YHMoreGame.Instance.Show(canvas.transform);
        Assert.Equal(new[] { "Star", "Jump", "Go" }, Texts(view));
        Texture gif = YHUtils.FindComponent<RawImage>(view.gameObject, "GifPlay").texture;
        Assert.Equal((120, 80), (gif.width, gif.height));
        Assert.Null(YHMoreGame.Instance.Show(canvas.transform));

        Click(YHUtils.FindComponent<Button>(view.gameObject, "Play"));
        Assert.Contains("Analytics.CustomEvent ClickMoreGame Name=Star\nApplication.OpenURL https://play.example/g", mLog.ToString());
        // A newer view made before the old one is destroyed must stay LastMoreGameView, so
        // destroying an older view does not clear it.
        YHMoreGameView newer = new GameObject("Newer").AddComponent<YHMoreGameView>();
        GameObject.Destroy(view.gameObject);
        EngineLoop.Frame(0);
        Assert.Same(newer, YHMoreGameView.LastMoreGameView);
        YHMoreGame.Instance.Hide();
        EngineLoop.Frame(0);
        Assert.True(YHMoreGame.Instance.CanShow() && YHMoreGameView.LastMoreGameView == null);
    }

    [Fact]
    public void ManifestSkipsOwnClosedAndOutsideGamesAndPicksTextsByLanguage()
    {
        Put("/g/g.gif", Sample("star-jumper/star-jumper.gif"));
        // Only g and h should be fetched: own is the fetching game's id, closed has open false,
        // and ../x has a parent-folder step; h's full URL is used as given.
        PutManifest(Game("own", "own.gif"), "'closed': {'open': false}", Game("../x", "x.gif"),
            Game("g", "g.gif", "'name': 'N', 'name-chinese': 'N-zh', 'title-chinese': 'T-zh', 'play': 'P', "), Game("h", mHost + "elsewhere/h.gif"));
        foreach (SystemLanguage language in new[] { SystemLanguage.English, SystemLanguage.ChineseSimplified, SystemLanguage.ChineseTraditional })
        {
            NewWorld();
            lock (mRequests) mRequests.Clear();
            Application.systemLanguage = language;
            YHMoreGame.Instance.Fetch("own", mHost);
            Pump(() => YHMoreGame.Instance.CanShow() && Requests().Length == 3);

            Assert.Equal(new[] { "/manifest.json", "/g/g.gif", "/elsewhere/h.gif" }, Requests());
            // English takes the plain keys, so the missing title is empty; both Chinese settings
            // take the -chinese keys and fall back to the plain play key, which gives N-zh, T-zh,
            // P.
            string[] expected = language == SystemLanguage.English ? new[] { "N", "", "P" } : new[] { "N-zh", "T-zh", "P" };
            Assert.Equal(expected, Texts(YHMoreGame.Instance.Show(new GameObject("Canvas").transform)));
        }
    }

    [Fact]
    public void CachedGifIsDownloadedOnlyWhenItsHashDiffers()
    {
        byte[] gif = Sample("star-jumper/star-jumper.gif");
        // g's hash is meant to match the copy saved below, while h keeps the default "0", so only
        // h should be downloaded again.
        PutManifest(Game("g", "g.gif", "", "b9d74c61bdd990240b2e4d2a979a60b5"), Game("h", "h.gif"));
        Put("/h/h.gif", gif);
        File.WriteAllBytes(YHMoreGame.Instance.MoreGamePath + "g.gif", gif);
        File.WriteAllBytes(YHMoreGame.Instance.MoreGamePath + "h.gif", gif);

        YHMoreGame.Instance.Fetch("own", mHost);
        Pump(() => mLog.ToString().Contains("GIF 同步完毕"));
        Assert.Equal(new[] { "/manifest.json", "/h/h.gif" }, Requests());
    }

    [Fact]
    public void FailedManifestIsRetriedAfter8ThenAfter16Seconds()
    {
        YHMoreGame.Instance.Fetch("own", mHost);
        Pump(() => mLog.ToString().Contains("manifest获取失败"));
        // Pump adds no game time, so the failure sits at the current time; 7.5 s later the first
        // retry, due at 8 s, has not run.
        EngineLoop.Frame(7.5f);
        Thread.Sleep(200);
        Assert.Single(Requests());
        EngineLoop.Frame(0.5f);
        Pump(() => mLog.ToString().Split("manifest获取失败").Length == 3);
        // The second wait is 16 s: after 15.5 s no request has come, and 0.5 s more brings the
        // third request.
        EngineLoop.Frame(15.5f);
        Thread.Sleep(200);
        Assert.Equal(2, Requests().Length);
        EngineLoop.Frame(0.5f);
        Pump(() => Requests().Length == 3);
    }

    [Fact]
    public void MoreGameItemShowsItsIconReportsItsIndexOnClickAndDestroysItsTexture()
    {
        Put("/icon.png", Sample("icon.png"));
        GameObject canvas = new GameObject("Canvas");
        MoreGameItem.Create(canvas.transform, mHost + "icon.png", 3);
        RawImage icon = canvas.transform.GetChild(0).GetComponent<RawImage>();
        Pump(() => icon.texture != null);

        Assert.Equal(Color.white, icon.color);
        Assert.Equal((64, 64), (icon.texture.width, icon.texture.height));
        Click(icon);
        Assert.Contains("com.fendavio.AppActivity.ClickMoreGameItem(3)", mLog.ToString());
        Texture texture = icon.texture;
        UnityEngine.Object.Destroy(icon.gameObject);
        EngineLoop.Frame(0);
        // Destroying the item's object also destroys its texture, which then compares equal to
        // null.
        Assert.True(texture == null);
    }

    [Fact]
    public void MoreGameItemWhoseIconFailsIsRemovedAndReportsNothing()
    {
        GameObject canvas = new GameObject("Canvas");
        MoreGameItem.Create(canvas.transform, mHost + "missing.png", 0);
        // The click comes before the icon has failed; nothing must be reported, and the item then
        // removes itself.
        Click(canvas.transform.GetChild(0));
        Pump(() => canvas.transform.childCount == 0);
        Assert.DoesNotContain("ClickMoreGameItem", mLog.ToString());
    }

    [Fact]
    public void SpringColliderDrawsGreenSpheresAtItsTransformOnly()
    {
        GameObject bone = new GameObject("Bone");
        bone.transform.position = new Vector3(1, 2, 3);
        new SpringCollider { transform = bone.transform, Radius = 0.25f }.DrawDebug();
        // A collider without a transform draws nothing, so the log holds just the two green
        // spheres of the first one.
        new SpringCollider().DrawDebug();
        Assert.Equal("Gizmos.DrawSphere (1.00, 2.00, 3.00) radius 0.25 RGBA(0.000, 1.000, 0.000, 1.000)\n"
            + "Gizmos.DrawWireSphere (1.00, 2.00, 3.00) radius 0.25 RGBA(0.000, 1.000, 0.000, 1.000)\n", mLog.ToString());
    }
}
