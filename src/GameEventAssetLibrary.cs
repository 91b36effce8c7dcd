/*
 * Holds inspector-filled tables that map string ids to prefabs, audio clips, music clips and
 * materials, plus a table pairing materials with water-clipped replacements. Every lookup is a
 * linear scan from the start of its array, so with duplicate ids the first entry wins, and a miss
 * returns null or -1.
 */
using UnityEngine;

using ThinksquirrelSoftware.Utilities;

public class GameEventAssetLibrary : MonoBehaviour {

	public SpawnableRef[] mSpawnables;
	public AudioRef[] mAudioClips;
	public AudioRef[] mMusicClips;
	public MaterialRefSerialized[] mMaterials;
    public MaterialReplacement[] mWaterMaterialReplacements;

	public GameObject FindGameObject(string id) {
		foreach(SpawnableRef t in mSpawnables) {
			if(t.id == id) {
				return t.prefab;
			}
		}
		return null;
	}

    /// <summary>
    /// Returns the position in mSpawnables of the first entry with this id, or -1 when none
    /// matches; the index refers to the same array FindGameObject scans.
    /// </summary>
    public int FindGameObjectIndex(string id)
    {
        for (int q = 0; q < mSpawnables.Length; ++q)
            if (mSpawnables[q].id == id)
                return q;
        return -1;
    }

    public AudioClip FindAudioClip(string id) {
		foreach(AudioRef c in mAudioClips) {
			if(c.id == id) {
				return c.audioClip;
			}
		}
		return null;
    }

    public AudioClip FindMusicClip(string id)
    {
		// Unlike the other id scans, this one skips null slots in the array.
		for(int i = 0; i < mMusicClips.Length; ++i) {
			AudioRef c = mMusicClips[i];
			if(c != null && c.id == id) {
				return c.audioClip;
			}
		}
		return null;
	}

	public Material FindMaterial(string id) {
		foreach(MaterialRefSerialized t in mMaterials) {
			if(t.id == id) {
				return t.material;
			}
		}
		return null;
	}

	public MaterialRefSerialized FindMaterialRef(string id) {
		foreach(MaterialRefSerialized t in mMaterials) {
			if(t.id == id) {
				return t;
			}
		}
		return null;
	}

    public Material FindWaterClippedMaterial(Material original)
    {
        for (int i = 0; i < mWaterMaterialReplacements.Length; ++i)
        {
            if (mWaterMaterialReplacements[i].original == original)
            {
                return mWaterMaterialReplacements[i].replacement;
            }
        }

        return null;
    }
}
