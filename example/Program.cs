// The host's part: runs the engine stand-in's frames in real time and calls the module as a game would.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ALVOFEN;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// args[0] is the server base URL, args[1] the own game id, and any further args are icon URLs for
/// item entries.
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        // Set before Fetch so the module's files go to a temp folder instead of the user's local
        // app data.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "yhmoregame-example");
        GameObject canvas = new GameObject("Canvas");

        YHMoreGame.Instance.Fetch(args[1], args[0]);
        if (!RunFramesUntil(() => YHMoreGame.Instance.CanShow()))
        {
            Console.WriteLine("No game was ready after 30 s");
        }
        else
        {
            GameObject panel = YHMoreGame.Instance.Show(canvas.transform).gameObject;
            foreach (string name in new[] { "Name", "Title", "PlayText" })
            {
                Console.WriteLine("Panel " + name + ": " + YHUtils.FindComponent<Text>(panel, name).text);
            }
            Texture gif = YHUtils.FindComponent<RawImage>(panel, "GifPlay").texture;
            Console.WriteLine("Panel GIF: " + gif.width + "x" + gif.height);
            Click(YHUtils.FindComponent<Button>(panel, "Play"));
            YHMoreGame.Instance.Hide();
            // A zero-length frame lets the end-of-frame destroys happen before CanShow is read.
            EngineLoop.Frame(0);
            Console.WriteLine("CanShow after Hide: " + YHMoreGame.Instance.CanShow());
        }

        for (int i = 2; i < args.Length; i++)
        {
            // Indexes count from 0 at args[2], so args[4] gets index 2.
            MoreGameItem.Create(canvas.transform, args[i], i - 2);
        }
        // Waits until every entry under canvas has an icon texture, or until 30 s have passed.
        RunFramesUntil(() => canvas.transform.Cast<Transform>().All(entry => entry.GetComponent<RawImage>().texture != null));
        foreach (Transform entry in canvas.transform)
        {
            Texture icon = entry.GetComponent<RawImage>().texture;
            Console.WriteLine("Entry " + entry.gameObject.name + ": icon " + icon.width + "x" + icon.height);
            Click(entry);
        }

        GameObject bone = new GameObject("Bone");
        bone.transform.position = new Vector3(0.5f, 1.5f, -2f);
        new SpringCollider { transform = bone.transform, Radius = 0.25f }.DrawDebug();
        // The collider without a transform shows that nothing is drawn for it.
        new SpringCollider().DrawDebug();
    }

    // Clicks as the event system would.
    static void Click(Component target)
    {
        target.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData());
    }

    /// <summary>
    /// Each pass sleeps 20 ms and advances game time by the same 0.02 s, so timed steps come due as
    /// in a running game; it gives up with false after 30 s of real time.
    /// </summary>
    static bool RunFramesUntil(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > 30) return false;
            Thread.Sleep(20);
            EngineLoop.Frame(0.02f);
        }
        return true;
    }
}
