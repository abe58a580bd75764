// Test helper: a fresh run of the program (the example's scene and player loop) on a catalogue the
// tests write, served by the ContentServer stand-in on loopback and reached through a proxy setting.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the served catalogue and the proxy once per process, then on each Start resets the player
/// loop, gStorage's statics and black mode and gives the cache a new folder.
/// </summary>
public static class World
{
    /// <summary>
    /// The folder the content server serves; null until the first Start, which also starts the
    /// server for all later tests.
    /// </summary>
    static string served;

    /// <summary>
    /// Start sets TMPDIR to a new folder before writing storage.xml here.
    /// </summary>
    public static string Cache { get { return Application.temporaryCachePath; } }
    public static frmMain Main { get { return GameObject.Find("frmMain").GetComponent<frmMain>(); } }
    public static DrawManager Draw { get { return GameObject.Find("DrawManager").GetComponent<DrawManager>(); } }

    /// <summary>Starts the program on a new cache (seeded with storage when given) and runs its first
    /// frame; run waits for the catalogue update too.</summary>
    public static void Start(bool run = true, string storage = null)
    {
        // Runs once: the catalogue goes under /draw, the server starts with port 0, and the value
        // its Start returns becomes the proxy port for HttpClient's default proxy.
        if (served == null)
        {
            served = NewFolder();
            WriteCatalogue(served + "/draw");
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ContentServer.Server.Start(served, 0));
        }
        PlayerLoop.Reset();
        // Nulls every static field of gStorage, public or not, so no loaded storage passes from
        // one test to the next.
        foreach (FieldInfo f in typeof(gStorage).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            f.SetValue(null, null);
        Globals.IsAppBlackMode = false;
        // On Unix Path.GetTempPath follows TMPDIR, so folders made after the first Start land
        // inside the previous run's folder.
        Environment.SetEnvironmentVariable("TMPDIR", NewFolder());
        if (storage != null)
            File.WriteAllText(Cache + "/storage.xml", storage);
        LessonsScene.Build();
        Frames(1);
        if (run)
            Until(() => Main.updatingFinished);
    }

