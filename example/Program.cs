/*
 * Runs one scene from the command line in a real-time frame loop. A background thread queues the
 * console lines it reads. About every 16 ms the main loop applies the queued commands and advances
 * PlayerLoop by the real time since the last frame. Once a second it prints the object the camera
 * is parented to, each rider's position and every enabled text. The process exits with 0 when a
 * frame reports that the game is quitting; Ctrl+C and the quit paths reach that state through
 * Application.Quit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

// The host's part: builds the scene named on the command line and runs its frames in real time.
// Typed lines: "right" releases the right mouse button, "click NAME" clicks a button.
if (args.Length == 0 || !new[] { "main", "main1", "main2" }.Contains(args[0]))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- main|main1|main2 [test]");
    return 2;
}
List<GameObject> roots = Scenes.Build(args[0], args.Contains("test"));

ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
// Console.ReadLine blocks, so lines are read here and handed to the frame loop through the
// concurrent queue. IsBackground lets the process exit while this thread still waits for input.
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        typed.Enqueue(line.Trim());
    }
}) { IsBackground = true }.Start();
Console.CancelKeyPress += (sender, e) =>
{
    // Cancelling the default termination lets the loop run one more frame, which calls
    // OnApplicationQuit before RunFrame returns false.
    e.Cancel = true;
    Application.Quit();
};

Stopwatch clock = Stopwatch.StartNew();
double last = 0, printed = -1;
bool running = true;
while (running)
{
    Thread.Sleep(16);
    while (typed.TryDequeue(out string line))
    {
        if (line == "right")
        {
            PlayerLoop.ReleaseMouseButton(1);
        }
        else if (line.StartsWith("click "))
        {
            Scenes.Click(roots, line.Substring(6));
        }
    }
    double now = clock.Elapsed.TotalSeconds;
    // Each step is the real time since the previous frame, so a slow frame advances scripts and
    // tweens by a larger step.
    running = PlayerLoop.RunFrame((float)(now - last));
    last = now;
    // printed starts at -1, so the first frame already prints.
    if (now - printed >= 1)
    {
        printed = now;
        IEnumerable<GameObject> all = Scenes.All(roots).Where(g => g.activeInHierarchy).ToList();
        Console.WriteLine($"--- {now:0.0} s");
        // The lambda c => c uses the stub's implicit bool, so objects without a Camera (null) are
        // skipped.
        Camera camera = all.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c);
        if (camera && camera.transform.parent != null)
        {
            Console.WriteLine("camera follows: " + camera.transform.parent.gameObject.name);
        }
        foreach (GameObject rider in all.Where(g => g.name.StartsWith("rider ")))
        {
            Console.WriteLine(rider.name + " at " + rider.transform.localPosition);
        }
        foreach (GameObject g in all.Where(g => g.GetComponent<Text>() && g.GetComponent<Text>().enabled))
        {
            Console.WriteLine(g.name + ": " + g.GetComponent<Text>().text);
        }
    }
}
return 0;
