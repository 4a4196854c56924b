/*
 * Wraps five named child Text elements of one info panel behind write-only properties that format
 * rank, name, speed, distance and calories for display.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfo {


    Text nameTxt;
    Text rankTxt;
    Text speedTxt;
    Text distanceTxt;
    Text calorieTxt;

    /// <summary>
    /// Looks up children named rank, name, speed, distance and calorie directly under the given
    /// object; a missing one makes Find return null and GetComponent throw.
    /// </summary>
    public PlayerInfo(GameObject PlayerInfoGo)
    {
        rankTxt = PlayerInfoGo.transform.Find("rank").GetComponent<Text>();
        nameTxt = PlayerInfoGo.transform.Find("name").GetComponent<Text>();
        speedTxt = PlayerInfoGo.transform.Find("speed").GetComponent<Text>();
        distanceTxt = PlayerInfoGo.transform.Find("distance").GetComponent<Text>();
        calorieTxt = PlayerInfoGo.transform.Find("calorie").GetComponent<Text>();
    }

    public int Rank
    {
        set
        {
            // Shown with a leading space, e.g. 3 becomes " 3".
            rankTxt.text = " " + value + string.Empty;
        }
    }

    public string Name
    {
        set
        {
            nameTxt.text = value;
        }
    }

    public float Speed
    {
        set
        {
            // Two decimals then the unit, e.g. 12.345 gives "12.35km/h"; SpeedStr writes its text
            // unformatted.
            speedTxt.text = value.ToString("0.00")+"km/h";
        }
    }

    public string SpeedStr
    {
        set
        {
            speedTxt.text = value;
        }
    }

    public float ForceLeft
    {
        set
        {
            
        }
    }

    public float ForceRight
    {
        set
        {

        }
    }

    public string DistanceTxt
    {
        set
        {
            distanceTxt.text = value;
        }
    }

    public string CalorieTxt
    {
        set
        {
            calorieTxt.text = value;
        }
    }
}
