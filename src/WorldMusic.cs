/*
 * Serializable set of audio clips for a world's music phases and its end one-shots.
 */
using UnityEngine;

[System.Serializable]
public class WorldMusic  {
    public AudioClip LevelMusicStart;
    public AudioClip LevelMusicLoop;
    public AudioClip LevelMusicEnd;
    public AudioClip LevelEndFinishOneShot;
    public AudioClip LevelEndDeathOneShot;
    public AudioClip[] WorldBricks;    
}
