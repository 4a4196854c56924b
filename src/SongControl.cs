/*
 * Plays a list of clips as looping AudioSources added to this object and toggles them between
 * playing and paused, showing one of two buttons for the current state. Start creates one source
 * per clip and starts them all. SwapSongState flips between SongPause and SongPlay using the
 * static ifPlaySong flag, which other classes can also read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SongControl : MonoBehaviour {


    [Header("[播放音乐按钮]")]
    public Button playMusicBtn;
    [Header("[关闭音乐按钮]")]
    public Button stopMusicBtn;
    [Header("[需要控制的声音]")]
    public List<AudioClip> audioClipList = new List<AudioClip>();

    List<AudioSource> audioSourceList = new List<AudioSource>();

    public static bool ifPlaySong = true;

    // Use this for initialization
    void Start () {
        foreach (AudioClip clip in audioClipList)
        {
            // Each clip gets its own looping source, so all clips play together.
            AudioSource newSong = this.gameObject.AddComponent<AudioSource>();
            newSong.clip = clip;
            newSong.loop = true;
            audioSourceList.Add(newSong);
        }

        SongPlay();
    }

    /// <summary>
    /// 播放声音
    /// </summary>
    public void SongPlay()
    {
        foreach (AudioSource point in audioSourceList)
        {
            // Volume is reset to full on every play.
            point.volume = 1;
            point.Play();
        }

        ifPlaySong = true;

        playMusicBtn.gameObject.SetActive(true);
        stopMusicBtn.gameObject.SetActive(false);

    }

    /// <summary>
    /// 停止声音
    /// </summary>
    public void SongStop()
    {
        foreach (AudioSource point in audioSourceList)
        {
            point.Stop();
        }
        ifPlaySong = false;
    }

    /// <summary>
    /// 暂停声音
    /// </summary>
    public void SongPause()
    {
        foreach (AudioSource point in audioSourceList)
        {
            point.Pause();
        }
        ifPlaySong = false;
    }

    /// <summary>
    /// While playing, pauses everything and shows the stop button; otherwise plays and shows the
    /// play button. SongStop and SongPause alone leave the buttons as they are.
    /// </summary>
    public void SwapSongState()
    {
        if (ifPlaySong)
        {
            SongPause();

            playMusicBtn.gameObject.SetActive(false);
            stopMusicBtn.gameObject.SetActive(true);
        }
        else
        {
            SongPlay();
            playMusicBtn.gameObject.SetActive(true);
            stopMusicBtn.gameObject.SetActive(false);
        }

    }
}
