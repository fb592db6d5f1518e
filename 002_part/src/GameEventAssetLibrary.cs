/*
 * Maps string ids to prefabs and audio clips set in the Unity inspector. Each lookup scans its
 * array in order and returns the first entry whose id matches exactly. If no entry matches, such
 * as for an unknown id, it returns null.
 */
using System;
using UnityEngine;

[Serializable]
public class SpawnableRef
{
    public String id;
    public GameObject prefab;
}

[Serializable]
public class AudioRef
{
    public String id;
    public AudioClip audioClip;
}

public class GameEventAssetLibrary : MonoBehaviour
{
    public SpawnableRef[] mSpawnables;
    public AudioRef[] mAudioClips;

    public GameObject FindGameObject(string id)
    {
        foreach (SpawnableRef sr in mSpawnables)
        {
            if (sr.id == id)
            {
                return sr.prefab;
            }
        }
        return null;
    }

    public AudioClip FindAudioClip(string id)
    {
        foreach (AudioRef ar in mAudioClips)
        {
            if (ar.id == id)
            {
                return ar.audioClip;
            }
        }
        return null;
    }
}
