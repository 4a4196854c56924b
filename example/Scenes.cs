/*
 * Builds the three scenes in code and lets the host and the tests walk and click them. Build
 * resets PlayerLoop and creates the camera, the canvas and four riders common to all scenes, then
 * adds each scene's scripts. Adding a MonoBehaviour calls its Awake at once, so the script fields
 * set afterwards are unset during Awake and are first read in Start, on the first frame. All walks
 * the hierarchy, and Find and Click search it by name.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The three scenes as their scene files would hold them, built in code with blank placeholder art.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The corners of a 40 by 100 rectangle on the XZ plane. Main gives each rider a shifted copy,
    /// while the prePath of main1 and main2 uses this same list object.
    /// </summary>
    static readonly List<Vector3> track = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 0, 100), new Vector3(40, 0, 100), new Vector3(40, 0, 0) };

    /// <summary>Empties the engine and builds "main", "main1" or "main2"; returns the root objects.</summary>
    public static List<GameObject> Build(string scene, bool isTest = false)
    {
        // Must come first; otherwise the scripts and tweens of an earlier Build would keep running
        // in the new scene.
        PlayerLoop.Reset();
        List<GameObject> roots = new List<GameObject>();
        GameObject camera = Root(roots, new GameObject("Main Camera", typeof(Camera)));
        GameObject canvas = Root(roots, new GameObject("Canvas", typeof(RectTransform)));
        List<GameObject> riders = new List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            GameObject rider = Root(roots, new GameObject("rider " + i));
            riders.Add(rider);
            if (scene == "main")
            {
                DOTweenPath path = rider.AddComponent<DOTweenPath>();
                // ToList evaluates the query now. A deferred query would read the shared loop
                // variable i later, when it is 4. Rider 3's path therefore starts at (6, 0, 0).
                path.wps = track.Select(p => p + new Vector3(i * 2, 0, 0)).ToList();
                path.pathType = PathType.CatmullRom;
                // One lap takes 100 seconds, and loops = -1 repeats it without end.
                path.duration = 100;
                path.loops = -1;
                path.isClosedPath = true;
                // In main the Animator sits on the child "body". In the other scenes it sits on
                // the rider itself.
                Child(rider, new GameObject("body", typeof(Animator)));
            }
            else
            {
                rider.AddComponent<Animator>();
                Child(rider, new GameObject("label", typeof(Text)));
            }
        }
        // The host is named after the scene, which is how the tests find the "main" script by
        // name.
        GameObject host = Root(roots, new GameObject(scene));
        if (scene == "main")
        {
            Main main = host.AddComponent<Main>();
            main.isTest = isTest;
            main.bicycleGOList = riders;
            main.curCamera = camera.GetComponent<Camera>();
            main.MainUI_Name = Child(canvas, new GameObject("MainUI_Name", typeof(Text))).GetComponent<Text>();
            main.MainUI_Speed = Child(canvas, new GameObject("MainUI_Speed", typeof(Text))).GetComponent<Text>();
            main.MainUI_Calorie = Child(canvas, new GameObject("MainUI_Calorie", typeof(Text))).GetComponent<Text>();
            main.MainUI_Distance = Child(canvas, new GameObject("MainUI_Distance", typeof(Text))).GetComponent<Text>();
            // Both buttons below are built at the same point and call the same toggle, so which of
            // them is shown is left to SongControl.
            Button(canvas, "quit").onClick.AddListener(main.Quit);

            SongControl song = Root(roots, new GameObject("music")).AddComponent<SongControl>();
            song.audioClipList = new List<AudioClip> { new AudioClip { name = "song 1" }, new AudioClip { name = "song 2" } };
            song.playMusicBtn = Button(canvas, "play");
            song.stopMusicBtn = Button(canvas, "stop");
            song.playMusicBtn.onClick.AddListener(song.SwapSongState);
            song.stopMusicBtn.onClick.AddListener(song.SwapSongState);

            Root(roots, new GameObject("prop")).AddComponent<RotateY>();
            return roots;
        }
        // A single path shared by all riders of main1 and main2. Its wps is the track list itself,
        // not a copy.
        DOTweenPath prePath = Root(roots, new GameObject("prePath")).AddComponent<DOTweenPath>();
        prePath.wps = track;
        prePath.pathType = PathType.CatmullRom;
        if (scene == "main2")
        {
            Main2 main2 = host.AddComponent<Main2>();
            main2.bicycleList = riders;
            main2.prePath = prePath;
            return roots;
        }
        // The head template is neither a root nor parented, so All, Find and Click never reach it.
        GameObject head = new GameObject("head", typeof(RectTransform), typeof(Button), typeof(Outline), typeof(Image));
        head.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
        Child(head, new GameObject("name", typeof(RectTransform), typeof(Text)));
        Main1 main1 = host.AddComponent<Main1>();
        main1.bicycleList = riders;
        main1.prePath = prePath;
        main1.curCamera = camera.GetComponent<Camera>();
        main1.headPreb = head;
        main1.headGroup = Child(canvas, new GameObject("headGroup", typeof(RectTransform)));
        // Four sprites named "head 1" to "head 4".
        main1.headSpriteList = Enumerable.Range(1, 4).Select(n => new Sprite { name = "head " + n }).ToList();
        return roots;
    }

    /// <summary>
    /// Returns its argument so that creating and registering a root fit in one expression.
    /// </summary>
    static GameObject Root(List<GameObject> roots, GameObject gameObject)
    {
        roots.Add(gameObject);
        return gameObject;
    }

    static GameObject Child(GameObject parent, GameObject child)
    {
        // Only the parent link changes; the child's localPosition is kept as it was.
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>A button under the canvas, labelled with its name.</summary>
    static Button Button(GameObject canvas, string name)
    {
        GameObject button = Child(canvas, new GameObject(name, typeof(RectTransform), typeof(Button)));
        Child(button, new GameObject("label", typeof(RectTransform), typeof(Text))).GetComponent<Text>().text = name;
        return button.GetComponent<Button>();
    }

    /// <summary>Every object of the scene, parents before children.</summary>
    public static IEnumerable<GameObject> All(IEnumerable<GameObject> roots)
    {
        // A depth-first walk that yields each object before its children. It includes inactive
        // objects, and the query is evaluated lazily, so every enumeration sees the hierarchy as
        // it is at that moment.
        return roots.SelectMany(g => new[] { g }.Concat(All(Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i).gameObject))));
    }

    public static GameObject Find(IEnumerable<GameObject> roots, string name)
    {
        // Names repeat (each rider and button has a "label"), so this returns the first match in
        // walk order, or null if there is none.
        return All(roots).FirstOrDefault(g => g.name == name);
    }

    /// <summary>Clicks the active Button of the object named name, as the mouse would.</summary>
    public static void Click(IEnumerable<GameObject> roots, string name)
    {
        // Only a Button that is enabled on an object active in the hierarchy can be clicked. With
        // no match nothing happens; for example, "play" does nothing once SongControl has hidden
        // it.
        Button button = All(roots).Where(g => g.name == name && g.activeInHierarchy).Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b && b.enabled);
        button?.onClick.Invoke();
    }
}
