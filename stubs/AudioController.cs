// Stand-in for the audio add-on: there is no sound device here, so a clip's name is written to the log.
using UnityEngine;

public static class AudioController
{
    public static void Play(string audioID) => Debug.Log("sound: " + audioID);
}
