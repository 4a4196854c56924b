/*
 * Animates riders along per-rider copies of one DOTween path, with a row of clickable head icons
 * that pick which rider the camera follows. Start builds each rider's looping path tween,
 * BicycleVO and head button, then selects rider 0; ChangeHead reparents the camera and highlights
 * the chosen head. Update turns each queued UDP packet into a name and speed for the matching
 * rider and derives tween and animator speed from it. It moves to the next rider on right click or
 * after 120 s.
 */
using DG.Tweening;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Main1 : MonoBehaviour {
    public GameObject headPreb;
    public GameObject headGroup;
    public Camera curCamera;
    [Header("自行车选手")]
    public List<GameObject> bicycleList = new List<GameObject>();

    public DOTweenPath prePath;
    public List<Sprite> headSpriteList;
                  
    /// <summary>
    /// Seconds for one pass of a path at time scale 1; the tween's timeScale, set from Speed,
    /// multiplies this rate.
    /// </summary>
    public float durTime = 1200;
                                           
    private float nextPlayerTime = 120f;
    private float timeCal;
    private int curPlayer;
                  
    /// <summary>
    /// Camera offset 2 up and 2.5 behind the followed rider, in its local space.
    /// </summary>
    private Vector3 cameraPosition = new Vector3(0, 2, -2.5f);
    List<Outline> headOutLineList = new List<Outline>();
    List<GameObject> headList = new List<GameObject>();
    /// <summary>
    /// Resting anchored Y of every head icon; the selected head sits 10 below it.
    /// </summary>
    private float headOrgY = 100f;

    List<BicycleVO> bicycleVOList = new List<BicycleVO>();
    Dictionary<int, BicycleVO> bicycleVODirc = new Dictionary<int, BicycleVO>();

    public List<Text> playerHeadTxtList = new List<Text>();
    public List<Text> upNameTxtList = new List<Text>();
    private int UDPPort;

    private void Awake()
    {
        UDPPort = int.Parse(XMLManager.UDPPort);
    }
    // Use this for initialization
    void Start () {

        UDPManager.GetInstance().StartConnect(UDPPort);
        Vector3[] wps = prePath.wps.ToArray();

        int i;
        // Row layout: tempWidth is the width of all heads with gaps between them, e.g. 3 heads 100
        // wide give 3×124−24 = 348, startPosX 174, and head x at −74, 50 and 174.
        float space = 24f;
        float width = headPreb.GetComponent<RectTransform>().sizeDelta.x;
        float tempWidth = bicycleList.Count * (width + space) - space;
        float startPosX = tempWidth / 2;

        for (i = 0; i < bicycleList.Count; i++)
        {
            string playerStr = "玩家 " + (i+1);
            Text tempText = bicycleList[i].GetComponentInChildren<Text>();
            tempText.text = playerStr;
            playerHeadTxtList.Add(tempText);

            // A clone per rider leaves prePath's waypoints unchanged while giving each rider its
            // own lane: x shifted by −18 plus 3 per rider index, then x and z jittered by a random
            // −2 to 2.
            Vector3[] tempWps = (Vector3[])wps.Clone(); 
            for (int j = 0; j < tempWps.Length; j++)
            {
                Vector3 tempVec = tempWps[j];
                tempVec.x -= 18f;
                tempVec = new Vector3(tempVec.x + i*3+Random.Range(-2, 2f), tempVec.y, tempVec.z + Random.Range(-2, 2f));
                tempWps[j] = tempVec;
            }

            BicycleVO vo = new BicycleVO();
            // Loops forever and is never auto-killed, so the tweener stays usable; ForceInit
            // readies it before Update sets its timeScale, and SetLookAt orients the rider along
            // the path.
            var tweener = bicycleList[i].transform.DOPath(tempWps, durTime, prePath.pathType).SetLookAt(0.0f).SetEase(Ease.Linear).SetOptions(true, AxisConstraint.None, AxisConstraint.None).SetAutoKill(false).SetLoops(-1);
            tweener.ForceInit();
            vo.ID = i;
            vo.pathTweener = tweener;
            vo.animator = bicycleList[i].GetComponent<Animator>();
            bicycleVOList.Add(vo);
            bicycleVODirc.Add(vo.ID, vo);

            GameObject tempHead = Instantiate(headPreb, headGroup.transform);
            Vector2 tempV = tempHead.GetComponent<RectTransform>().anchoredPosition;
            tempV.y = headOrgY;
            tempV.x = -startPosX + i * space + i * width + width;
            tempHead.GetComponent<RectTransform>().anchoredPosition = tempV;

            // The head's name holds its rider index, which the click handler parses back to choose
            // that rider, so renaming the object would change what a click selects.
            tempHead.name = i + string.Empty;
            Button tempBtn = tempHead.GetComponent<Button>();
            tempBtn.onClick.AddListener(delegate ()
            {
                ChangeHead(int.Parse(tempHead.name));                
            });


            Text nameText = tempHead.transform.Find("name").GetComponent<Text>();
            nameText.text = playerStr;
            upNameTxtList.Add(nameText);
            headOutLineList.Add(tempHead.GetComponent<Outline>());
            // headSpriteList needs at least one sprite per rider, or this indexing throws.
            tempHead.GetComponent<Image>().sprite = headSpriteList[i];
            headList.Add(tempHead);


 
        }

        ChangeHead(curPlayer);
    }

    /// <summary>
    /// Wraps an index at or past the count to 0, restarts the 120 s timer and parents the camera to
    /// the rider. It then resets every head to its rest height and scale 1 before lowering the
    /// chosen one by 10, scaling it to 1.2 and showing only its outline.
    /// </summary>
    void ChangeHead(int PlayerID)
    {
        if (PlayerID >= bicycleList.Count)
        {
            PlayerID = 0;
        }
        curPlayer = PlayerID;

        timeCal = Time.time;

        curCamera.transform.parent = bicycleList[curPlayer].transform;
        curCamera.transform.localPosition = cameraPosition;

        curCamera.transform.localRotation = Quaternion.identity;


        for (int i = 0; i < headOutLineList.Count; i++)
        {
            headOutLineList[i].enabled = false;
        }
        headOutLineList[curPlayer].enabled = true;


        RectTransform rect;
        Vector2 vec2;
        Vector3 vec3 = new Vector3(1, 1, 1);
        for (int i = 0; i < headList.Count; i++)
        {
            GameObject point = headList[i];
            rect = point.GetComponent<RectTransform>();
            vec2 = rect.anchoredPosition;
            vec2.y = headOrgY;
            rect.anchoredPosition = vec2;            
            rect.localScale = vec3;
        }



        rect = headList[PlayerID].GetComponent<RectTransform>();

        vec2 = rect.anchoredPosition;
        vec2.y = headOrgY - 10;
        rect.anchoredPosition = vec2;
        Vector3 vec = new Vector3(1.2f, 1.2f, 1f);
        rect.localScale = vec;
    }
    // Update is called once per frame
    void Update () {

        // Every queued message is parsed this frame, oldest first; a bad one is skipped.
        while (UDPManager.GetInstance().dataQueue.Count > 0)
        {
            string str = UDPManager.GetInstance().dataQueue.Dequeue().ToString();
            if (str != null && str != string.Empty)
            {
                try
                {
                    BicycleJSONDataVO vo = JsonUtility.FromJson<BicycleJSONDataVO>(str);
                    // The whole userName becomes the name, without splitting; an unknown ID throws
                    // in the lookup and the packet is skipped.
                    bicycleVODirc[vo.ID].playerName = vo.userName;
                    // Received speed is used as-is and drives both animator speed and tween time
                    // scale below.
                    bicycleVODirc[vo.ID].Speed = vo.speed;
                    bicycleVODirc[vo.ID].activeFlag = true;
                }
                catch (System.Exception e)
                {

                }
            }
        }


        for (int i = 0; i < bicycleVOList.Count; i++)
        {
            BicycleVO vo = bicycleVOList[i];
            vo.addSpeed = 0;
            if (vo.Speed < vo.maxSpeed)
            {
                vo.Speed += vo.addSpeed;
            }
            // Positive speed gets decScaleSpeed added every frame; zero or below is clamped to 0.
            if (vo.Speed > 0)
            {
                vo.Speed += vo.decScaleSpeed;
            }
            else
            {
                vo.Speed = 0;
            }
            if (vo.animator)
            {
                vo.animator.speed = vo.Speed;
            }
            // Once a name arrives it replaces the default player label both on the rider and on
            // its head icon.
            if (vo.playerName !=null && vo.playerName!=string.Empty)
            {
                playerHeadTxtList[i].text = vo.playerName;
                upNameTxtList[i].text = vo.playerName;
            }
            vo.pathTweener.timeScale = vo.Speed;
        }

        // Right click or 120 s without a change moves to the next rider; ChangeHead wraps past the
        // last one back to 0.
        if (Input.GetMouseButtonUp(1) || (Time.time - timeCal) > nextPlayerTime)
        {
            curPlayer++;
            ChangeHead(curPlayer);
        }
    }

    void OnApplicationQuit()
    {
        UDPManager.GetInstance().UDPClose();
    }
}
