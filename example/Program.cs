// The engine player's part: builds the scene, runs the frames in real time and passes on the
// commands read from standard input, one a line (see README). Application.Quit ends it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using ProgressBar;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// The clock starts when the class is first used. lastFrame begins at 0, so the first frame's
    /// delta includes the time spent building the scene.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double lastFrame;

    public static void Main()
    {
        LessonsScene.Build();
        // The reader thread fills this queue one input line at a time. CompleteAdding at end of
        // input is what lets the loop finish.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // As a background thread, the reader does not keep the process alive while it blocks in
        // ReadLine after the main loop has returned.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // No command is taken until the clock passes waitUntil, and frames keep running during the
        // wait. For example, "wait 0.5" at 2.0 s holds the queue until 2.5 s.
        double waitUntil = 0;
        while (!Application.quitRequested)
        {
            // Both conditions are checked in order, so during a wait nothing is taken from the
            // queue. Taking waits at most 15 ms for a line.
            if (clock.Elapsed.TotalSeconds >= waitUntil && lines.TryTake(out string command, 15))
            {
                string[] w = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // "wait" with no number fails this test and falls through to Execute, which
                // reports it as an unknown command.
                if (w.Length > 1 && w[0] == "wait")
                    waitUntil = clock.Elapsed.TotalSeconds + Num(w[1]);
                else if (w.Length > 0 && w[0] == "quit")
                    break;
                else if (w.Length > 0)
                    Execute(w);
            }
            else if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil)
                break;
            else
                Thread.Sleep(15);
            // Every pass runs one frame, so each command is followed by at least one frame before
            // the next.
            Frame();
        }
    }

    public static void Frame()
    {
        double now = clock.Elapsed.TotalSeconds;
        // The delta is the real time since the previous frame, in seconds.
        PlayerLoop.Frame((float)(now - lastFrame));
        lastFrame = now;
    }

    static float Num(string s)
    {
        // Invariant culture makes "0.5" parse the same under any locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>One command; the frame after it is run by the caller.</summary>
    public static void Execute(string[] w)
    {
        switch (w[0])
        {
        case "tap":
            // An optional third word picks the Nth match, counting from 1. A Toggle is checked
            // before a Button, so a toggle is flipped, never clicked.
            GameObject go = FindNth(w[1], w.Length > 2 ? int.Parse(w[2]) : 1);
            if (go != null && go.GetComponent<Toggle>() != null)
                go.GetComponent<Toggle>().isOn = !go.GetComponent<Toggle>().isOn;
            else if (go != null && go.GetComponent<Button>() != null)
                go.GetComponent<Button>().onClick.Invoke();
            else
                Console.WriteLine("not shown: " + w[1]);
            break;
        case "slider":
            GameObject sl = FindNth(w[1], 1);
            if (sl != null && sl.GetComponent<Slider>() != null)
                sl.GetComponent<Slider>().value = Num(w[2]);
            else
                Console.WriteLine("not shown: " + w[1]);
            break;
        case "press":
        case "move":
            // Both commands move the mouse. Only press also holds the button down, so a move after
            // a press drags until release.
            Input.mousePosition = new Vector3(Num(w[1]), Num(w[2]), 0);
            if (w[0] == "press")
                Input.SetMouseButton(true);
            break;
        case "release":
            Input.SetMouseButton(false);
            break;
        case "pinch":
            // Two fingers are set, one frame at each distance, then cleared. For example, "pinch
            // 100 300" puts them at x 350 and 450, then at 250 and 550, on y 640.
            Input.touches = Fingers(Num(w[1]));
            Frame();
            Input.touches = Fingers(Num(w[2]));
            Frame();
            Input.touches = new Touch[0];
            break;
        case "key":
            // The key is held for exactly one frame. Its release takes effect in the frame the
            // caller runs next.
            KeyCode key = Enum.Parse<KeyCode>(w[1]);
            Input.SetKey(key, true);
            Frame();
            Input.SetKey(key, false);
            break;
        case "screen":
            // Prints the visible tree first, then any labels collected from OnGUI.
            foreach (GameObject root in PlayerLoop.Roots())
                Print(root.transform, 0);
            foreach (string label in GUI.labels)
                Console.WriteLine("OnGUI: " + label);
            break;
        default:
            Console.WriteLine("unknown command: " + string.Join(" ", w));
            break;
        }
    }

    static Touch[] Fingers(float distance)
    {
        return new[] { new Touch { position = new Vector2(400 - distance / 2, 640) }, new Touch { position = new Vector2(400 + distance / 2, 640) } };
    }

    /// <summary>The Nth active object (1 the first) whose path ends as PATH, as GameObject.Find takes it,
    /// in the order of the scene's tree.</summary>
    static GameObject FindNth(string path, int n)
    {
        List<GameObject> found = new List<GameObject>();
        // Slashes at either end are trimmed, so the path matches as a name suffix.
        // "pnlBottom/Undo" matches Canvas/frmCanvas/pnlBottom/Undo.
        string[] parts = path.Trim('/').Split('/');
        foreach (GameObject root in PlayerLoop.Roots())
            Collect(root.transform, parts, found);
        // An n outside 1 to the match count gives null, which tap and slider report as "not
        // shown".
        return n >= 1 && n <= found.Count ? found[n - 1] : null;
    }

    static void Collect(Transform t, string[] parts, List<GameObject> found)
    {
        // An inactive object hides its whole subtree from the search.
        if (!t.gameObject.activeSelf)
            return;
        Transform up = t;
        int i = parts.Length - 1;
        // Walks up from t, comparing names with the path's parts from the last backwards. Reaching
        // i below 0 means every part matched.
        for (; i >= 0 && up != null && up.name == parts[i]; i--)
            up = up.parent;
        if (i < 0)
            found.Add(t.gameObject);
        for (int c = 0; c < t.childCount; c++)
            Collect(t.GetChild(c), parts, found);
    }

    // Shown: active, not under an Animator whose IsOpen is false nor a CanvasGroup at alpha 0.
    static void Print(Transform t, int depth)
    {
        GameObject go = t.gameObject;
        Animator animator = go.GetComponent<Animator>();
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        // A hidden object's children are skipped with it.
        if (!go.activeSelf || (animator != null && !animator.GetBool("IsOpen")) || (group != null && group.alpha == 0))
            return;

        string what = "";
        Text text = go.GetComponent<Text>();
        Image image = go.GetComponent<Image>();
        Toggle toggle = go.GetComponent<Toggle>();
        Slider slider = go.GetComponent<Slider>();
        ProgressRadialBehaviour progress = go.GetComponent<ProgressRadialBehaviour>();
        LineRenderer line = go.GetComponent<LineRenderer>();
        ScrollRect scroll = go.GetComponent<ScrollRect>();
        if (text != null)
            what += " \"" + text.text + "\"";
        if (image != null && image.sprite != null)
            what += " [image " + image.sprite.texture.width + "x" + image.sprite.texture.height + " " + image.color + "]";
        if (toggle != null)
            what += toggle.isOn ? " [on]" : " [off]";
        if (slider != null)
            what += " [slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture) + "]";
        if (progress != null)
            what += " [progress " + progress.Value.ToString("0", CultureInfo.InvariantCulture) + "]";
        if (line != null)
            what += " [line " + line.positionCount + " points, width " + line.startWidth.ToString("0.00", CultureInfo.InvariantCulture) + ", " + line.startColor + "]";
        if (scroll != null)
            what += " [scroll " + scroll.horizontalNormalizedPosition.ToString("0.00", CultureInfo.InvariantCulture) + "]";
        // Scale is printed only when it differs from one.
        if (t.localScale != Vector3.one)
            what += " scale " + t.localScale;
        Console.WriteLine(new string(' ', depth * 2) + go.name + what);
        for (int i = 0; i < t.childCount; i++)
            Print(t.GetChild(i), depth + 1);
    }
}
