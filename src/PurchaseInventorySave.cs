/*
 * Keeps a key-value store of ints and strings in static dictionaries and writes it to
 * Inventory.bin under persistentDataPath with a protobuf serializer. Init must run before use. It
 * sets the path, loads once, grants ship 0 and trail 0, and registers a new instance as the
 * FlippflyCore save system. Every SetInt and SetString rewrites the whole file at once. The
 * explicit interface members pass calls to the static methods.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
using FlippflyCore.Save;

public class PurchaseInventorySave : FlippflyCore.Save.SaveInterface
{
	public struct SaveIntPair
	{
		public string key;
		public int value;
	}
	
	public struct SaveStringPair
	{
		public string key;
		public string value;
	}
	
	/// <summary>
	/// Stored under "gameversion" when Load finds no data.
	/// </summary>
	static private int globalSaveVersion = 1;
	static private bool initialized = false;
	static private string saveFileLocation;
	private const string SAVE_FILE_NAME = "Inventory.bin";
	
	static private Dictionary<string, int> intValues = new Dictionary<string, int>();
	static private Dictionary<string, string> stringValues = new Dictionary<string, string>();
	
	static private Dictionary<string,int> intTutorialValues = new Dictionary<string, int>();
	static private Dictionary<string, string> stringTutorialValues = new Dictionary<string, string>();
	
	static private bool dirty = false;

	static private float saveRate = 0.5f;
	static private float lastSave;
	
	/// <summary>
	/// Deletes the file and clears initialized, so Init builds empty dictionaries, writes a new
	/// file with the version key and grants the first ship and trail again.
	/// </summary>
	public static void DebugReset()
	{
		saveFileLocation = Application.persistentDataPath + "/" + SAVE_FILE_NAME;
		if (File.Exists(saveFileLocation))
		{
			File.Delete(saveFileLocation);
		}

		initialized = false;
		Init();
		
		Debug.Log("Purchase/Collectible inventory reset!");
	}

	
	static public void Init()
	{
		saveFileLocation = Application.persistentDataPath + "/" + SAVE_FILE_NAME;
		
		// The load and the starting grants happen once; later calls only refresh the path and
		// register another instance.
		if (initialized == false)
		{
            intValues = new Dictionary<string, int>();
            stringValues = new Dictionary<string, string>(); 

            Load();
			PurchaseShip(0); //Give the player the first ship
			PurchaseTrail(0); //Give the player the first trail
		}

        FlippflyCore.Save.SaveInterfaceManager.SetSaveSystem(new PurchaseInventorySave());
		
	}
	
	/// <summary>
	/// Each call serializes all entries and writes the file at once.
	/// </summary>
	static public void SetString(string key, string value)
	{
		stringValues[key] = value;
		dirty = true;
		Save();
	}
	
	static public string GetString(string key, string defaultVal = null)
	{
		string retString = defaultVal;
		// TryGetValue puts null into retString when the key is missing, so the default is assigned
		// again here.
		if (!stringValues.TryGetValue(key, out retString))
		{
			retString = defaultVal;
		}
		return retString;
	}
	
	static public void SetInt(string key, int val, bool doSave = true)
	{
		intValues[key] = val;
		dirty = true;
		Save();
	}

	static public int GetInt(string key, int defaultVal)
	{
		int retVal = defaultVal;
		if (intValues.TryGetValue(key, out retVal))
		{
			return retVal;
		}
		return defaultVal;
	}
	
	static public void SetDirty()
	{
		dirty = true;
	}

	/// <summary>
	/// A missing key leaves tempValue at 0, so the call returns true with retValue set to 0. It
	/// returns false only when the stored value is -99999.
	/// </summary>
	static public bool TryGetInt(string key, ref int retValue)
	{
		int tempValue = 0;
		if (intValues.TryGetValue(key, out tempValue))
		{
			retValue = tempValue;
		}
		if (tempValue != -99999)
		{
			retValue = tempValue;
			return true;
		}
		return false;
	}

	static private void Load()
	{
        PurchaseInventory saveData = new PurchaseInventory();

        byte[] allBytes = null;

		if (File.Exists(saveFileLocation))
		{
            Debug.Log("Save file found!");
			allBytes = File.ReadAllBytes(saveFileLocation);
		}
		else
		{
            Debug.Log("No save file found, returning fresh save data");
		}
		
		// A missing or zero-length file takes the else branch. That branch writes the version key,
		// and SetInt saves, which creates the file.
		if (allBytes != null  &&  allBytes.Length > 0)
		{
			//Deserialize
			MemoryStream reader = new MemoryStream(allBytes);
			reader.SetLength(allBytes.Length);

			ProtoBuf.Meta.TypeModel model = new PurchaseInventorySerializer();
			
			try
			{
				// On failure the warning is logged and loading goes on with whatever saveData
				// holds.
				model.Deserialize(reader, (object)saveData, typeof(PurchaseInventory));
			}
			catch (System.Exception e)
			{
				Debug.LogWarning("Deserialize Exception when reading " + saveFileLocation + "!! " + e.ToString());
				reader.Close();
			}
			
			reader.Close();
			
			// Loaded dictionaries replace the ones Init created; a null dictionary keeps the empty
			// one.
			if (saveData.intValues != null)
			{
				intValues = saveData.intValues;
			}
			if (saveData.stringValues != null)
			{
				stringValues = saveData.stringValues;
			}
			Debug.Log ("Successfully loaded. Save game entries: " + intValues.Count + stringValues.Count);
		}
		else
		{
			SetInt("gameversion", globalSaveVersion);
		}
		
		initialized = true;
	}

	static public void Save()
	{
		//Setup data		
		PurchaseInventory saveData = new PurchaseInventory();
		
		// Writes into saveData.intValues and saveData.stringValues directly, so a new
		// PurchaseInventory must already contain both dictionaries.
		foreach (string intVal in intValues.Keys)
		{
			saveData.intValues[intVal] = intValues[intVal];
		}
		
		foreach (string intVal in stringValues.Keys)
		{
			saveData.stringValues[intVal] = stringValues[intVal];
		}
		
		//Serialize
		try
		{
			MemoryStream writer = new MemoryStream();
			ProtoBuf.Meta.TypeModel model = new PurchaseInventorySerializer();
			model.Serialize(writer, saveData);
			
			// Trims the stream to the bytes written before copying them out.
			writer.SetLength(writer.Position);
			
			byte[] buffer = writer.ToArray();			
			
			if (buffer != null)
			{
				File.WriteAllBytes(saveFileLocation, buffer);
			}
			else
			{
				Debug.LogError("save buffer was empty!");
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogError("DoSaveLocal Exception: " + ex.Message);
		}
		
		lastSave = Time.time;
		dirty = false;
	}
	
	static private void OnSaveComplete(string filename)
	{
		
		if (Debug.isDebugBuild)
		{
			Debug.Log("Save complete " + filename);
		}
	}

	
	/// <summary>
	/// Ownership is the value 1 under "F2PShip_" plus the index, so ship 3 uses "F2PShip_3"; a
	/// missing key counts as not owned.
	/// </summary>
	static public bool PlayerOwnsShip(int index)
	{
		int ownsShip = GetInt("F2PShip_" + index, 0);
		return ownsShip == 1;
	}
	
	static public void PurchaseShip(int index)
	{
		SetInt("F2PShip_" + index, 1);
	}

	
	static public bool PlayerOwnsTrail(int index)
	{
		int ownsTrail = GetInt("F2PTrail_" + index, 0);
		return ownsTrail == 1;
	}
	
	static public void PurchaseTrail(int index)
	{
		SetInt("F2PTrail_" + index, 1);
	}
	
	/// <summary>
	/// Counts owned ships and trails in the item library; decals are not counted.
	/// </summary>
	static public int NumberOfItemsOwned()
	{
		int sum = 0;
		foreach (PurchasableItemLibrary.ItemDefinition def in GameState.Instance().mItemLibrary.m_Items)
		{
			if (def.m_Type == PurchasableItemLibrary.ItemType.SHIP)
			{
				if (PurchaseInventorySave.PlayerOwnsShip(def.m_Index))
				{
                    ++sum;
                }
			}
			else if (def.m_Type == PurchasableItemLibrary.ItemType.TRAILS)
			{
                if (PurchaseInventorySave.PlayerOwnsTrail(def.m_Index))
				{
                    ++sum;
                }
			}
		}
        return sum;
	}
	
	static public void DebugPrintValues()
	{
		Debug.Log("int values: ");
		foreach (KeyValuePair<string, int> val in intValues)
		{
			Debug.Log(val.Key + ":" + val.Value);
		}
		
		Debug.Log("string vlaues: ");
		foreach (KeyValuePair<string, string> val in stringValues)
		{
			Debug.Log(val.Key + ":" + val.Value);
		}
	}

    /// <summary>
    /// These forward to the static methods for callers that go through SaveInterfaceManager.
    /// </summary>
    void FlippflyCore.Save.SaveInterface.SetString(string key, string value)
    {
        PurchaseInventorySave.SetString(key, value);
    }

    string FlippflyCore.Save.SaveInterface.GetString(string key, string defaultVal)
    {
        return PurchaseInventorySave.GetString(key, defaultVal);
    }

    void FlippflyCore.Save.SaveInterface.SetInt(string key, int val, bool doSave)
    {
        PurchaseInventorySave.SetInt(key, val, doSave);
    }

    int FlippflyCore.Save.SaveInterface.GetInt(string key, int defaultVal)
    {
        return PurchaseInventorySave.GetInt(key, defaultVal);
    }
}
