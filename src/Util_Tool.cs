/*
 * Switches the game to full-screen mode through Unity's Screen class.
 */
using UnityEngine;

public class Util_Tool
{
    public static void FullScreen()
    {
        Screen.fullScreen = true;
    }
}
