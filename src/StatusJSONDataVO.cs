/*
 * Fields JsonUtility fills from a status packet; Main quits when GameState is the text "0".
 */
using UnityEngine;


[System.Serializable]
public class StatusJSONDataVO
{
    public string MsgID;
    public string GameState;

}
