/*
 * Holds the music and sound-effect volumes as fractions from 0 to 1.
 */
using UnityEngine;

public class GameOptions
{
	public float mMusicVolume;
	public float mSfXVolume;

}
