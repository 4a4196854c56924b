/*
 * Runs riders along jittered copies of one looping DOTween path without any network input, their
 * speed evolving only from each BicycleVO's own settings. Start goes full screen and builds the
 * tweens; Update advances speed, animation and tween rate every frame and steps curPlayer every 10
 * s.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Main2 : MonoBehaviour {
    [Header("自行车选手")]
    public List<GameObject> bicycleList = new List<GameObject>();
    public DOTweenPath prePath;
    List<BicycleVO> bicycleVOList = new List<BicycleVO>();
    public float durTime = 1200;

    private float nextPlayerTime = 10f;
    private float timeCal;
    private int curPlayer;

    // Use this for initialization
    void Start () {

        Util_Tool.FullScreen();
        Vector3[] wps = prePath.wps.ToArray();

        for (int i = 0; i < bicycleList.Count; i++)
        {
            bicycleList[i].GetComponentInChildren<Text>().text = "Player " + (i+1);

            Vector3[] tempWps = (Vector3[])wps.Clone();
            for (int j = 0; j < tempWps.Length; j++)
            {
                Vector3 tempVec = tempWps[j];
                // Each rider's waypoints are a clone moved 1.2 per index along x with random z
                // jitter of −2 to 2, leaving prePath's list untouched.
                tempVec = new Vector3(tempVec.x + i*1.2f, tempVec.y, tempVec.z + Random.Range(-2, 2f));
                tempWps[j] = tempVec;
            }

            BicycleVO vo = new BicycleVO();
            var tweener = bicycleList[i].transform.DOPath(tempWps, durTime, prePath.pathType).SetLookAt(0.0f).SetEase(Ease.Linear).SetOptions(true, AxisConstraint.None, AxisConstraint.None).SetAutoKill(false).SetLoops(-1);
            tweener.ForceInit();
            vo.pathTweener = tweener;
            vo.animator = bicycleList[i].GetComponent<Animator>();
            bicycleVOList.Add(vo);
        }

        timeCal = Time.time;

    }
	
	// Update is called once per frame
	void Update () {

        for (int i = 0; i < bicycleVOList.Count; i++)
        {
            BicycleVO vo = bicycleVOList[i];

            // Speed grows by addSpeed only while below maxSpeed, then gets decScaleSpeed added
            // while positive and is clamped at 0; that value drives both animator speed and path
            // rate.
            if (vo.Speed < vo.maxSpeed)
            {
                vo.Speed += vo.addSpeed;
            }
            if(vo.Speed > 0)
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

            vo.pathTweener.timeScale = vo.Speed;
        }

        // Every 10 s curPlayer advances, wrapping to 0 after the last rider.
        if ((Time.time - timeCal) > nextPlayerTime)
        {
            timeCal = Time.time;
            curPlayer++;
            if (curPlayer >= bicycleList.Count)
            {
                curPlayer = 0;
            }
        }
    }
}
