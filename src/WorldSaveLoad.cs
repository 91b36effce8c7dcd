/*
 * Saves world definitions to XML and loads them back, then prepares the loaded world for spawning.
 * Saving stamps the file version and writes through SaveXMLToUserWorldDir, which rotates backups
 * first. LoadFromFile reads the XML from disk or from Resources, parses it with ParseXMLFromStream
 * and, when fully loading, runs PostLoadWorldDef. The post-load methods follow one order: obtain
 * prefabs, resolve sky and ground materials, optionally merge static pattern objects into combined
 * templates, finalize prefabs, compute pattern metadata and set fullyLoaded. PostLoadWorldScene
 * takes prefabs from an OptimizedScene instead of building them, and
 * PostLoadWorldDef_OptimizingPass also strips the scene down to a given parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class WorldSaveLoad {

	/// <summary>
	/// Appends ".xml" to the combined path and stamps WORLD_FILE_VERSION before writing; returns
	/// false when the main path couldn't be opened and the data went to the alternate file.
	/// </summary>
	public static bool SaveToFile(string filenameNoExt, string Directory, WorldSaveData data)
	{
		string fullPath = Path.Combine(Directory, filenameNoExt);
		data.worldDef.worldDefVersion = WorldDefinition.WORLD_FILE_VERSION;
		return SaveXMLToUserWorldDir (data, fullPath + ".xml");
	}


	/// <summary>
	/// Stamps the version the same way as SaveToFile, then returns whatever Platform.SaveToCloud
	/// reports.
	/// </summary>
	private static bool SaveToSteamCloud(string filenameNoExt, WorldSaveData data)
	{		
		data.worldDef.worldDefVersion = WorldDefinition.WORLD_FILE_VERSION;
		
		return Platform.SaveToCloud(filenameNoExt, data);
	}


	/// <summary>
	/// Returns null when the file or resource is missing, the resource isn't a TextAsset, or the
	/// XML fails to parse. With fullyLoad false the parsed data comes back without
	/// PostLoadWorldDef, so no prefabs are built and fullyLoaded is not set here.
	/// </summary>
	public static WorldSaveData LoadFromFile(string filename, bool editorMode, string directory, bool fullyLoad = true) {
		
		Stream stream = null;
		WorldSaveData save = null;
		
		// In the editor, or when directory contains the user world dir, the file is read from disk
		// as directory/filename.xml; otherwise it is loaded from Resources under "Worlds/" with no
		// extension, and directory only appears in the error message.
		if (Application.isEditor || directory.Contains(GameState.USER_DEFAULT_WORLD_DIR)) {
			string fullPath = Path.Combine(directory, filename+".xml");
			if(File.Exists(fullPath))
			{
				stream = File.OpenRead (fullPath);
			}
			else
			{
				//We do not want to load the default world when erroring. Return null instead
				Debug.LogError ("Couldn't find world file: " + fullPath);
				return null;
			}
		}
		else
		{
			Debug.Log(filename);
			Debug.Log("Loading resource...");
			UnityEngine.Object loadRes = Resources.Load("Worlds/"+filename);
			if(!loadRes)
			{
				Debug.LogError ("Couldn't load resource: " + filename + " (directory: "+directory+")");
				return null;
			}
			// The asset must be exactly a TextAsset; its bytes are wrapped in a MemoryStream so
			// both sources go through the same parser.
			if(loadRes.GetType() != typeof(TextAsset))
			{
				Debug.LogError ("Problem loading world file because asset was wrong type: " + loadRes.GetType());
				return null;
			}
			stream = new MemoryStream(((TextAsset)loadRes).bytes);
		}
		if (stream != null) {
			save = ParseXMLFromStream(stream);
			// The stream is closed before post-load work, which can be slow and never reads it
			// again.
			stream.Close();

			if(save != null && fullyLoad)
			{
				if(Debug.isDebugBuild)
					Debug.Log ("Successfully loaded and parsed " + filename);
				
				PostLoadWorldDef(save.worldDef, editorMode);
			}
			

			if(save == null)
			{
				Debug.LogError("Couldn't load xml: " + filename);
			}
		}
		else
		{
			Debug.LogError("Couldnt' load world: " + filename);
			
		}
		return save;
	}

	/// <summary>
	/// Takes prefabs from the scene's OptimizedScene instead of building them, matching
	/// spawnablePrefabs to ObjectDefinitions by index. Returns null without setting fullyLoaded if
	/// there is no OptimizedScene, no prefab array, or the counts differ; the materials are
	/// resolved before those checks.
	/// </summary>
	public static WorldDefinition PostLoadWorldScene(WorldDefinition world) {
		float startTime = Time.realtimeSinceStartup;
		OptimizedScene optScene = UnityEngine.Object.FindObjectOfType<OptimizedScene>();
		if (!optScene) {
			Debug.LogWarning ("No Optimized Scene object found");
			return null;
		}

		PostLoadMaterialRef (world.skyMaterial);
		PostLoadMaterialRef (world.groundMaterial);

		if (optScene.spawnablePrefabs == null) {
			Debug.LogError("Scene data had no prefab links!");
			return null;
		}
		// Pairing is purely positional: 12 definitions need exactly 12 scene prefabs in the same
		// order.
		if (optScene.spawnablePrefabs.Length == world.ObjectDefinitions.Count) {
			for (int i = 0; i < world.ObjectDefinitions.Count; i++) {
				world.ObjectDefinitions[i].prefab = optScene.spawnablePrefabs[i];
			}
		} else {
			Debug.LogError("Scene prefabs count " + optScene.spawnablePrefabs.Length + " mismatched world: " + world.ObjectDefinitions.Count);
			return null;
		}

		// Dynamic flags, complexity and child links are read from the prefabs first;
		// FinalizeSpawnPrefabs then assigns class indices and radii, and metadata is computed
		// last.
		FinalizeObjectDefinitions_SceneLoading(world);
		FinalizeSpawnPrefabs (world);

		SpawnPatternUtils.CalculatePatternMetadata(world.patterns, world);
		world.fullyLoaded = true;

		float endTime = Time.realtimeSinceStartup;

		return world;
	}

	/// <summary>
	/// Same steps as PostLoadWorldDef, plus reparenting every definition's prefab under parent and
	/// then destroying every other active GameObject, so only parent and the world's templates
	/// remain. Every definition needs a prefab by then, since the reparenting loop reads
	/// prefab.transform without a check.
	/// </summary>
	public static void PostLoadWorldDef_OptimizingPass(WorldDefinition world, Transform parent, bool editorMode = false)
	{
		//Make sure we always have a default pattern
		if (world.patterns.mPatterns.Count == 0)
		{
			ChunkSpawnPattern defaultPattern = new ChunkSpawnPattern();
			world.patterns.mPatterns.Add (defaultPattern);
		}

		Debug.Log ("Loading world def " + world.worldName + " with editorMode=" + editorMode);


		//Create prefabs for spawnable objects
		for (int i = 0; i < world.ObjectDefinitions.Count; i++)
		{
			string id = world.ObjectDefinitions[i].id;
			// Only definitions with a non-empty id and no prefab yet get one built; a failed build
			// is only logged and loading continues.
			if (id != null && id != "" && world.ObjectDefinitions[i].prefab == null) {

				GameObject newPrefab = world.ConstructSpawnObjectPrefab(world.ObjectDefinitions[i], i, editorMode);
				if(!newPrefab)
				{
					Debug.LogError ("Couldn't spawn prefab for object index " + i + " name: " + world.ObjectDefinitions[i].id);
				}
			}
			
		}
		
		PostLoadMaterialRef (world.skyMaterial);
		PostLoadMaterialRef (world.groundMaterial);

		// Patterns are merged into combined templates only when no editor is present, so in the
		// editor the pattern lists stay unmodified.
		if (GameState.Instance ().editor == null) {
			OptimizeSpawnPatternObjs (world);
			
		}

		for (int i = 0; i < world.ObjectDefinitions.Count; i++)
		{
			world.ObjectDefinitions[i].prefab.transform.parent = parent;
			
		}

		foreach (GameObject obj in GameObject.FindObjectsOfType(typeof(GameObject)))
		{
			// Children of an object destroyed earlier in this loop compare equal to null
			// afterwards, so the null check skips them.
			if (obj != null && obj != parent.gameObject && (obj.transform.IsChildOf(parent) == false))
			{
				GameObject.DestroyImmediate(obj); // Refrain from calling DestroyImmediate anywhere but within editor scripts. It's dangerous.
			}
		}

		// Runs after the combining step so template definitions appended there also get their
		// classIdx and radius.
		FinalizeSpawnPrefabs (world);

		SpawnPatternUtils.CalculatePatternMetadata(world.patterns, world);
		world.fullyLoaded = true;
	}

	/// <summary>
	/// Order matters: prefabs must exist before OptimizeSpawnPatternObjs instantiates them, and
	/// FinalizeSpawnPrefabs must follow it so appended template definitions are indexed before
	/// CalculatePatternMetadata reads the patterns.
	/// </summary>
	public static void PostLoadWorldDef(WorldDefinition world, bool editorMode=false)
	{
		//Make sure we always have a default pattern
		if(world.patterns.mPatterns.Count == 0)
		{
			ChunkSpawnPattern defaultPattern = new ChunkSpawnPattern();
			world.patterns.mPatterns.Add (defaultPattern);
		}

		Debug.Log ("Loading world def " + world.worldName + " with editorMode=" + editorMode);

		//Create prefabs for spawnable objects
		for(int i = 0; i < world.ObjectDefinitions.Count; i++)
		{
			string id = world.ObjectDefinitions[i].id;
			if (id != null && id != "" && world.ObjectDefinitions[i].prefab == null)
            {
				GameObject newPrefab = world.ConstructSpawnObjectPrefab(world.ObjectDefinitions[i], i, editorMode);
				if(!newPrefab)
				{
					Debug.LogError ("Couldn't spawn prefab for object index " + i + " name: " + world.ObjectDefinitions[i].id);
				}
			}
			
		}
		
		PostLoadMaterialRef (world.skyMaterial);
		PostLoadMaterialRef (world.groundMaterial);

		if (GameState.Instance ().editor == null) {
			OptimizeSpawnPatternObjs (world);
			
		}

		FinalizeSpawnPrefabs (world);

		SpawnPatternUtils.CalculatePatternMetadata(world.patterns, world);
		world.fullyLoaded = true;
	}

	/// <summary>
	/// For each pattern, instantiates every static, combinable object at its grid position under
	/// one new template, removes those entries from the pattern and, if any were found, registers
	/// the template as a new definition placed first in the pattern. Example: a pattern with 5
	/// objects, 3 of them combinable, ends with 3 entries: the template plus the 2 others.
	/// </summary>
	private static void OptimizeSpawnPatternObjs(WorldDefinition worldDef) {
		List<GameObject> objsToCombine = new List<GameObject> (300);
		for (int i = 0; i < worldDef.patterns.mPatterns.Count; i++) {
			objsToCombine.Clear();
			ChunkSpawnPattern pattern = worldDef.patterns.mPatterns[i];
			GameObject combined = new GameObject("PatternCombinedTemplate_"+i);
			// The template root sits at the position of grid index 0, so each child keeps its
			// offset relative to the pattern's first cell.
			combined.transform.position = WorldEditor.GetWorldPosition(0, Vector3.zero);
			int size = pattern.spawnObjects.Count;
			for (int j = 0; j < size; j++) {
				int idx = pattern.spawnObjects[j].classIdx;
				// Entries whose classIdx is out of range are skipped and stay in the pattern.
				if (idx >= 0 && idx < worldDef.ObjectDefinitions.Count) {
					SpawnObjectInfo info = worldDef.ObjectDefinitions[idx];
					GameObject original = info.prefab;
					if (original && info.combineChildren && !info.isDynamic) {
						GameObject combinedObj = UnityEngine.Object.Instantiate(original) as GameObject;
						combinedObj.transform.position = WorldEditor.GetWorldPosition(pattern.spawnObjects[j].gridIdx, Vector3.zero)+worldDef.ObjectDefinitions[idx].offset.ToVector();
						objsToCombine.Add(combinedObj);
						// The disabled flag is how the removal pass below finds the combined
						// entries.
						pattern.spawnObjects[j].disabled = true;
						combinedObj.transform.parent = combined.transform;
					}
				}
			}
			// Removing back to front keeps the indices of entries not yet visited valid.
			for (int j = pattern.spawnObjects.Count - 1; j >= 0; j--) {
				if (pattern.spawnObjects[j].disabled) {
					pattern.spawnObjects.RemoveAt(j);
				}
			}
			if (objsToCombine.Count > 0) {
				float complexity = 2f;
				SpawnObjectInfo info = new SpawnObjectInfo();
				info.prefab = combined;
				info.bFullyConstructed = true;
				info.id = "PatternTemplate_"+i;
				info.complexity = complexity;
				info.isDynamic = false;
				// A failed combine only logs a warning; the template is still registered.
				if (!WorldDefinition.CombineObjectMeshes(combined, info, worldDef.groundIsWater)) {
					Debug.LogWarning("Couldn't combine meshes for pattern for some reason: " + i);
				}
				// enumIdx is the list count before Add, which is the new definition's index; with
				// 40 definitions the first template gets 40.
				int enumIdx = worldDef.ObjectDefinitions.Count;
				worldDef.ObjectDefinitions.Add(info);
				pattern.spawnObjects.Insert(0, new WorldObj(0, enumIdx));
				info.prefab.transform.position = WorldSpawnManager.RECYCLE_LOC;
				// A kinematic Rigidbody and a SpawnObjectScriptBase make the template spawnable
				// like other prefabs, with classIdx and complexity matching its new definition.
				Rigidbody rb = combined.AddComponent<Rigidbody>();
				rb.isKinematic = true;
				SpawnObjectScriptBase script = combined.AddComponent<SpawnObjectScriptBase>();
				script.SetupSpawnable();
				script.noWhizBySound = true;
				script.classIdx = enumIdx;
				script.complexity = complexity;
				if (enumIdx == -1) {
					Debug.LogWarning("Setting object index to -1 for "+info.id+". this will cause issues!");
				}
				// Templates are parked at x = -1000, spaced 1500 units along z by index, so index
				// 40 sits at z = 60000.
				combined.transform.position = new Vector3(-1000, 0, (enumIdx * 1500));
			} else {
				// Templates with nothing combined are discarded; Destroy needs play mode, so
				// DestroyImmediate is used otherwise.
				if (Application.isPlaying) {
					UnityEngine.Object.Destroy(combined);
				} else {
					UnityEngine.Object.DestroyImmediate(combined); // Refrain from calling DestroyImmediate anywhere but within editor scripts. It's dangerous.
				}
			}
		}
		// Set once after all patterns, whether or not any template was made.
		worldDef.hasBakedReflections = worldDef.groundIsWater;
	}

	/// <summary>
	/// Copies the dynamic flag and complexity from each prefab's script into its definition and
	/// links each child definition to its info and to the matching child spawnable's GameObject. A
	/// prefab missing the script stops the whole pass there, leaving later definitions unprocessed.
	/// </summary>
	private static void FinalizeObjectDefinitions_SceneLoading(WorldDefinition def) {
		for (int i = 0; i < def.ObjectDefinitions.Count; i++) {
			SpawnObjectInfo info = def.ObjectDefinitions[i];
			GameObject go = info.prefab;
			if (go) {
				SpawnObjectScriptBase script = info.prefab.GetComponent<SpawnObjectScriptBase> ();
				if (!script) {
					Debug.LogError("Spawnable didn't have SpawnObjectScriptBase attached!");
					return;
				}
				info.isDynamic = script.bIsDynamic;
				info.complexity = script.complexity;
				Transform objTf = go.transform;

				for (int j = 0; j < info.childrenSpawnInfos.Count; j++) {
					SpawnObjectChild child = info.childrenSpawnInfos[j];
					if (child == null) {
						Debug.LogWarning ("Couldn't find child " + j + "For object definition: " + info.id);
						continue;
					}

					// Children pair by position j, so childSpawnables must follow the order of
					// childrenSpawnInfos and hold at least as many entries.
					SpawnObjectScriptBase childScript = script.childSpawnables[j];
					if (!childScript) {
						Debug.LogWarning ("Child object didn't have a ScriptableObjectBase attached to it, can't finish initializing parent: " + script.name + " (child index: " + j + ")");
						continue;
					}

					SpawnObjectInfo childInfo;
					int childIdx;
					// Lookup is by child.id; on failure the child stays unlinked and only a
					// warning is logged.
					if (def.GetSpawnObjectInfo(child.id, out childInfo, out childIdx))
					{
						child.childLink = childInfo;
						child.localPrefabInstance = childScript.gameObject;
					}
					else
					{
						Debug.LogWarning("Couldn't find child link " + j + "For object definition: " + info.id);
					}
				}
			} else {
				Debug.Log("Couldn't find object prefab for "+def.ObjectDefinitions[i].id);
			}
		}
	}

	/// <summary>
	/// Gives each prefab's script its definition index as classIdx and a radius from its renderer
	/// bounds. Only in play mode with a GameState present does it also compute powerup scale, run
	/// template setup, advance particles and deactivate the template.
	/// </summary>
	private static void FinalizeSpawnPrefabs(WorldDefinition def) {
		bool isPlaying = GameState.Instance () && Application.isPlaying;
		
		if (isPlaying) {
			WorldSpawnManager.CalculatePowerupScale();			
		}
		for (int i = 0; i < def.ObjectDefinitions.Count; i++) {
			GameObject prefab = def.ObjectDefinitions[i].prefab;
			if (prefab) {
				SpawnObjectScriptBase script = prefab.GetComponent<SpawnObjectScriptBase>();
				if (script) {
					script.classIdx = i;
					// The bounds start at the template's own position, so the radius does not
					// reach back to the origin from where the template is parked.
					Bounds fullBounds = new Bounds(prefab.transform.position, Vector3.zero);
					for (int j = 0; j < script.childRenderers.Length; j++)	{
						Renderer r = script.childRenderers[j];
						if (r) {
							fullBounds.Encapsulate(r.bounds);
						}
					}
					// The radius is the half-diagonal length: bounds of 4 x 2 x 4 give extents (2,
					// 1, 2) and a radius of 3.
					script.radius = fullBounds.extents.magnitude;
					if (isPlaying) {
						script.SetupTemplate_WorldLoaded();
						ParticleSystem[] particles = script.gameObject.GetComponentsInChildren<ParticleSystem>();
						for (int j = 0; j < particles.Length; j++) {
							// Advances each system, children included, by 0.01 seconds before the
							// template is deactivated.
							particles[j].Simulate(0.01f, true);
						}
						script.SetSpawnableActive(false);
					}
				} else {
					Debug.LogError ("Couldn't find SpawnObjectScriptbase for " + def.ObjectDefinitions[i].id);
				}
			}
		}
	}

	/// <summary>
	/// Looks the material up by id in the asset library; an empty id leaves material as it was.
	/// </summary>
	private static void PostLoadMaterialRef(MaterialRef mat)
	{
		if (mat.id != "")
			mat.material = GameState.Instance().mAssetLibrary.FindMaterial(mat.id);
	}
	#region XML Stuff
	/// <summary>
	/// Outside the editor an existing file is first rotated into backups: backup1 is copied over
	/// backup2, then the current file becomes backup1. Saving level.xml a third time therefore
	/// keeps the first and second versions as backup2 and backup1.
	/// </summary>
	private static bool SaveXMLToUserWorldDir(WorldSaveData data, string path) {
		if(File.Exists(path) && !Application.isEditor) {
			// The backup folder is fixed under the user world dir whatever directory path is in,
			// so same-named worlds from different folders share backup files.
			string backupDir = GameState.USER_DEFAULT_WORLD_DIR+"/WorldFileBackups/";
			if(!Directory.Exists(backupDir)) {
				Directory.CreateDirectory(backupDir);
			}
			string nameNoExt = Path.GetFileNameWithoutExtension(path);
			string backupPath = Path.Combine(backupDir, nameNoExt+".backup1.xml");
			string backupPathBackup = Path.Combine(backupDir, nameNoExt+".backup2.xml");
			if(File.Exists(backupPath)) {
				File.Copy(backupPath, backupPathBackup, true);
			}
			File.Copy(path, backupPath, true);
		}
		FileStream stream = null;
		bool noError = true;
		
		try
		{
			stream = new FileStream(path, FileMode.Create);
		}
		catch(Exception e)
		{
			Debug.LogError ("Encountered a save error trying to write "+path+".. Error:"+e);
			noError = false;
		}
		
		// A stream that opened but cannot write counts as a failed open.
		if(stream == null || !stream.CanWrite) {
			noError = false;
		}

		// If the main path cannot be opened, the data goes to a ".alternate" file next to it and
		// the method returns false.
		if(!noError)
		{
			Debug.Log ("writing alternate save file due to error: " + path + ".alternate");
			stream = new FileStream(path+".alternate", FileMode.Create);
		}
		// The data is written even on error, so only the return value tells callers whether it
		// reached the main path.
		WriteXMLToStream (data, stream);
		stream.Close ();
		return noError;
	}
	
	
	
	/// <summary>
	/// Needs a stream with a known Length for the empty check. Event types are registered first so
	/// the serializer can read the event subclasses listed in allEventTypes. Returns null on empty
	/// input or any deserialization error.
	/// </summary>
	public static WorldSaveData ParseXMLFromStream(Stream stream){
		
		if(stream.Length == 0)
		{
			Debug.LogError ("ParseXMLFromStream failed because stream length was 0");
			return null;
		}
		
		try
		{
			GameEventsCollection.InitializeEventTypes();
			XmlSerializer deserializer = new XmlSerializer(typeof(WorldSaveData), GameEventsCollection.allEventTypes);
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// With DTDs prohibited and no resolver, a world file cannot declare entities or make
			// the reader fetch external resources.
			readerSettings.DtdProcessing = DtdProcessing.Prohibit;
			readerSettings.XmlResolver = null;
			XmlReader reader = XmlReader.Create(stream, readerSettings);
			WorldSaveData worldSave = (WorldSaveData)deserializer.Deserialize(reader);
			return worldSave;
		}
		catch(Exception e)
		{
			Debug.LogError ("Couldn't load world definition. Error: " + e);
			return null;
		}
	}
	
	/// <summary>
	/// Uses the same extra event types as ParseXMLFromStream so files round-trip, but does not call
	/// InitializeEventTypes itself.
	/// </summary>
	public static void WriteXMLToStream(WorldSaveData data, Stream stream){
		XmlWriterSettings settings = new XmlWriterSettings(); 
		settings.Indent = true;
		settings.OmitXmlDeclaration = false;            
		settings.Encoding = System.Text.Encoding.UTF8;
		XmlSerializer serializer = new XmlSerializer(typeof(WorldSaveData), GameEventsCollection.allEventTypes);
		XmlWriter writer = XmlWriter.Create(stream, settings);
		serializer.Serialize(writer, data);
	}
	#endregion
}
