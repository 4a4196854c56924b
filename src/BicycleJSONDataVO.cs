using UnityEngine;


/// <summary>
/// Ride message (MsgID "1") from one bike; userName carries "machine,player".
/// </summary>
[System.Serializable]
public class BicycleJSONDataVO
{
    public string MsgID;
    public int ID;
    public string userName;
    public float speed;
    public float forceLeft;
    public float forceRight;
    public int steps;
    public float calories;
}
