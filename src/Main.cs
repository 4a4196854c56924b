/*
 * Receives rider data as JSON over UDP and moves each rider along its own DOTween path at a rate
 * derived from that data. One camera and one set of UI texts stay on a single followed rider.
 * Awake reads the ports and the language flag and sends a MsgID 3 state packet to the local
 * machine; Start begins listening and builds one BicycleVO per rider object. Each frame, Update
 * drains the UDP queue into the shared BicycleVO objects, re-ranks riders by distance once a
 * second and advances each rider. It then decides whether focus moves: to a rider who has just
 * sped up, or round-robin on right click, after a 20 s timeout, or after the followed rider has
 * stood still for 3 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using DG.Tweening;

public class Main : MonoBehaviour
{
    [Header("是否测试模式")]
    public bool isTest;

    [Header("主UI名字")]
    public Text MainUI_Name;
    [Header("主UI速度")]
    public Text MainUI_Speed;
    [Header("主UI卡路里")]
    public Text MainUI_Calorie;
    [Header("主UI里程")]
    public Text MainUI_Distance;

    [Header("切换大屏幕显示的摄像机")]
    public Camera curCamera;

    [Header("自行车选手")]
    public List<GameObject> bicycleGOList = new List<GameObject>();

    List<int> infoPosIndexList = new List<int>();

    /// <summary>
    /// Local offset of the camera from the followed rider, 2 up and 4.5 behind along the rider's
    /// own axes, with no rotation.
    /// </summary>
    private Vector3 cameraPosition = new Vector3(0, 2, -4.5f);

    private int curPlayer;
    /// <summary>
    /// Time.time of the last focus change; once nextPlayerTime (20 s) passes without one, Update
    /// moves to the next moving rider.
    /// </summary>
    private float timeCal;

    /// <summary>
    /// Time.time of the last ranking pass, so ranks are recomputed about once per second rather
    /// than every frame.
    /// </summary>
    private float sortDelayCal;

    /// <summary>
    /// UDPPort is the local port listened on in Start; UDP_Port is where Awake sends its startup
    /// packet.
    /// </summary>
    private int UDPPort;
    private int UDP_Port;

    private float nextPlayerTime = 20f;

    private const float rankSortIntervel = 1f;

    /// <summary>
    /// All three collections hold the same BicycleVO objects: bicycleVOList keeps scene order, so
    /// index equals ID and curPlayer indexes it; the sort list is reordered by distance; the
    /// dictionary finds a rider by the ID carried in a packet.
    /// </summary>
    List<BicycleVO> bicycleVOList = new List<BicycleVO>();
    List<BicycleVO> sortListBicycleVOList = new List<BicycleVO>();
    Dictionary<int, BicycleVO> bicycleVODirc = new Dictionary<int, BicycleVO>();

    bool readed;

    int infoNum;
    /// <summary>
    /// Factor applied to reported speeds below 2, e.g. 1.5 is stored as 4.5.
    /// </summary>
    float multiSpeed = 3f;

    private const float Change_Scale_Speed = 0.09f;

    /// <summary>
    /// Speed above which a rider counts as riding for focus takeover; it is compared against both
    /// the raw packet speed and the stored Speed.
    /// </summary>
    private const float Change_Focus_Value = 3f;

    private static float Stop_Long_Time = 3f;

    /// <summary>
    /// Seconds the followed rider has stood at zero speed; reset on any motion or when it reaches
    /// Stop_Long_Time.
    /// </summary>
    private float stopTime;

    /// <summary>
    /// Set from XMLManager.English with bool.Parse, which accepts only "true" or "false" in any
    /// letter case and throws otherwise.
    /// </summary>
    public static bool ifEnglish;

    /// <summary>
    /// Runs before Start, so both ports are parsed before listening begins; a non-numeric port
    /// setting throws here.
    /// </summary>
    private void Awake()
    {
        UDPPort = int.Parse(XMLManager.UDPPort);
        UDP_Port = int.Parse(XMLManager.UDP_Port);
        ifEnglish = bool.Parse(XMLManager.English);

        // Sent once to the local machine at startup, before this object starts listening.
        string JsonData = "{'MsgID':'3','GameState':1}";
        UDPManager.SendUdp(UDP_Port, "127.0.0.1", JsonData);

    }

    void Start()
    {
        UDPManager.GetInstance().StartConnect(UDPPort);
        infoNum = 0;


        //自行车选手集合
        for (int i = 0; i < bicycleGOList.Count; i++)
        {
            // One BicycleVO per rider object in Inspector order; its ID is the list index, which
            // is also the ID incoming packets must carry.
            BicycleVO vo = new BicycleVO();
            vo.tweenPath = bicycleGOList[i].GetComponent<DOTweenPath>();
            vo.tween = bicycleGOList[i].GetComponent<DOTweenPath>().GetTween();
            // A time scale of 0 freezes the rider on its path until Update sets a positive rate
            // from received speed.
            vo.tween.timeScale = 0;
            vo.ID = i;
            vo.animator = bicycleGOList[i].GetComponentInChildren<Animator>();
            // The first child is the visible body, tilted each frame by the pedal-force
            // difference.
            vo.body = bicycleGOList[i].transform.GetChild(0);
            bicycleVOList.Add(vo);
            sortListBicycleVOList.Add(vo);
            bicycleVODirc.Add(vo.ID, vo);
        }

        // curPlayer is still 0 here, so the camera starts on the first rider.
        ChangeFocus(curPlayer);
    }

    /// <summary>
    /// Wraps an index at or past the rider count to 0, makes it current and restarts the 20 s
    /// timer, then parents the camera to that rider so it moves and turns with it.
    /// </summary>
    private void ChangeFocus(int PlayerID, bool isAddUpTime = false)
    {
        if (PlayerID >= bicycleGOList.Count)
        {
            PlayerID = 0;
        }
        curPlayer = PlayerID;


        timeCal = Time.time;

        curCamera.transform.parent = bicycleGOList[curPlayer].transform;
        curCamera.transform.localPosition = cameraPosition;


        curCamera.transform.localRotation = Quaternion.identity;
    }



    // Update is called once per frame
    void Update()
    {
        //测试使用代码
        IfPressKey();

        // Starts at 1 when the followed rider is moving; the stop timer adds 2, and a total above
        // 1 forces a rider change.
        int ifNotZero = 0;
        // Reads Speed as it stands before this frame's packets are applied.
        if (bicycleVOList[curPlayer].Speed > 0)
        {
            ifNotZero = 1;
        }

        // Every queued message is handled this frame, oldest first.
        while (UDPManager.GetInstance().dataQueue.Count > 0)
        {
            string str = string.Empty;
            object data = UDPManager.GetInstance().dataQueue.Dequeue();
            if (data != null)
            {
                str = data.ToString();
            }
            if (str != null && str != string.Empty)
            {

                try
                {
                    // Any malformed or unknown packet throws and is swallowed; the next queued packet
                    // is still handled.
                    JObject jsonO = (JObject)JsonConvert.DeserializeObject(str);
                    if (jsonO != null)
                    {
                        switch (jsonO["MsgID"].ToString())
                        {
                            case "1"://骑行数据
                                // Parsed a second time into the typed VO; an ID with no rider
                                // throws KeyNotFoundException in the lookup, which the catch below
                                // absorbs, dropping the packet.
                                BicycleJSONDataVO vo = JsonUtility.FromJson<BicycleJSONDataVO>(str);
                          
                                // Marks a rider crossing from 3 or below to above 3 as newly
                                // riding; the old value is the stored Speed and the new one the
                                // raw packet speed, so a raw 1.5 stored as 4.5 never sets it.
                                if (bicycleVODirc[vo.ID].Speed <= Change_Focus_Value && vo.speed > Change_Focus_Value)
                                {
                                    bicycleVODirc[vo.ID].isAppear = true;
                                }
                                bicycleVODirc[vo.ID].ID = vo.ID;

                                // "A,B" gives machine A and player B; "A" gives machine A and an
                                // empty player name; any further parts are ignored.
                                string[] StrArray = vo.userName.Split(',');
                                if (StrArray != null && StrArray.Length > 0)
                                {
                                    bicycleVODirc[vo.ID].machineName = StrArray[0];
                                    bicycleVODirc[vo.ID].playerName = string.Empty;
                                    if (StrArray.Length > 1)
                                    {
                                        bicycleVODirc[vo.ID].playerName = StrArray[1];
                                    }
                                }

                                bicycleVODirc[vo.ID].Speed = vo.speed;
                                if (vo.speed < 2)
                                {
                                    bicycleVODirc[vo.ID].Speed *= multiSpeed;
                                }

                                bicycleVODirc[vo.ID].forceLeft = vo.forceLeft;
                                bicycleVODirc[vo.ID].forceRight = vo.forceRight;
                                bicycleVODirc[vo.ID].steps = vo.steps;
                                bicycleVODirc[vo.ID].calories = vo.calories;
                                bicycleVODirc[vo.ID].activeFlag = true;
                            
                                break;
                            case "2"://收到退出软件请求开始退出
                                StatusJSONDataVO svo = JsonUtility.FromJson<StatusJSONDataVO>(str);
                                // GameState is compared as text, so only "0" quits.
                                if (svo.GameState == "0")
                                {
                                    Application.Quit();
                                }
                                break;
                        }
                    }
                }
                catch (System.Exception e)
                {

                }
            }
        }



        // Ranks by distance travelled, farthest first, so rank 0 is the leader.
        if ((Time.time - sortDelayCal) > rankSortIntervel)
        {
            sortListBicycleVOList.Sort(new BicycleDistanceCompare());
            for (int i = 0; i < sortListBicycleVOList.Count; i++)
            {
                sortListBicycleVOList[i].rank = i;
            }
            sortDelayCal = Time.time;
        }

        for (int i = 0; i < bicycleVOList.Count; i++)
        {

            BicycleVO vo = bicycleVOList[i];

            if (isTest)
            {
                // Test mode overrides every rider's received speed with 7 each frame.
                vo.Speed = 7f;
            }

            // Tilt in degrees about X from the difference in force magnitudes: right 10 and left 4
            // give 6, right 4 and left 10 give -6; the body's Y stays at 90.
            float forceCom = System.Math.Abs(vo.forceRight) - System.Math.Abs(vo.forceLeft);
            vo.body.localRotation = Quaternion.Euler(forceCom, 90, 0);

            // While scaleSpeed is positive it gets decScaleSpeed added with a factor picked by
            // Speed: above 10 ×2.5, 8 to 10 ×2, 6 to 8 ×1, below 6 ÷3; otherwise Speed is forced
            // to 0.
            if (vo.scaleSpeed > 0)
            {
                if (vo.Speed > 10f)
                {
                    vo.scaleSpeed += vo.decScaleSpeed * 2.5f;
                }
                else if (vo.Speed >= 8f)
                {
                    vo.scaleSpeed += vo.decScaleSpeed * 2f;
                }
                else if (vo.Speed >= 6f)
                {
                    vo.scaleSpeed += vo.decScaleSpeed / 1f;
                }
                else
                {
                    vo.scaleSpeed += vo.decScaleSpeed / 3;
                }
            }
            else
            {
                vo.Speed = 0;
            }

            // Distance accumulates scaleSpeed divided by BicycleVO.speedBelt per second; the UI
            // below divides it by 3600 before labelling it km.
            vo.distance += (vo.scaleSpeed / BicycleVO.speedBelt) * Time.deltaTime;

            //表面UI信息
            if (i == curPlayer)
            {
                // Only the followed rider's values reach the UI texts.
                MainUI_Name.text = vo.machineName + " " + vo.playerName;
                MainUI_Speed.text = vo.Speed.ToString("0.00") + " km/h";
                MainUI_Calorie.text = vo.calories.ToString("0.00") + " kcal";
                MainUI_Distance.text = (vo.distance / 3600f).ToString("0.00") + " km";
            }

            // Below 0.02 the path tween and the pedalling animation both stop instead of crawling.
            if (vo.scaleSpeed > 0.02f)
            {
                vo.tween.timeScale = vo.scaleSpeed;
                vo.animator.speed = vo.scaleSpeed;
            }
            else
            {
                vo.tween.timeScale = 0;
                vo.animator.speed = 0;
            }


            //自动切换判定
            if (vo.Speed > Change_Focus_Value)
            {
                if (vo.isAppear)
                {
                    vo.runTime += Time.deltaTime;
                    if (vo.runTime > BicycleVO.Change_Time)
                    {

                        if (curPlayer != vo.ID)
                        {
                            ChangeFocus(vo.ID);
                        }


                        vo.runTime = 0;
                        vo.isAppear = false;
                    }
                }
                else
                {
                    vo.runTime = 0;
                }

            }
            else
            {
                vo.runTime = 0;
                vo.isAppear = false;
            }
        }

        // Counts standstill time for the followed rider; after 3 s the +2 below triggers a switch
        // and the timer restarts.
        if (bicycleVOList[curPlayer].Speed <= 0)
        {
            stopTime += Time.deltaTime;
        }
        else
        {
            stopTime = 0;
        }
        if (stopTime >= Stop_Long_Time)
        {
            stopTime = 0;
            ifNotZero += 2;
        }

        // Triggers on right mouse release, 20 s without a focus change, or a long standstill.
        if (Input.GetMouseButtonUp(1) || (Time.time - timeCal) > nextPlayerTime || ifNotZero > 1)
        {
            int nextPlayer = curPlayer + 1;
            // Tries each rider once in round-robin order after the current one, ending with the
            // current one, and takes the first with positive scaleSpeed: with 4 riders and
            // curPlayer 2 it checks 3, 0, 1, 2. If none qualifies, focus and timer stay, so the
            // check repeats next frame.
            for (int i = 0; i < bicycleVOList.Count; i++)
            {
                if (nextPlayer >= bicycleVOList.Count)
                {
                    nextPlayer = 0;
                }
                BicycleVO vo = bicycleVOList[nextPlayer];
                if (vo.scaleSpeed > 0)
                {
                    curPlayer = nextPlayer;
                    ChangeFocus(curPlayer);
                    break;
                }
                nextPlayer++;
            }
        }


    }

    void IfPressKey()
    {
    }

    /// <summary>
    /// Application.Quit is ignored in the Unity Editor and only closes a built player.
    /// </summary>
    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Closes the UDP listener opened in Start when the application exits.
    /// </summary>
    void OnApplicationQuit()
    {
        UDPManager.GetInstance().UDPClose();
    }
}

class BicycleDistanceCompare : IComparer<BicycleVO>
{
    /// <summary>
    /// Compares B to A so larger distances sort first: 5, 9, 2 becomes 9, 5, 2.
    /// </summary>
    public int Compare(BicycleVO A, BicycleVO B)
    {
        return B.distance.CompareTo(A.distance);//-1表示正序；1表示倒序。例如1,2,3表示正序；3,2,1表示反序。
    }
}
