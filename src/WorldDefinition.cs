/*
 * Holds a world's settings, which XmlSerializer reads and writes, and the list of spawn object
 * definitions, and turns each definition into a template GameObject. ConstructSpawnObjectPrefab
 * builds a template in stages: it instantiates the primitive from the asset library, then applies
 * scale and material and strips editor-only parts. It then builds and attaches children
 * recursively, rolls up dynamic, combine and complexity values, bakes scale to one, and optionally
 * merges meshes per material. A stack of ids under construction stops self-including definitions,
 * and static helper objects and dictionaries are shared by every instance. ResetSpawnObject later
 * restores children of live dynamic objects to their template poses, and Cleanup destroys all
 * templates so they can be rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;


/// <summary>
/// Fields marked XmlAttributeAttribute are written as attributes of the world element; other public
/// fields become child elements under XmlSerializer.
/// </summary>
[Serializable]
public class WorldDefinition
{
    /// <summary>
    /// Static, so XmlSerializer never writes it; new instances copy it into worldDefVersion, which
    /// a loaded file's attribute then replaces.
    /// </summary>
    public static float WORLD_FILE_VERSION = 1.01f;

    // world definition
    [XmlAttributeAttribute("world_version")] public float worldDefVersion = WorldDefinition.WORLD_FILE_VERSION;
    [XmlAttributeAttribute("world_community_version")] public int worldCommunityVersion = 1;
    [XmlAttributeAttribute("world_name")] public string worldName = "Unnamed World";
    [XmlAttributeAttribute("world_author")] public string worldAuthor = "Unknown Author";
    [XmlAttributeAttribute("world_description")] public string worldDescription = "";
    [XmlAttributeAttribute("share_id")] public string communitySharedID = "";

    //sky and environment settings
    public ColorSerialized ambientLightColorDefault = new ColorSerialized( 127, 127, 127, 255 );
    public float sunLightDefaultIntensity = 0.25f;
    public float sunBeginRotation = 60.0f;
    public float sunRotationRate = 0.2f;
    public float speedIncreasePerRegion = 0.2f;
    public List<SkyColorMoment> skyColors = new List<SkyColorMoment>();

    public MaterialRef skyMaterial = new MaterialRef();
    public MaterialRef groundMaterial = new MaterialRef();

    public bool showGround = true;
    public bool showHorizon = true;
    public bool spawnClouds = true;
    public float cloudDensity = 1.0f;

    //editor options
    [XmlAttributeAttribute("stage_length_override")] public int stageLengthOverride = 0;
    [XmlAttributeAttribute("skip_intro")]public bool skipIntro = false;
    [XmlAttributeAttribute("fog_density_pct")] public float fogDensityPct = 0.0f;
    [XmlAttributeAttribute("sun_rotation_up")] public float sunRotationAroundUp = 0.0f;
    [XmlAttributeAttribute("ignore_shadows")] public bool ignoreShadows = false;
    [XmlAttributeAttribute("override_music")] public bool overrideMusic = false;
    [XmlAttributeAttribute("music_id")] public string overrideMusicId;

    public bool groundIsWater = false;
    public bool alwaysSpawnClouds = false;
    [XmlIgnoreAttribute]
    private bool bFullyLoaded = false;
    public bool hasBakedReflections = false;

    /// <summary>
    /// Shared by all instances, created lazily by ConstructSpawnObjectPrefab and reused to place
    /// every child; it is left unparented between uses.
    /// </summary>
    public static GameObject jointHelper = null;
    /// <summary>
    /// Ids of definitions whose construction is in progress; a repeated id means a definition
    /// includes itself through its children.
    /// </summary>
    private Stack<String> mObjectSpawnStack = new Stack<string>();

    private StringBuilder helperStringBuilder = new StringBuilder(10);

    //////////////
    //
    // Public Properties

    [XmlIgnoreAttribute]
    public bool fullyLoaded
    {
        // XmlIgnore keeps this out of world files, so after loading it reads false until set.
        get { return bFullyLoaded; }
        set { bFullyLoaded = value; }
    }

    //////////////
    //
    // Public Methods

    // data managment
    public bool GetSpawnObjectInfo( string id, out SpawnObjectInfo retInfo, out int classIdx )
    {
        // Linear scan in list order, so with duplicate ids the first definition wins; classIdx is
        // that definition's position in ObjectDefinitions.
        for(int objIdx=0; objIdx<ObjectDefinitions.Count; objIdx++)
        {
            SpawnObjectInfo def = ObjectDefinitions[objIdx];
            if( def.id == id )
            {
                retInfo = def;
                classIdx = objIdx;
                return true;
            }
        }
        // Out parameters must be assigned on every path; null and -1 signal no match.
        retInfo = null;
        classIdx = -1;
        return false;
    }

    /// <summary>
    /// Same scan as GetSpawnObjectInfo, returning only the index, or -1; ResetSpawnObject uses it
    /// to pick a spawn-manager bucket.
    /// </summary>
    public int GetSpawnObjectIndex( string id )
    {
        for( int objIdx=0; objIdx<ObjectDefinitions.Count; ++objIdx )
        {
            if( ObjectDefinitions[objIdx].id == id )
            {
                return objIdx;
            }
        }
        return -1;
    }


    // if editorMode is true, don't destroy colliders, fix for disappearing editor objects
    public GameObject ConstructSpawnObjectAsset( string worldFileName, SpawnObjectInfo spawnObject, bool editorMode = false, Material overrideMaterial = null, bool isRootObject = true )
    {
        // For id "tree" and world file "w1" this loads "Optimized/w1/Prefabs/tree_SpawnTemplate",
        // the same name ConstructSpawnObjectPrefab gives its templates.
        string assetName = spawnObject.id + "_SpawnTemplate";
        GameObject spawnObjectAsset = Resources.Load( "Optimized/" + worldFileName + "/Prefabs/" + assetName ) as GameObject;
        // Unity's bool conversion of an Object is false for null or destroyed, so this catches a
        // failed load; the null result is still stored and returned.
        if( spawnObjectAsset == false )
        {
            Debug.LogError("Could not spawn "  + assetName);
        }
        spawnObject.prefab = spawnObjectAsset;
        return spawnObjectAsset;
    }

    // if editorMode is true, don't destroy colliders, fix for disappearing editor objects
    public GameObject ConstructSpawnObjectPrefab( SpawnObjectInfo spawnObject, int classIdx, bool editorMode = false, Material overrideMaterial = null, bool isRootObject = true )
    {
        // setup our helper joint for the prefab instance
        if( jointHelper == false )
        {
            // Created once; later calls reuse it while it still exists.
            jointHelper = new GameObject("SpawnObjectPrefabJointHelper");
        }

        // check to see if we're in a cyclical dependency
        if( mObjectSpawnStack.Contains( spawnObject.id ) )
        {
            // Returning here, before the push, keeps the stack balanced, since the matching pop
            // runs only at the normal end of the method.
            Debug.LogError( "Failed to spawn " + spawnObject.id + "(cyclical dependency)" );
            return null;
        }

        // Popped just before the final return; any early exit added between here and there must
        // pop too, or later builds of this id will report a cycle.
        mObjectSpawnStack.Push( spawnObject.id );

        // clear out the old object if there is one
        if( spawnObject.prefab )
        {
            // Rebuilding replaces the previous template, and bFullyConstructed stays false until
            // the build below completes.
            Object.Destroy( spawnObject.prefab );
            spawnObject.prefab = null;
            spawnObject.bFullyConstructed = false;
        }

        GameEventAssetLibrary assetLibrary = GameState.Instance().mAssetLibrary;
        // Starting weight: 0 for an "empty" primitive, 0.5 without collision, otherwise 1;
        // children and game events add to it later.
        float complexity = 1.0f;

        if( spawnObject.primitiveID == "empty" )
        {
            complexity = 0.0f;
        }
        else if( spawnObject.noCollision )
        {
            complexity = 0.5f;
        }

        SpawnObjectScriptBase dataContainer = null;

        // An empty primitiveID skips instantiation, so prefab stays null and the later stages are
        // skipped, ending with a log and a null return.
        if( spawnObject.primitiveID != "" )
        {
            // The spawn rotation is applied on top of the primitive's own rotation, and the
            // template starts at the definition's offset.
            Quaternion localRotation = Quaternion.Euler( spawnObject.rotation.ToVector() );
            GameObject prefabPrim = assetLibrary.FindGameObject( spawnObject.primitiveID );
            if( prefabPrim )
            {
                //instantiate our prefab
                spawnObject.prefab = Object.Instantiate( prefabPrim, spawnObject.offset.ToVector(), prefabPrim.transform.rotation * localRotation );
                spawnObject.prefab.name = spawnObject.id + "_SpawnTemplate";
                spawnObject.prefab.tag = WorldSpawnManager.TAG_BUILDINGS;

                Vector3 newScale = spawnObject.scale.ToVector();
                Vector3 oldScale = prefabPrim.transform.localScale;

                // Removes only the root collider here; child colliders go in the later noCollision
                // pass, and editor builds keep both.
                if( editorMode == false && spawnObject.noCollision && spawnObject.prefab.GetComponent<Collider>() )
                {
                    Object.DestroyImmediate( spawnObject.prefab.GetComponent<Collider>() );
                }

                // Scales multiply per axis: primitive (2,1,1) with spawn scale (0.5,3,1) gives
                // (1,3,1).
                Vector3 finalScale = new Vector3( newScale.x * oldScale.x, newScale.y * oldScale.y, newScale.z * oldScale.z );
                bool validScale = false;
                // Non-colliding objects accept any scale; colliding ones need every axis above
                // 0.01, so (1,0.005,1) is rejected and the template keeps the primitive's scale.
                if( spawnObject.noCollision || ( finalScale.magnitude > 0.01f && finalScale.x > 0.01f && finalScale.y > 0.01f && finalScale.z > 0.01f ) )
                {
                    validScale = true;
                }
                if( validScale )
                {
                    spawnObject.prefab.transform.localScale = finalScale;
                    if( spawnObject.prefab.transform.localScale != finalScale )
                    {
                        Debug.LogWarning( "Problem setting scale for object: " + finalScale );
                    }
                }
                else
                {
                    Debug.LogWarning( "scale for object set to invalid value: " + spawnObject.id + ". Scale: " + finalScale + ". Colliding objects need to have scale of at least 0.05 for x,y,z values." );
                }

                // try to set the material
                if( spawnObject.material.id != null && spawnObject.material.id != "" )
                {
                    if( spawnObject.material.material == null )
                    {
                        spawnObject.material.material = assetLibrary.FindMaterial( spawnObject.material.id );
                    }

                    Material usedMaterial = ( overrideMaterial != null ) ? overrideMaterial : spawnObject.material.material;
                    if( usedMaterial )
                    {
                        // Every active renderer in the hierarchy gets the same material; inactive
                        // ones are skipped, as GetComponentsInChildren excludes them by default.
                        Renderer[] renderers = spawnObject.prefab.GetComponentsInChildren<Renderer>();
                        foreach( Renderer r in renderers )
                        {
                            r.material = usedMaterial;
                        }
                    }
                    else
                    {
                        // A missing material with id "default" is not logged; any other missing id
                        // is.
                        if( spawnObject.material.id != "default" )
                        {
                            Debug.Log( "Couldn't find material: " + spawnObject.material.id );
                        }
                    }
                }

                if( editorMode == false )
                {
                    // Reverse order reaches descendants before their parents; the t check skips
                    // transforms already destroyed with an EditorOnly ancestor. Detaching first
                    // removes the object from the hierarchy at once, since Destroy is deferred and
                    // is not allowed in edit mode.
                    Transform[] allTransforms = spawnObject.prefab.GetComponentsInChildren<Transform>();
                    for( int i = allTransforms.Length - 1; i >= 0; --i )
                    {
                        Transform t = allTransforms[i];
                        if( t && t.gameObject.CompareTag("EditorOnly") )
                        {
                            t.parent = null;
                            if(Application.isPlaying)
                            {
                                Object.Destroy( t.gameObject );
                            }   
                            else
                            {
                                Object.DestroyImmediate( t.gameObject );
                            }
                                                     
                        }

                    }
                }

                // Each template built from a primitive ends up with a SpawnObjectScriptBase on its
                // root, and classIdx ties it to its slot in ObjectDefinitions.
                dataContainer= spawnObject.prefab.GetComponent<SpawnObjectScriptBase>();
                
                if( !dataContainer )
                {
                    dataContainer = spawnObject.prefab.AddComponent<SpawnObjectScriptBase>();
                }

                if( dataContainer != null )
                {
                    dataContainer.classIdx = classIdx;
                    // A definition without data adopts the component's defaults, while stored data
                    // is pushed into the component and announced with DataChanged.
                    if( spawnObject.primitiveData == null)
                    {
                        spawnObject.primitiveData = dataContainer.GetPrimitiveData();
                    }
                    else
                    {
                        dataContainer.SetPrimitiveData( spawnObject.primitiveData );
                        dataContainer.DataChanged();
                    }
                }
            }
            else
            {
                Debug.Log( "Couldn't find primitive with id " + spawnObject.primitiveID + " when spawning object:" + spawnObject.id );
            }
        }
        else
        {
            Debug.LogError( "Error: no primitive specified for spawn object!" );
        }

        // A game event name makes the object dynamic on its own; children can only add to this,
        // never clear it.
        spawnObject.isDynamic = spawnObject.GameEventName != "";
        bool combineChildren = true;
        if( spawnObject.prefab )
        {
            // dataContainer is set whenever prefab exists, since both come from the primitive
            // branch; the array matches childrenSpawnInfos index for index, with null slots for
            // children that are skipped or fail.
            dataContainer.childSpawnables = new SpawnObjectScriptBase[spawnObject.childrenSpawnInfos.Count];
            for( int i=0; i<spawnObject.childrenSpawnInfos.Count; ++i )
            {
                SpawnObjectChild childInfo = spawnObject.childrenSpawnInfos[i];
                SpawnObjectInfo childDef;
                int childClassIdx;
                if( GetSpawnObjectInfo( childInfo.id, out childDef, out childClassIdx ) )
                {
                    // A child naming its own parent is skipped here; longer cycles are caught by
                    // the spawn stack in the recursive call.
                    if( childDef.id == spawnObject.id )
                    {
                        Debug.LogWarning("failed to spawn child because it had the same id as parent!");
                        continue;
                    }

                    childInfo.childLink = childDef;

                    // Child templates are built on demand, without the override material, and
                    // reused if they already exist, so a child shared by several parents is built
                    // once.
                    if( childDef.prefab == null && ConstructSpawnObjectPrefab( childDef, childClassIdx, editorMode, null, false ) == null )
                    {
                        Debug.Log( "Couldn't spawn child object with id" + childInfo.id + " when constructing " + spawnObject.id );
                        continue;
                    }

                    // One dynamic or non-combinable child keeps the whole parent from combining.
                    complexity += childInfo.childLink.complexity;
                    spawnObject.isDynamic |= childInfo.childLink.isDynamic;
                    combineChildren &= childInfo.childLink.combineChildren && !childInfo.childLink.isDynamic;

                    // Each parent holds its own copy of the child template, kept in
                    // localPrefabInstance as the reference pose for ResetSpawnObject.
                    GameObject childObj = Object.Instantiate( childDef.prefab ) as GameObject;
                    childObj.name = childInfo.childLink.id;

                    childInfo.localPrefabInstance = childObj;
                    dataContainer.childSpawnables[i] = childObj.GetComponent<SpawnObjectScriptBase>();

                    //magic here is to make it so parent rotation/position is not applied to the actual models. The exception
                    //is the offset parameter. We use a helper GameObject to do this quickly because thats what the API for rotations in Unity uses otherwise we'd have to do this all manually.
                    jointHelper.transform.parent = spawnObject.prefab.transform;
                    jointHelper.transform.localPosition = childInfo.localPosition.ToVector();
                    jointHelper.transform.localScale = childInfo.localScale.ToVector();
                    jointHelper.transform.localRotation = Quaternion.Euler( childInfo.localRotation.ToVector() );
                    // Inside the joint's frame, which holds childInfo's pose relative to the
                    // parent, the child takes its template's rotation, scale and offset, so the
                    // two poses compose.
                    childObj.transform.parent = jointHelper.transform;
                    childObj.transform.localRotation = childDef.prefab.transform.localRotation;
                    childObj.transform.localScale = childDef.prefab.transform.localScale;
                    childObj.transform.localPosition = childDef.offset.ToVector();
                    // Assigning transform.parent keeps the world pose, so the composed pose
                    // survives the move under the parent, and the joint can be detached for reuse.
                    childObj.transform.parent = spawnObject.prefab.transform;
                    jointHelper.transform.parent = null;

                    childObj.SetActive(true);
                }
                else
                {
                    Debug.Log( "Error: couldn't find child object with id: " + childInfo.id + "when constructing " + spawnObject.id );
                    continue;
                }
            }
        }

        if( spawnObject.prefab )
        {
            // Checked only when nothing above made the object dynamic. A SpawnObjectScriptBase
            // reporting IsDynamic, or any trail, particle renderer or Powerup_RandomSpawner on the
            // root or below, marks it dynamic and forbids combining.
            if( spawnObject.isDynamic == false )
            {
                SpawnObjectScriptBase dynamicSO = spawnObject.prefab.GetComponentInChildren<SpawnObjectScriptBase>();
                bool bDynamic = ( dynamicSO != null && dynamicSO.IsDynamic() );
                bDynamic |= ( spawnObject.prefab.GetComponentInChildren<TrailRenderer>() != null );
                bDynamic |= ( spawnObject.prefab.GetComponentInChildren<ParticleSystemRenderer>() != null );
                bDynamic |= ( spawnObject.prefab.GetComponentInChildren<Powerup_RandomSpawner>() != null );
                spawnObject.isDynamic |= bDynamic;
                combineChildren &= !( bDynamic );
            }
            spawnObject.combineChildren = combineChildren;

            // Looked up by type name string; a Halo on the root turns combining off.
            if( spawnObject.prefab.GetComponent("Halo") != null )
            {
                spawnObject.combineChildren = false;
            }
            //blanket case: remove colliders from non colliding objects (if not in editor)
            if( spawnObject.noCollision && editorMode == false )
            {
                // Includes inactive objects and children attached above, unlike the earlier
                // root-only removal.
                Collider[] colls = spawnObject.prefab.GetComponentsInChildren<Collider>( true );
                for( int j=colls.Length-1; j>=0; --j )
                {
                    Object.DestroyImmediate( colls[j] );
                }
            }

            // Runs after children are attached, reaches inactive renderers too, and uses only the
            // cached definition material, never overrideMaterial.
            if( spawnObject.mMaterialOverrideChildren && spawnObject.material.material != null )
            {
                Renderer[] renderers = spawnObject.prefab.GetComponentsInChildren<Renderer>(true);
                foreach( Renderer r in renderers )
                {
                    r.material = spawnObject.material.material;
                }
            }
                
            // Baking is skipped if any LineRenderer or TextMesh exists in the hierarchy; otherwise
            // every transform ends with scale one and the meshes absorb the scale.
            if( spawnObject.prefab.GetComponentInChildren<LineRenderer>() == null && spawnObject.prefab.GetComponentInChildren<TextMesh>() == null )
            {
                BakeObjectScale( spawnObject.prefab );
            }

            if( spawnObject.GameEventName != "" )
            {
                if( spawnObject.noCollision )
                {
                    complexity += 0.1f;
                }
                else
                {
                    complexity += 0.2f;
                }
            }
            // Example: a static, combinable, colliding object (1.0) with one child of stored
            // complexity 1.0 sums to 2.0 and ends at 0.2. With a game event name it would be
            // dynamic, reach 2.2 and keep it.
            if( spawnObject.isDynamic == false && spawnObject.combineChildren )
            {
                complexity *= 0.1f;
            }

            // Merging happens only outside editor mode and only when the root has children, after
            // baking, so the merged meshes use baked vertices.
            if( editorMode == false && spawnObject.combineChildren && spawnObject.prefab.transform.childCount > 0 )
            {
                CombineObjectMeshes( spawnObject.prefab, spawnObject, false );
            }

            //setup the world space objects so they are ready to go just like an actual pool spawn
            spawnObject.complexity = complexity;
            spawnObject.bFullyConstructed = true;

            {
                // A colliding template without a Rigidbody gets one; any Rigidbody present is made
                // kinematic with collision detection off.
                Rigidbody rBody = spawnObject.prefab.GetComponent<Rigidbody>();
                if( rBody == null && spawnObject.noCollision == false )
                {
                    rBody = spawnObject.prefab.AddComponent<Rigidbody>();
                }
                if( rBody )
                {
                    rBody.isKinematic = true;
                    rBody.detectCollisions = false;
                }
            }
            {
                SpawnObjectScriptBase soScriptBase = spawnObject.prefab.GetComponent<SpawnObjectScriptBase>();
                if( !soScriptBase )
                {
                    soScriptBase = spawnObject.prefab.AddComponent<SpawnObjectScriptBase>();
                }
                // SetupSpawnable runs before the computed flags and complexity are copied onto the
                // component.
                soScriptBase.SetupSpawnable();
                soScriptBase.bIsDynamic = spawnObject.isDynamic;
                soScriptBase.complexity = spawnObject.complexity;
                soScriptBase.bCombineChildren = spawnObject.combineChildren;

                // Templates are parked apart by class index: classIdx 2 puts this one at (-1000,
                // 0, 2000).
                spawnObject.prefab.transform.position = new Vector3( -1000, 0, 1000 * classIdx );
            }
        }
        else
        {
            Debug.Log( "Error trying to construct Spawnable with id: " + spawnObject.id );
        }

        mObjectSpawnStack.Pop();

        return spawnObject.prefab;
    }


    public static Dictionary<Material, List<MeshRenderer>> perMatListColliding = new Dictionary<Material, List<MeshRenderer>>(15);
    public static Dictionary<Material, List<MeshRenderer>> perMatListNonColliding = new Dictionary<Material, List<MeshRenderer>>(15);

    // modifies masterObj by destroying all the sub objects and replacing it with a singular combination of those sub-objects
    public static bool CombineObjectMeshes( GameObject masterObj, SpawnObjectInfo spawnInfo, bool setupReflectedGeometry )
    {
        // These static dictionaries are scratch space shared by every call; clearing first drops
        // the previous object's lists, so their contents are meaningful only during one call.
        perMatListColliding.Clear();
        perMatListNonColliding.Clear();

        SpawnObjectScriptBase dataContainer = masterObj.GetComponent<SpawnObjectScriptBase>();

        // gather renderers on a per-material basis
        MeshRenderer[] renderers = masterObj.GetComponentsInChildren<MeshRenderer>();
        foreach( MeshRenderer r in renderers )
        {
            if( r.sharedMaterial )
            {
                // Grouped first by whether the renderer's own GameObject has a Collider, then by
                // shared material; renderers without a material are neither merged nor tagged for
                // deletion.
                Dictionary<Material, List<MeshRenderer>> matLists = ( r.gameObject.GetComponent<Collider>() != null ) ? perMatListColliding : perMatListNonColliding;
                List<MeshRenderer> objList = null;
                if( !matLists.TryGetValue( r.sharedMaterial, out objList ) )
                {
                    objList = new List<MeshRenderer>(75);
                    matLists.Add( r.sharedMaterial, objList );
                }
                objList.Add( r );
            }
        }

        //setup new mesh
        {
            // CombineInstance uses world matrices, so the master is moved to the origin without
            // rotation to make merged vertices land in its local space; rotation is restored
            // afterwards, while position stays zero.
            Quaternion oldMasterRot = masterObj.transform.rotation;
            masterObj.transform.rotation = Quaternion.identity;
            masterObj.transform.position = Vector3.zero;

            // Colliding parts merge into the master or helpers under it; non-colliding parts merge
            // under a new NonColliding child, which gets no collider.
            CombineMeshes_PerMatList( masterObj, perMatListColliding, true, spawnInfo, setupReflectedGeometry );
            if( perMatListNonColliding.Count > 0 )
            {
                GameObject nonCollidingMaster = new GameObject("NonColliding");
                nonCollidingMaster.transform.parent = masterObj.transform;
                CombineMeshes_PerMatList( nonCollidingMaster, perMatListNonColliding, false, spawnInfo, setupReflectedGeometry );
            }

            //cleanup children
            Renderer[] objs = masterObj.GetComponentsInChildren<Renderer>();
            // Only objects tagged during merging are removed, deepest first, each detached before
            // the deferred Destroy; the master and new helpers are kept.
            for( int i = objs.Length - 1; i >= 0; --i )
            {
                if( objs[i].gameObject != masterObj && objs[i].gameObject.CompareTag(WorldSpawnManager.TAG_DELETE_ME))
                {
                    objs[i].gameObject.transform.parent = null;
                    if(Application.isPlaying)
                    {
                        Object.Destroy(objs[i].gameObject);
                    }
                    else
                    {
                        Object.DestroyImmediate( objs[i].gameObject );
                    }
                }
            }
                       
            masterObj.transform.rotation = oldMasterRot;

            // Children now exist only inside the merged mesh, so both child lists are emptied and
            // ResetSpawnObject finds nothing to restore for this definition.
            spawnInfo.childrenSpawnInfos.Clear();

            if(dataContainer)
            {
                dataContainer.childSpawnables = new SpawnObjectScriptBase[0];
            }

            return true;
        }
    }

    private static void CombineMeshes_PerMatList( GameObject masterObject, Dictionary<Material, List<MeshRenderer>> perMatList, bool setupCollider, SpawnObjectInfo spawnInfo, bool setupReflectedGeometry )
    {
        // get transforms
        Transform masterTransform = masterObject.transform;

        // cycle through render mats
        foreach( KeyValuePair< Material, List<MeshRenderer> > kvp in perMatList )
        {
            Material mat = kvp.Key;
            GameObject combineMeshHelper = null;
            // With one material the merged mesh goes straight onto the target; with several, each
            // material gets its own helper child named after the target and the material.
            if( perMatList.Count == 1 )
            {
                combineMeshHelper = masterObject;
            }
            else
            {
                combineMeshHelper = new GameObject( "CombineMeshHelper" );
                combineMeshHelper.transform.parent = masterTransform;
                combineMeshHelper.transform.localPosition = Vector3.zero;
                combineMeshHelper.name = "SubObject_" + masterObject.name + "_" + mat.name;
            }

            List<MeshRenderer> renderers = kvp.Value;

            // create CombineInstances array
            CombineInstance[] combine = new CombineInstance[renderers.Count];

            // iterate over each Renderer adding object to combine
            for( int i=0; i < renderers.Count; ++ i )
            {
                // Entries for a missing renderer or mesh filter are logged and left at their
                // default value.
                if( renderers[i] != null && renderers[i].gameObject )
                {
                    MeshFilter meshFilter = renderers[i].gameObject.GetComponent<MeshFilter>();
                    if( meshFilter )
                    {
                        combine[i].mesh = meshFilter.sharedMesh;
                        combine[i].transform = meshFilter.transform.localToWorldMatrix;
                    }
                    else
                    {
                        Debug.LogWarning("Warning: no mesh filter found on object that had a mesh renderer! Spawnable ID: " + spawnInfo.id);
                    }
                }
                else
                {
                    Debug.LogWarning("Couldn't find renderer or game Object for: " + masterObject.name );
                }   
            }

            // setup rendering 
            MeshRenderer setupRenderer = combineMeshHelper.GetComponent<MeshRenderer>();
            if( !setupRenderer ) setupRenderer = combineMeshHelper.AddComponent<MeshRenderer>();

            Transform setupTransform = combineMeshHelper.transform;

            // combine meshes
            MeshFilter setupMeshFilter = combineMeshHelper.GetComponent<MeshFilter>();
            if( !setupMeshFilter ) setupMeshFilter = combineMeshHelper.AddComponent<MeshFilter>();
            // A fresh Mesh replaces whatever the target had, and merging submeshes yields one
            // submesh to match the single material set below.
            setupMeshFilter.mesh = new Mesh();
            setupMeshFilter.mesh.CombineMeshes( combine, true /*mergeSubMeshes*/ );
            setupMeshFilter.mesh.RecalculateBounds();

            setupRenderer.material = mat;
            // If the asset library has a water-clipped variant of the material, it replaces the
            // plain one.
            if( setupReflectedGeometry )
            {
                // try to use a reflected material
                Material waterClipped = GameState.Instance().mAssetLibrary.FindWaterClippedMaterial( mat );
                if( waterClipped )
                {
                    setupRenderer.material = waterClipped;
                }
            }

            // setup collider
            if( setupCollider )
            {
                MeshCollider mc = combineMeshHelper.GetComponent<MeshCollider>();
                if( !mc ) mc = combineMeshHelper.AddComponent<MeshCollider>();
                // A mesh from a single renderer gets a convex collider; meshes merged from several
                // stay non-convex.
                if( renderers.Count == 1 )
                { 
                    mc.convex = true;
                }
                else
                {
                    mc.convex = false;
                }
                mc.sharedMesh = null;
                mc.sharedMesh = setupMeshFilter.mesh;
            }

            // clear out old objects
            for( int i=renderers.Count-1; i >= 0; --i )
            {
                // Sources are only tagged here; CombineObjectMeshes removes them after every group
                // is merged. The target is never tagged, since it now holds the merged mesh.
                if( renderers[i] && renderers[i].gameObject != masterObject  )
                {
                    renderers[i].gameObject.tag = WorldSpawnManager.TAG_DELETE_ME;
                }
            }

            combineMeshHelper.layer = GameState.LAYER_BUILDINGS;
            combineMeshHelper.tag = WorldSpawnManager.TAG_BUILDINGS;

            // create mirrored and flipped mesh
            if( setupReflectedGeometry )
            {
                // The clone, including any children the target already has, sits under the
                // original flipped by a negative Y scale, and loses its collider so only the
                // original collides.
                GameObject mirroredObj = Object.Instantiate( combineMeshHelper ) as GameObject;
                mirroredObj.transform.parent = combineMeshHelper.transform;

                Vector3 reductionScale = mirroredObj.transform.localScale;
                reductionScale.y *= -1.0f;
                mirroredObj.transform.localScale = reductionScale;

                // remove any colliders we have
                Collider coll = mirroredObj.GetComponent<Collider>();
                if( coll )
                {
                    Object.DestroyImmediate( coll );
                }
            }
        }
    }

    // helper for baking positions
    private static Vector3 Bake( Transform aOld, Transform aNew, Vector3 aPos )
    {
        // This happens in 2 steps: world position, then back to local position
        Vector3 worldPos = aOld.TransformPoint( aPos );
        // Example: aOld at the origin with scale 2 maps (1,0,0) to world (2,0,0); aNew at the same
        // pose with scale one returns (2,0,0).
        return aNew.InverseTransformPoint( worldPos );
    }

    // modifies the scale of an object so it is 1,1,1 but still keeps visual scale the same. This is so we can access
    // scaled positions client side easily and also so colliders work properly. Colliders have issues with non 1,1,1 scale.
    // we always need position access because of stuff like hoops which need to be modified/grabbed at spawn time
    private static GameObject bakeHelper = null;
    public static void BakeObjectScale( GameObject obj )
    {
        // always disable colliders since we might destroy the transform
        Collider coll = obj.GetComponent<Collider>();
        // The collider is re-enabled at the end only if it was enabled on entry.
        bool wasEnabled = false;
        if( coll && coll.enabled )
        {
            wasEnabled = true;
            coll.enabled = false;
        }

        // setup our helper join
        if( bakeHelper == false )
        {
            // Made once under the persistent root; it only supplies an unscaled frame at a
            // parent's pose.
            bakeHelper = new GameObject("BakeHelper");
            bakeHelper.transform.parent = GameState.Instance().persistentObjectRoot;
        }

        // recurse down
        for( int i=0; i<obj.transform.childCount; ++i )
        {
            // Children are baked while this object still has its scale; their new local poses are
            // relative to an unscaled frame at this pose, which matches once this object's scale
            // becomes one at the end.
            BakeObjectScale( obj.transform.GetChild(i).gameObject );
        }

        // get a mesh if we can
        MeshFilter mf = obj.GetComponent<MeshFilter>();
        Transform oldTrans = obj.transform;

        // The helper copies world position and rotation but keeps scale one, making it the target
        // frame for the vertices.
        GameObject helper = new GameObject( obj.name );
        helper.transform.position = obj.transform.position;
        helper.transform.rotation = obj.transform.rotation;

        // setup a mesh and bake
        if( mf != null && oldTrans.lossyScale != Vector3.one )
        {
            Mesh m = null;
            if( Application.isPlaying )
            {
                m = mf.mesh;
            }
            else
            {
                m = mf.mesh;
            }
            Vector3[] vertices = m.vertices;
            for( int i=0; i < vertices.Length; ++i )
            {   
                vertices[i] = Bake( obj.transform, helper.transform, vertices[i] );
            }  
            m.vertices = vertices;
            m.RecalculateBounds();

            // update collider if it exists
            MeshCollider mc = obj.GetComponent<MeshCollider>();
            // The MeshCollider is pointed at the rewritten mesh so collision matches the visuals.
            if( mc ) mc.sharedMesh = m;
        }

        // reset collider
        if( wasEnabled )
        {
            coll.enabled = true;
        }

        // join the two objects together
        if( obj.transform.parent )
        {
            // Root objects keep their pose; for a child, parking the helper under an unscaled copy
            // of the parent's pose turns its world pose into a local pose free of the parent's
            // scale.
            bakeHelper.transform.position = obj.transform.parent.position;
            bakeHelper.transform.rotation = obj.transform.parent.rotation;
            helper.transform.parent = bakeHelper.transform;
            obj.transform.localPosition = helper.transform.localPosition;
            obj.transform.localRotation = helper.transform.localRotation;
            helper.transform.parent = null;
        }

        // reset and cleanup
        if( Application.isEditor == true && Application.isPlaying == false )
        {
            // Destroy is not allowed outside play mode, so edit-mode calls use DestroyImmediate.
            Object.DestroyImmediate( helper );
        }
        else
        {
            Object.Destroy( helper );
        }

        obj.transform.localScale = Vector3.one;
    }

    public void ResetSpawnObject( SpawnObjectScriptBase liveObject, SpawnObjectInfo objectDefinition )
    {
        // Static objects are left as they are; only dynamic ones have their children restored.
        if( !objectDefinition.isDynamic )
        {
            return;
        }

        for( int i=0; i<objectDefinition.childrenSpawnInfos.Count; ++i )
        {
            SpawnObjectChild childInfo = objectDefinition.childrenSpawnInfos[i];

            if( childInfo.localPrefabInstance )
            {
                Transform localPrefabTransform = childInfo.localPrefabInstance.transform;
                // childSpawnables is indexed in step with childrenSpawnInfos, as set up when the
                // template was built.
                SpawnObjectScriptBase currChild = liveObject.childSpawnables[i];
                // A child counts as present only while it is still parented directly to this live
                // object; otherwise it is replaced.
                Transform currChildTransform = ( currChild && currChild.myTransform.parent == liveObject.myTransform ) ? currChild.myTransform : null;
                if( currChild && currChildTransform )
                {
                    currChildTransform.localPosition = localPrefabTransform.localPosition;
                    currChildTransform.localRotation = localPrefabTransform.localRotation;

                    ResetSpawnObject( currChild, childInfo.childLink );
                }
                else
                {
                    // grab an appropriate buildingPoolSize that isn't in use
                    int classIdx = GetSpawnObjectIndex( childInfo.childLink.id );
                    // A replacement comes from the spawn manager's bucket for the child's class
                    // index and takes the template pose under the live object; it is not reset
                    // recursively.
                    SpawnObjectScriptBase child = GameState.Instance().spawnManager.GetBuildingFromBucket( classIdx, Vector3.zero, Quaternion.identity, false );
                    currChildTransform = child.myTransform;
                    currChildTransform.parent = liveObject.myTransform;
                    currChildTransform.localPosition = localPrefabTransform.localPosition;
                    currChildTransform.localRotation = localPrefabTransform.localRotation;
                    liveObject.childSpawnables[i] = child;
                }
            }
            else
            {
                Debug.LogWarning( "Couldn't find LocalPrefabInstance for " + objectDefinition.id );
                continue;
            }
        }
    }

    public void Cleanup()
    {
        // destroy all constructed prefabs
        foreach( SpawnObjectInfo def in ObjectDefinitions )
        {
            // Only definitions with a built template are touched; clearing the template, its child
            // copies and the flag makes the next ConstructSpawnObjectPrefab build from scratch.
            if( def != null && def.prefab)
            {
                Object.Destroy( def.prefab );
                def.prefab = null;
                def.bFullyConstructed = false;
                for( int i=0; i<def.childrenSpawnInfos.Count; ++i )
                {
                    if( def.childrenSpawnInfos[i].localPrefabInstance )
                    {
                        Object.Destroy( def.childrenSpawnInfos[i].localPrefabInstance );
                        def.childrenSpawnInfos[i].localPrefabInstance = null;
                    }
                }
            }   
        }
    }

    /// <summary>
    /// Left out of world XML, but kept by Unity's serializer.
    /// </summary>
    [XmlIgnore]
    [SerializeField]
    public string gameEventBytes;

    /// <summary>
    /// The world files carry the events: XmlSerializer does not heed NonSerialized, which keeps
    /// them only out of Unity's and binary serialization.
    /// </summary>
    [NonSerialized]
    public GameEventsCollection gameEvents = new GameEventsCollection();
    /// <summary>
    /// A definition's index in this list is the class index used for templates, parking positions
    /// and spawn buckets.
    /// </summary>
    public List<SpawnObjectInfo> ObjectDefinitions = new List<SpawnObjectInfo>();
    public PlayerDefinition playerDef = new PlayerDefinition();
    public SpawnPatternCollection patterns = new SpawnPatternCollection();
}
