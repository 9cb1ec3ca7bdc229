// Stand-in for the Wwise sound engine (global AkSoundEngine), a sound device: it keeps what was
// posted and stopped, for the host to print.
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public static readonly List<KeyValuePair<uint, GameObject>> posted = new List<KeyValuePair<uint, GameObject>>();
    public static readonly List<GameObject> stopped = new List<GameObject>();

    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID)
    {
        posted.Add(new KeyValuePair<uint, GameObject>(in_eventID, in_gameObjectID));
        return (uint)posted.Count;
    }

    public static void StopAll(GameObject in_gameObjectID) => stopped.Add(in_gameObjectID);
}
