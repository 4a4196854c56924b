using DG.Tweening;
using UnityEngine;

/// <summary>
/// One rider's state. Speed is in km/h; setting it also sets scaleSpeed, the path and animation
/// speed, to Speed * speedBelt.
/// </summary>
public class BicycleVO
{
    // scaleSpeed per km/h; distance counts scaleSpeed / speedBelt per second
    public static float speedBelt = 0.1f;
    // Seconds a newly appeared rider must ride before it takes the camera
    public static float Change_Time = 3f;

    public int ID;
    public string machineName;
    public string playerName;
    public float forceLeft;
    public float forceRight;
    public int steps;
    public float calories;
    public bool activeFlag;
    public int rank;
    public float distance;
    public bool isAppear;
    public float runTime;

    public float scaleSpeed;
    // Added to scaleSpeed (Main) or Speed (Main1, Main2) each frame while positive
    public float decScaleSpeed = -0.001f;
    // Main2's riders speed up by addSpeed each frame until maxSpeed
    public float addSpeed = 0.05f;
    public float maxSpeed = 15f;

    public DOTweenPath tweenPath;
    public Tween tween;
    public Tweener pathTweener;
    public Animator animator;
    public Transform body;

    private float speed;
    public float Speed
    {
        get
        {
            return speed;
        }
        set
        {
            speed = value;
            scaleSpeed = speed * speedBelt;
        }
    }
}
