/*
 * Holds the music and sound-effect volume settings as public fields.
 */
using System.Xml.Schema;
using System.Xml.Serialization;


public class GameOptions
{
	public float		mMusicVolume;
	public float		mSfXVolume;
}
