/*
 * Runs the scenes end to end. Each test builds a scene through Scenes.Build, runs PlayerLoop in
 * fixed 1/60 s frames and sends ride and status messages over real UDP to the ports in Config.xml.
 * It then checks names, texts, positions and private script fields read by reflection. PlayerLoop,
 * the tween list and the UDP singleton are static, so the tests must run one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each scene as example/ builds it, run at fixed 1/60 s frames, fed over UDP.</summary>
public class SceneTests
{
    List<GameObject> roots;

    void Build(string scene, bool isTest = false)
    {
        roots = Scenes.Build(scene, isTest);
        // Runs one frame so that every script's Start has run before the test acts.
        Run(1);
    }

    static bool Run(int frames = 1)
    {
        bool running = true;
        for (int i = 0; i < frames; i++)
        {
            // Sixty frames advance Time.time and the tweens by one second.
            running = PlayerLoop.RunFrame(1 / 60f);
        }
        return running;
    }

    GameObject Get(string name) => Scenes.Find(roots, name);
    string Text(string name) => Get(name).GetComponent<Text>().text;
    string Followed => Get("Main Camera").transform.parent.gameObject.name;
    /// <summary>
    /// Reads a private instance field by name. A renamed field makes GetField return null and the
    /// cast or GetValue throw.
    /// </summary>
    static T Field<T>(object script, string name) => (T)script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(script);
    List<BicycleVO> Riders => Field<List<BicycleVO>>(Get("main").GetComponent<Main>(), "bicycleVOList");

    /// <summary>Sends datagrams to the game's UDPPort and runs the one frame that reads them.</summary>
    static bool Send(params string[] jsons)
    {
        foreach (string json in jsons)
        {
            UDPManager.SendUdp(int.Parse(XMLManager.UDPPort), "127.0.0.1", json);
        }
        // Waits up to 2 s for the receive thread to queue the datagrams; then one frame reads
        // them. The count check assumes the queue was emptied by earlier frames.
        Assert.True(SpinWait.SpinUntil(() => UDPManager.GetInstance().dataQueue.Count >= jsons.Length, 2000));
        return Run();
    }

    static void Ride(int id, string userName, string speed) => Send(RideData(id, userName, speed));

    /// <summary>
    /// The speed is inserted unquoted, so "12.5" arrives as a JSON number.
    /// </summary>
    static string RideData(int id, string userName, string speed) =>
        "{\"MsgID\":\"1\",\"ID\":" + id + ",\"userName\":\"" + userName + "\",\"speed\":" + speed + ",\"forceLeft\":5,\"forceRight\":-12,\"steps\":40,\"calories\":3.2}";

    [Fact]
    public void MainStartsSendsStartMessageAndFollowsRiderZero()
    {
        // The controller port is bound before Build, so the start message sent during the first
        // frame is not lost. The timeout makes Receive throw instead of hanging.
        using (UdpClient controller = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(XMLManager.UDP_Port))))
        {
            controller.Client.ReceiveTimeout = 2000;
            Build("main");
            IPEndPoint from = null;
            Assert.Equal("{'MsgID':'3','GameState':1}", Encoding.UTF8.GetString(controller.Receive(ref from)));
        }
        Assert.Equal("rider 0", Followed);
    }

    [Fact]
    public void MainShowsFollowedRidersDataAndLeansItsBody()
    {
        Build("main");
        Ride(0, "Bike1,Ann", "12.5");
        Assert.Equal("Bike1 Ann", Text("MainUI_Name"));
        Assert.Equal("12.50 km/h", Text("MainUI_Speed"));
        Assert.Equal("3.20 kcal", Text("MainUI_Calorie"));
        Assert.Equal("0.00 km", Text("MainUI_Distance"));
        // The followed rider's body is leaned 7 degrees about x.
        Assert.Equal(7, Get("rider 0").transform.GetChild(0).localRotation.eulerAngles.x);
    }

    [Fact]
    public void MainTriplesSlowSpeedsKeepsNoCommaNameAndDropsBadPackets()
    {
        Build("main");
        // A name without a comma leaves the player part empty. Speed 1.5 is shown as 4.50, three
        // times the sent value.
        Ride(0, "Bike1", "1.5");
        Assert.Equal("Bike1 ", Text("MainUI_Name"));
        Assert.Equal("4.50 km/h", Text("MainUI_Speed"));

        // A truncated packet and a ride for ID 9, which has no rider, leave the display unchanged.
        Send("{\"MsgID\":\"1\",");
        Ride(9, "Bike9,Eve", "20");
        Assert.Equal("Bike1 ", Text("MainUI_Name"));
        Assert.Equal("4.50 km/h", Text("MainUI_Speed"));
    }

    [Fact]
    public void MainRidersRideRankByDistanceAndSlowToAStop()
    {
        Build("main");
        Send(RideData(1, "Bike2,Bob", "12"), RideData(2, "Bike3,Cy", "6"));
        // 70 frames is about 1.17 s. The rider at 12 has gone further than the one at 6, and rider
        // 0, which got no data, stays at z = 0 with its Animator stopped.
        Run(70);
        Assert.True(Riders[1].distance > Riders[2].distance && Riders[2].distance > 0);
        Assert.Equal(0, Riders[1].rank);
        Assert.Equal(1, Riders[2].rank);
        Assert.True(Get("rider 1").transform.localPosition.z > Get("rider 2").transform.localPosition.z);
        Assert.True(Get("body").GetComponent<Animator>().speed == 0 && Get("rider 0").transform.localPosition.z == 0);

        // After a simulated minute the decay has brought the speed to 0, and one more second
        // leaves the rider where it was.
        Run(60 * 60);
        float stoppedAt = Get("rider 1").transform.localPosition.z;
        Run(60);
        Assert.Equal(0, Riders[1].Speed);
        Assert.Equal(stoppedAt, Get("rider 1").transform.localPosition.z);
    }

    [Fact]
    public void MainCameraTakesAnAppearedRiderAndMovesToTheNextMovingOne()
    {
        Build("main");
        PlayerLoop.ReleaseMouseButton(1);
        Run();
        Assert.Equal("rider 0", Followed);

        Ride(0, "Bike1,Ann", "2.5");
        Ride(1, "Bike2,Bob", "5");
        // 170 frames is about 2.83 s, under the 3 s of BicycleVO.Change_Time. Fifteen more frames
        // (about 3.08 s) pass it, and the camera moves to rider 1.
        Run(170);
        Assert.Equal("rider 0", Followed);
        Run(15);
        Assert.Equal("rider 1", Followed);

        Ride(3, "Bike4,Dan", "2.5");
        // Right-clicking first jumps to the newly appeared rider 3, then wraps around to rider 0.
        PlayerLoop.ReleaseMouseButton(1);
        Run();
        Assert.Equal("rider 3", Followed);
        PlayerLoop.ReleaseMouseButton(1);
        Run();
        Assert.Equal("rider 0", Followed);

        // The followed rider stops: after 3 seconds the camera moves on.
        Ride(0, "Bike1,Ann", "0");
        Run(170);
        Assert.Equal("rider 0", Followed);
        Run(15);
        Assert.Equal("rider 1", Followed);
    }

    [Fact]
    public void MainQuitsOnStatusZeroAndClosesItsPort()
    {
        Build("main");
        // Send returns RunFrame's result: GameState "1" keeps the game running and "0" ends the
        // loop.
        Assert.True(Send("{\"MsgID\":\"2\",\"GameState\":\"1\"}"));
        Assert.False(Send("{\"MsgID\":\"2\",\"GameState\":\"0\"}"));
        // Binding the port again throws if the game has not closed it. Dispose frees it for the
        // next Build.
        new UdpClient(int.Parse(XMLManager.UDPPort)).Dispose();

        Build("main");
        Scenes.Click(roots, "quit");
        Assert.False(Run());
    }

    [Fact]
    public void MainTestModeRidesEveryoneAtSeven()
    {
        Build("main", true);
        // In test mode every rider gets speed 7, and 30 frames (half a second) already add
        // distance.
        Run(30);
        Assert.Equal("7.00 km/h", Text("MainUI_Speed"));
        Assert.All(Riders, rider => Assert.True(rider.distance > 0));
    }

    [Fact]
    public void Main1HeadsSelectRidersAndRideDataNamesThem()
    {
        Build("main1");
        // Skip(1) drops headGroup itself. The Button filter keeps the head objects and drops their
        // "name" children.
        List<GameObject> heads = Scenes.All(new[] { Get("headGroup") }).Skip(1).Where(g => g.GetComponent<Button>()).ToList();
        Assert.Equal(new[] { "0", "1", "2", "3" }, heads.Select(h => h.name));
        Assert.Equal("玩家 3", heads[2].transform.Find("name").GetComponent<Text>().text);
        Assert.Equal("head 3", heads[2].GetComponent<Image>().sprite.name);
        Assert.Equal(4, roots.Where(g => g.name.StartsWith("rider ")).Select(g => g.transform.localPosition.x).Distinct().Count());

        Scenes.Click(roots, "2");
        Assert.Equal("rider 2", Followed);
        // Only the selected head is outlined, moved down from 100 to 90 and scaled to 1.2.
        Assert.Equal(new[] { false, false, true, false }, heads.Select(h => h.GetComponent<Outline>().enabled));
        Assert.Equal(new[] { 100f, 100f, 90f, 100f }, heads.Select(h => h.GetComponent<RectTransform>().anchoredPosition.y));
        Assert.Equal(new[] { 1f, 1f, 1.2f, 1f }, heads.Select(h => h.transform.localScale.x));

        Vector3 start = Get("rider 1").transform.localPosition;
        Send(RideData(1, "Bike2,Ann", "12"), RideData(2, "Bike3,Cy", "12"));
        Run(60);
        Assert.Equal("Bike2,Ann", heads[1].transform.Find("name").GetComponent<Text>().text);
        Assert.Equal("Bike3,Cy", heads[2].transform.Find("name").GetComponent<Text>().text);
        Assert.Equal("Bike2,Ann", Get("rider 1").GetComponentInChildren<Text>().text);
        // Rider 1 has moved more than half a unit from where it stood one second earlier.
        Assert.True((Get("rider 1").transform.localPosition - start).magnitude > 0.5f);

        PlayerLoop.ReleaseMouseButton(1);
        Run();
        Assert.Equal("rider 3", Followed);
    }

    [Fact]
    public void Main2RidersSpeedUpAndLoopThePath()
    {
        Build("main2");
        Assert.True(Screen.fullScreen);
        Assert.Equal("Player 4", Get("rider 3").GetComponentInChildren<Text>().text);
        // After 90 s the riders have long reached maxSpeed 15 (0.05 per frame takes 300 frames).
        // One more second must still move them along the looping path.
        Run(60 * 90);
        Vector3 before = Get("rider 0").transform.localPosition;
        Run(60);
        Assert.InRange(Get("rider 0").GetComponent<Animator>().speed, 14.9f, 15.1f);
        Assert.True((Get("rider 0").transform.localPosition - before).magnitude > 1);
    }

    [Fact]
    public void SongControlLoopsEveryClipAndTheToggleSwapsButtons()
    {
        Build("main");
        List<AudioSource> sources = Field<List<AudioSource>>(Get("music").GetComponent<SongControl>(), "audioSourceList");
        Assert.Equal(new[] { "song 1", "song 2" }, sources.Select(s => s.clip.name));
        Assert.All(sources, s => Assert.True(s.loop && s.isPlaying));

        Scenes.Click(roots, "play");
        Assert.All(sources, s => Assert.False(s.isPlaying));
        Assert.False(Get("play").activeInHierarchy);
        Scenes.Click(roots, "stop");
        Assert.All(sources, s => Assert.True(s.isPlaying));
        Assert.False(Get("stop").activeInHierarchy);
    }

    [Fact]
    public void RotateYSpinsAtSpeedDegreesASecond()
    {
        Build("main");
        Run(60);
        // Build's frame plus 60 more make Time.time about 1.017 s, so y is about -101.7. The
        // comparison is rounded to one decimal place.
        Assert.Equal(-100 * Time.time, Get("prop").transform.localRotation.eulerAngles.y, 1);
    }

    [Fact]
    public void PlayerInfoFillsItsPanel()
    {
        GameObject panel = new GameObject("panel");
        foreach (string name in new[] { "rank", "name", "speed", "distance", "calorie" })
        {
            new GameObject(name, typeof(Text)).transform.parent = panel.transform;
        }
        // The rank is padded to two characters and the speed is written with no space before km/h.
        // The distance and calorie texts are copied as given.
        new PlayerInfo(panel) { Rank = 2, Name = "Ann", Speed = 12.5f, DistanceTxt = "1.20 km", CalorieTxt = "3.20 kcal" };
        Assert.Equal(new[] { " 2", "Ann", "12.50km/h", "1.20 km", "3.20 kcal" },
            Enumerable.Range(0, 5).Select(i => panel.transform.GetChild(i).GetComponent<Text>().text));
    }
}