    static string NewFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lessons-test-" + Guid.NewGuid())).FullName;
    }

    /// <summary>
    /// Server layout: categorylist.xml and maindatalist.xml, both version 2, one listdata.xml per
    /// app, a category icon, and an icon and zip for lesson 21 only, so any other lesson download
    /// fails.
    /// </summary>
    static void WriteCatalogue(string dir)
    {
        Directory.CreateDirectory(dir + "/apps/1");
        Directory.CreateDirectory(dir + "/apps/2/21");
        Directory.CreateDirectory(dir + "/categories");
        File.WriteAllText(dir + "/categorylist.xml", "<apps><version>2</version><app id='1'><name>Animals</name><order>1</order></app><app id='2'><name>People and faces</name><shortname>People</shortname><order>2</order></app></apps>");
        // Secret has black 1 and category 2; Dogs is at version 1 while Cats is at 2.
        File.WriteAllText(dir + "/maindatalist.xml", "<apps><version>2</version>" + App(1, "Cats", 2, 1, 1, 0, 2) + App(2, "Dogs", 4, 2, 1, 0, 1) + App(3, "Secret", 1, 1, 2, 1, 1) + "</apps>");
        File.WriteAllText(dir + "/apps/1/listdata.xml", "<app><version>2</version>" + Lesson(11, "Sitting cat", 1, 0) + Lesson(12, "Sleeping cat", 2, 0) + Lesson(13, "Kitten", 3, 0) + "</app>");
        // Hidden (22) has black 1, which UpdateStorage drops.
        File.WriteAllText(dir + "/apps/2/listdata.xml", "<app><version>1</version>" + Lesson(21, "Puppy", 1, 0) + Lesson(22, "Hidden", 2, 1) + Lesson(23, "Running dog", 3, 0) + "</app>");
        File.WriteAllBytes(dir + "/categories/1.png", Png(1));
        File.WriteAllBytes(dir + "/apps/2/21/icon.png", Png(1));
        // Besides step0 to step11, the zip carries icon.png and ../evil.png, an entry whose path
        // leads outside the extraction folder.
        using (ZipArchive zip = ZipFile.Open(dir + "/apps/2/21.zip", ZipArchiveMode.Create))
        {
            // Step N is N+1 pixels wide, so the width tells which step is shown.
            foreach (string name in Enumerable.Range(0, 12).Select(i => "step" + i).Concat(new[] { "icon", "../evil" }))
                using (Stream s = zip.CreateEntry(name + ".png").Open())
                    s.Write(Png(name.StartsWith("step") ? int.Parse(name.Substring(4)) + 1 : 1));
        }
    }

    public static string App(int id, string name, int lessons, int order, int category, int black, int version)
    {
        return string.Format("<app id='{0}'><name>{1}</name><lessons>{2}</lessons><order>{3}</order><category>{4}</category><black>{5}</black><version>{6}</version></app>", id, name, lessons, order, category, black, version);
    }

    public static string Lesson(int id, string name, int order, int black, string flags = "")
    {
        // The flags element is written only when flags is not empty.
        return string.Format("<lesson id='{0}'><name>{1}</name><order>{2}</order><rate>0</rate><lock>0</lock><black>{3}</black>{4}</lesson>", id, name, order, black, flags == "" ? "" : "<flags>" + flags + "</flags>");
    }

    public static byte[] Png(int width)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            // A width-by-1 RGBA image with every byte zero; tests read only its width.
            new ImageWriter().WritePng(new byte[width * 4], width, 1, ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
    }

    public static void Frames(int count, float deltaTime = 0.05f)
    {
        // Each frame advances the loop by deltaTime, 0.05 s unless given.
        for (int i = 0; i < count; i++)
            PlayerLoop.Frame(deltaTime);
    }

    public static void Until(Func<bool> done)
    {
        // The condition is checked before each frame, so no frame runs if it already holds; 2 ms
        // of wall-clock time pass between frames, and 20 seconds in all fail the test.
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.ElapsedMilliseconds < 20000, "timed out");
            PlayerLoop.Frame(0.05f);
            Thread.Sleep(2);
        }
    }

    /// <summary>An example command, then its frame.</summary>
    public static void Do(string command)
    {
        // Arguments are split on single spaces, so none can contain one.
        Program.Execute(command.Split(' '));
        PlayerLoop.Frame(0.05f);
    }

    public static GameObject Find(string path) { return GameObject.Find(path); }
    public static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }
    public static string Tip { get { return Text("tooltip/backgroud/txt"); } }

    public static List<li_h_props> Items()
    {
        Transform rows = Find("frmMain/Container").transform;
        // Rows in child order, then each row's strip/content children in order, as li_h_props.
        return Enumerable.Range(0, rows.childCount).SelectMany(i => Children(rows.GetChild(i).Find("strip/content"))).Select(t => t.GetComponent<li_h_props>()).ToList();
    }

    static IEnumerable<Transform> Children(Transform t)
    {
        return Enumerable.Range(0, t.childCount).Select(t.GetChild);
    }

    /// <summary>Opens Dogs' first lesson from the Animals category, as a user would.</summary>
    public static void OpenPuppy()
    {
        // The category is tapped only from stage 0, so a call from the lesson list, as after a
        // Back, goes straight to the item.
        if (Globals.CurrentStage == 0)
            Do("tap frmCategory/Container/li_cat");
        Until(() => Items().Any(i => i.lessonid == 21));
        Items().Single(i => i.lessonid == 21).GetComponent<Button>().onClick.Invoke();
        // FailedLessonDownloadLeavesTheStepsHidden shows the next button doesn't appear when the
        // download fails, so this wait would then time out.
        Until(() => Find("pnlBottom/tl_next") != null);
    }

    /// <summary>Width of the step picture on show (the image whose Animator is open).</summary>
    public static int ShownStepWidth()
    {
        // Single throws unless exactly one of the two images has IsOpen set.
        Image shown = new[] { "imgStep1", "imgStep2" }.Select(n => Find(n)).Single(g => g.GetComponent<Animator>().GetBool("IsOpen")).GetComponent<Image>();
        return shown.sprite.texture.width;
    }

    public static void Stroke(params int[] xy)
    {
        // Takes x, y pairs: the first is pressed, later ones are moves, then a release, each
        // followed by a frame; a single pair gives a press and release in place.
        Do("press " + xy[0] + " " + xy[1]);
        for (int i = 2; i < xy.Length; i += 2)
            Do("move " + xy[i] + " " + xy[i + 1]);
        Do("release");
    }
}
