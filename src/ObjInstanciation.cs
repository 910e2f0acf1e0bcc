/*
 * Spawns models from asset bundles into the scene under the MainNode object, replaces existing
 * objects with new models, and keeps a registry of the spawned objects. A caller queues a spawn
 * with AddObject. Update consumes that request on the next frame and starts the CloneObject
 * coroutine, while callers start SwapObject directly with the object to replace. Both coroutines
 * load the model's bundle, instantiate it, and attach ObjBehav, ApplyShader and ObjData. They then
 * apply materials, unload the bundle and register the object, and adjust water, shadows,
 * colliders, 2D mode and surface data before positioning and selecting it. Highlighting is
 * switched off while each coroutine runs and restored to its earlier state on each of its exits,
 * and a one-shot set of custom pool points can be handed to the next spawned pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RentaRa;
using RentaRa.Managers;
using RentaRa.UI;
using RentaRa.UI.Montage;
using Zalnorel;
using Zalnorel.Global;
using Zalnorel.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using Random = UnityEngine.Random;

/// <summary>
/// Scene singleton reached through Instance and Global.PC.objObjInstanciation; it holds the pending
/// spawn request, the object being turned and the registry of spawned objects between frames.
/// </summary>
public class ObjInstanciation : MonoBehaviour
{
    public string            m_ctxPanelID = "ctx1_objAdd";
    public static ObjInstanciation Instance;

    /// <summary>
    /// Localized table that supplies the memory-limit and light-count modal texts.
    /// </summary>
    private readonly LocalizedStringTable _stringMontageTable = new LocalizedStringTable((TableReference)"Montage");

    [Space]
    [SerializeField] private float areaDivisionOffset = 150f;
    /// <summary>
    /// Divisor for objects that are neither pool nor carre: distance = squared bounds size / 225,
    /// e.g. size (3, 2, 6) gives 49 / 225 ≈ 0.22.
    /// </summary>
    [SerializeField] private float squareMagnitudeDivisionOffset = 225f;
    /// <summary>
    /// Divisor for carre objects: distance = x * z / 22, e.g. 4 x 5.5 gives 22 / 22 = 1.
    /// </summary>
    [SerializeField] private float surfaceDesignerDivisionOffset = 22f;

    private RightMenuHolderMontage menuRightScript;
    /// <summary>
    /// Set to true each time Update starts a queued clone; nothing here clears it.
    /// </summary>
    public  bool                 poolJustCreated;
    public  Mode2D               m_mode2D;
    public  Color                i_textColor;
    public  Shader               shaderAnimVegetation;
    public  Shader               shaderFullMaterial;

    private GameObject _mainNodeObj;
    private GameObject _mainSceneObj;

    /// <summary>
    /// Object that Update is turning toward a local yaw of 180 degrees; null when no turn is
    /// pending.
    /// </summary>
    private GameObject     m_obj2rotate = null;
    private OSLibObject    m_osLibObject;
    /// <summary>
    /// Running counter appended to each spawned or swapped object's name, so the seventh instance
    /// of the session ends in 7 whatever its model.
    /// </summary>
    [HideInInspector] public int objectNumber;
    /// <summary>
    /// Pending-spawn flag: AddObject sets it and Update clears it on the next frame before starting
    /// CloneObject, so one request starts one coroutine.
    /// </summary>
    private bool           safeDrop = false;
    /// <summary>
    /// One-shot: when true, the next spawned or swapped object that has a Function_PoolDesigner is
    /// rebuilt from customPoolPoints. The flag is cleared even if no pool component is found, but
    /// the points are released only when one is.
    /// </summary>
    private bool           setPointsForCustomPool = false;
    private Point2Data[]   customPoolPoints;
    /// <summary>
    /// Recomputed by every SwapObject call: true when the new model inherits the reference object's
    /// functions and materials.
    /// </summary>
    public  bool           sameParams;
    /// <summary>
    /// Kept in step with the registry by CheckEnableExportDpButton.
    /// </summary>
    public  bool           enableExportDPButton;

    /// <summary>
    /// Catalogue selection indices recorded on the next cloned object; -1 until the AddObject
    /// overload with indices is called.
    /// </summary>
    private int _selFab = -1;
    private int _selTyp1= -1;
    private int _selTyp2 = -1;
    private int _selObj = -1;

    /// <summary>
    /// Base of the staging distance in CloneObject; a fifth of the scene height is added to it and
    /// the sum is multiplied by 10.
    /// </summary>
    public float CameraOffset = -100;
    public float xEdgePosition = -6f;
    public float yEdgePosition = -4f;

    /// <summary>
    /// Registry of spawned objects. Destroyed entries compare equal to null in Unity and are pruned
    /// by ObjectDeleted and GetInstantiatedObjects.
    /// </summary>
    private List<GameObject> instantiatedObjects = new List<GameObject>();

    /// <summary>
    /// Static, so the many-lights warning appears at most once per run, across instances.
    /// </summary>
    public static bool AlertNbLightsDone;
    /// <summary>
    /// Once set, Update stops watching the frame rate for the rest of the run.
    /// </summary>
    public static bool FrameRateWarning;
    /// <summary>
    /// Net count of slow frames: it rises by one per frame under 10 fps and falls by one per faster
    /// frame, never below zero.
    /// </summary>
    public static int CounterFrameRate;

    /// <summary>
    /// Registers the singleton; a second instance logs an error but still replaces
    /// Global.PC.objObjInstanciation. Each shader is loaded from Resources only when its global
    /// slot is empty, so later instances reuse the shaders already loaded.
    /// </summary>
    void Awake()
    {
        if (Instance == null) Instance = this; else Debug.LogError("ObjectInstanciation Singleton error");

        Global.PC.objObjInstanciation = this;
        if (Global.PC.ShaderStarLight == null) Global.PC.ShaderStarLight                     = Resources.Load<Shader>("shaders/StarLight");
        if (Global.PC.ShaderMultiply == null) Global.PC.ShaderMultiply                         = Resources.Load<Shader>("shaders/Custom_Multiply");
        if (Global.PC.ShaderFullMaterial == null) Global.PC.ShaderFullMaterial                 = Resources.Load<Shader>("shaders/Zalnorel_FullMaterial V2");
        if (Global.PC.ShaderFullMaterialOpacity == null) Global.PC.ShaderFullMaterialOpacity   = Resources.Load<Shader>("shaders/Zalnorel_Fullmaterial v2_Opacity");
        if (Global.PC.ShaderGlassFX == null) Global.PC.ShaderGlassFX                           = Resources.Load<Shader>("shaders/Zalnorel_GlassFX");
        if (Global.PC.ShaderAnimatedVegetation == null) Global.PC.ShaderAnimatedVegetation     = Resources.Load<Shader>("shaders/Zalnorel_Animated_Vegetation");
        if (Global.PC.ShaderTransparentReflective == null) Global.PC.ShaderTransparentReflective = Resources.Load<Shader>("shaders/Custom_TransparentReflective");
        if (Global.PC.ShaderWaterP == null) Global.PC.ShaderWaterP                             = Resources.Load<Shader>("shaders/Custom_FX_Water p");
        if (Global.PC.ShaderWaterP == null) Global.PC.ShaderWaterP                             = Resources.Load<Shader>("shaders/Custom_FX_Water p");

        if (Global.PC.AmplifyFullMetallShader == null) Global.PC.AmplifyFullMetallShader = Resources.Load<Shader>("shaders/OS3D_Fullmaterial_v1");
        if (Global.PC.AmplifyPlantShader == null)      Global.PC.AmplifyPlantShader      = Resources.Load<Shader>("shaders/OS3D_Plant_v1");
        if (Global.PC.AmplifyGlassShader == null)      Global.PC.AmplifyGlassShader      = Resources.Load<Shader>("shaders/OS3D_Glass_v1");
        if (Global.PC.AmplifyReflectionShader == null) Global.PC.AmplifyReflectionShader = Resources.Load<Shader>("shaders/OS3D_Reflection_v1");
        if (Global.PC.StandartShader == null)          Global.PC.StandartShader          = Resources.Load<Shader>("shaders/StandardMacOS");
        if (Global.PC.StandartSpecular == null)        Global.PC.StandartSpecular        = Resources.Load<Shader>("shaders/StandartSpecularMacOs");
        if (Global.PC.CustomMultiply == null)          Global.PC.CustomMultiply          = Resources.Load<Shader>("shaders/Custom_Multiply");
    }

    /// <summary>
    /// Looks up the scene root by tag and the MainNode parent used for every spawn;
    /// MontageManager.Instance must already exist at this point.
    /// </summary>
    void Start()
    {
        if (!m_mode2D) Debug.LogError(MethodBase.GetCurrentMethod().DeclaringType.Name + ":" + MethodBase.GetCurrentMethod().Name + " >  mode2D " + Global.PC.MISSING_REF);

        _mainSceneObj = GameObject.FindGameObjectWithTag("MainScene");
        _mainNodeObj  = GameObject.Find("MainNode");

        menuRightScript = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage;

        if (!_mainNodeObj) Debug.LogError("MainNode object name changed");
        if (!_mainSceneObj) Debug.LogError("MainSceneObj is null");
    }

    private void Update()
    {
        var mainCam = GameObject.Find("Explorer/Main Camera");
        // The frame-rate watch counts only while the explorer camera is not found or inactive. For
        // example, 51 net frames below 10 fps switch HBAO off and end the watch for good.
        if (!FrameRateWarning)
        {
            if (!mainCam || !mainCam.activeSelf)
            {
                if (InternalDebugger.Framerate < 10)
                {
                    CounterFrameRate++;
                    if (CounterFrameRate > 50)
                    {
                        StartMontageManager.ActivateHBAO(false);
                        FrameRateWarning = true;
                    }
                }
                else if (CounterFrameRate > 0)
                {
                    CounterFrameRate--;
                }
            }
        }

        // Consumes the request queued by AddObject; the flag is cleared before the coroutine
        // starts.
        if (safeDrop)
        {
            safeDrop = false;
            if (m_osLibObject != null)
            {
                poolJustCreated = true;
                StartCoroutine(CloneObject(m_osLibObject));
            }
        }

        if (m_obj2rotate) //Rotation à 180 degrés sur tous les nouveaux objets
        {
            // Each frame moves the yaw 5 * deltaTime of the remaining way to 180. At 50 fps
            // starting from 0, that is 10%, so 18 degrees, then 16.2, and so on.
            var euler           = m_obj2rotate.transform.rotation.eulerAngles;
            var currentRotation = m_obj2rotate.transform.localRotation.eulerAngles.y;

            // Once the yaw reaches 179.5, one last step is applied and the target is cleared. A
            // starting yaw above 179.5, such as 270, also takes this branch and so gets a single
            // step only.
            if (currentRotation < 179.5f)
            {
                euler.y                      = Mathf.Lerp(currentRotation, 180, 5 * Time.deltaTime);
                m_obj2rotate.transform.eulerAngles = euler;
            }
            else
            {
                euler.y                      = Mathf.Lerp(currentRotation, 180, 5 * Time.deltaTime);
                m_obj2rotate.transform.eulerAngles = euler;
                m_obj2rotate               = null;
            }

            // While the object is still turning, surfaces linked to CSG or surface-designer
            // objects are rebuilt on every frame.
            if (m_obj2rotate)
            {
                if ((m_obj2rotate.GetComponent<TagCSG>() != null) || (m_obj2rotate.GetComponent<Function_SurfaceDesigner>() != null))
                {
                    Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1);
                }
            }
        }
    }

    /// <summary>
    /// Parent of all spawned objects; valid only after Start has found MainNode.
    /// </summary>
    public Transform GetMainNodeTransform()
    {
        return _mainNodeObj.transform;
    }

    /// <summary>
    /// Queues a spawn and stores the selection indices that the clone will record; the work itself
    /// starts in the next Update. It also marks the montage as unsaved.
    /// </summary>
    public void AddObject(OSLibObject o, int selFab, int selTyp1, int selTyp2, int selObj)
    {
        _selFab = selFab; _selTyp1 = selTyp1; _selTyp2 = selTyp2; _selObj  = selObj;
        m_osLibObject = o; safeDrop = true;
        menuRightScript.WasSaved = false;
    }

    /// <summary>
    /// Hands a custom outline to the next spawned or swapped pool; it must be called before that
    /// coroutine reaches its instantiate step.
    /// </summary>
    public void SetPointsForCustomPoolWhenSpawned(Point2Data[] points)
    {
        customPoolPoints = points;
        setPointsForCustomPool = true;
    }

    /// <summary>
    /// Queues a spawn like the other overload, but the selection indices keep their previous
    /// values, which are -1 until set.
    /// </summary>
    public void AddObject(OSLibObject o)
    {
        m_osLibObject = o; safeDrop = true;
        menuRightScript.WasSaved = false;
        Debug.Log("Adding object");
    }

    private UnityEngine.Object[] _test;
    private UnityEngine.Object[] test
    {
        get { return _test; }
        set { _test = value; }
    }

    private AssetBundle assetBundle;

    /// <summary>
    /// Raised with the registry size when an object is added, and after every prune.
    /// </summary>
    public Action<int> OnNumberOfInstantiatedObjectChange;
    
    /// <summary>
    /// Keep track of the instantiated objects
    /// </summary>
    public void AddGameObjectToInstantiatedList(GameObject gameObject, bool playParticles = false)
    {
        // Nulls and duplicates are not added and do not raise the count event; the export button
        // state is rechecked either way.
        if (gameObject != null && !instantiatedObjects.Contains(gameObject))
        {
            instantiatedObjects.Add(gameObject);
            OnNumberOfInstantiatedObjectChange?.Invoke(instantiatedObjects.Count);
        }

        CheckEnableExportDpButton();

        if (playParticles)
        {
            MontageManager.Instance.PlaySpawnParticles(gameObject.transform);
        }
    }

    /// <summary>
    /// Removes destroyed objects from the list of instantiated objects
    /// </summary>
    public void ObjectDeleted()
    {
        // Walks backwards so that removing an entry does not shift the entries still to check;
        // e.g. with [a, null, null], indices 2 and 1 are removed and a stays.
        for (var i = instantiatedObjects.Count - 1; i >= 0; i--)
        {
            if (instantiatedObjects[i] == null)
            {
                instantiatedObjects.Remove(instantiatedObjects[i]);
            }
        }

        // Raised even when nothing was removed.
        OnNumberOfInstantiatedObjectChange?.Invoke(instantiatedObjects.Count);
        CheckEnableExportDpButton();

    }

    /// <summary>
    /// Export is enabled only when at least one live tracked object has model type "pool" and both
    /// the per-user documents and application-data subfolders exist. Every tracked object must
    /// carry ObjData, because its model is read without a check.
    /// </summary>
    private void CheckEnableExportDpButton()
    {
        var poolCount = 0;
        foreach (var i in instantiatedObjects)
        {
            // Skips entries that were destroyed but not yet pruned.
            if (!i) continue;
            if (i.GetComponent<ObjData>().ObjectModel.GetObjectType() == "pool")
                poolCount++;
        }

        if (poolCount > 0)
        {
            var doc      = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/OneShot3DSuite";
            var dataFold = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/OneShot3DSuite";

            if (!Directory.Exists(doc) || !Directory.Exists(dataFold)) {
                Debug.Log("Directory my documents or application data doesn't exist, Disabling export dp button");
                enableExportDPButton = false;
                return;
            }

            enableExportDPButton = true;
        }
        else
        {
            enableExportDPButton = false; 
        }
    }

    /// <summary>
    /// Retroune la liste des objet instancié que l'application manage
    /// </summary>
    public List<GameObject> GetInstantiatedObjects()
    {
        // Prunes destroyed entries, then returns the registry list itself rather than a copy, so
        // callers work on the live list.
        for (var i = instantiatedObjects.Count - 1; i >= 0; i--)
        {
            if (instantiatedObjects[i] == null)
            {
                instantiatedObjects.Remove(instantiatedObjects[i]);
            }
        }
        OnNumberOfInstantiatedObjectChange?.Invoke(instantiatedObjects.Count);
        return instantiatedObjects;
    }

    /// <summary>
    /// Spawns osLibObj in front of the camera. It exits early, restoring highlighting, when the
    /// memory limit is already set or no bundle can be loaded. While
    /// UsefullEvents.IsOnCloneObjectCB() is true, the wait icon and the final selection are
    /// skipped.
    /// </summary>
    public IEnumerator CloneObject(OSLibObject osLibObj)
    {
        var isSurface = false;
        CamLoupeUpdater.Instance.ActiveBackGroundCamera(false);
        var oldHighlighting = StartMontageManager.IsHighlightingSystem();
        StartMontageManager.ActivateHighlightingSystem(false);
        yield return new WaitForEndOfFrame();
        // MemoryLimitReached is set at the end of a spawn once MainNode has more than 1000
        // children; after that, spawning only shows this modal.
        if (Global.PC.objMemoryController.MemoryLimitReached) {
            ModalsManager.Instance.ShowInfoModal(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderMemoryLimitReached), _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageMemoryLimitReached), null, TextAlignmentOptions.Center);
            StartMontageManager.ActivateHighlightingSystem(oldHighlighting);
            yield break;
        }

        if (!UsefullEvents.IsOnCloneObjectCB())
        {
            _mainSceneObj.GetComponent<PleaseWaitUI>().SetDisplayIcon(true);
            yield return new WaitForEndOfFrame();
        }

        var pos = Vector3.zero;
        var rot = Quaternion.identity;
        Transform  newObjTransform    = null;
        GameObject newObjGameObject   = null;
        ObjBehav   objBehav           = null;

        var osLib = osLibObj.GetLibrary();

        // The helper loads asynchronously and publishes its result in
        // UsefulFunctions.LoadedAssetBundle, and the loop below polls isLoadingAssetBundle until
        // loading ends.
        yield return UsefulFunctions.LoadAssetBundle(osLib.AssetBundlePath, osLib.Version);
        Debug.Log(osLib.AssetBundlePath);
        while (UsefulFunctions.isLoadingAssetBundle) yield return new WaitForEndOfFrame();   // wait
        assetBundle = UsefulFunctions.LoadedAssetBundle;

        // If the library's bundle did not load, a bundle shipped in StreamingAssets is tried
        // instead. If that also fails, the wait icon and highlighting are reset and the spawn
        // ends.
        if (assetBundle == null)
        {
            var bundleLoadRequest = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, "os3d_valsara_designer"));
            yield return bundleLoadRequest;
            assetBundle = bundleLoadRequest.assetBundle;
            if (assetBundle == null)
            {
                Debug.Log("Failed to load AssetBundle!");
                if (!UsefullEvents.IsOnCloneObjectCB()) _mainSceneObj.GetComponent<PleaseWaitUI>().SetDisplayIcon(false);
                StartMontageManager.ActivateHighlightingSystem(oldHighlighting);
                yield break;
            }
        }
        if (assetBundle != null)
        {
            var model = assetBundle.LoadAsset<GameObject>(osLibObj.GetModel().GetPath());
            // Staging position: camera forward times (CameraOffset + 0.2 * height) * 10. For
            // example, height 50 gives (-100 + 10) * 10 = -900, so 900 units opposite the camera
            // forward. The final position is computed further down.
            pos    = Camera.main.transform.forward * (CameraOffset + SceneControl.m_curHeight * 0.2f) * 10;
            // The model's own rotation is kept and reapplied after ObjBehav.Init.
            rot    = model.transform.rotation;

            newObjGameObject = Instantiate(model, pos, rot);
            ObjData.CheckGameObjectIntegrity(newObjGameObject);
            Debug.Log("Adding object: " + osLibObj.GetModel().GetPath());
            
            // Consumes the one-shot outline from SetPointsForCustomPoolWhenSpawned.
            if (setPointsForCustomPool)
            {
                setPointsForCustomPool = false;
                var functionPool = newObjGameObject.GetComponent<Function_PoolDesigner>();
                if (functionPool != null)
                {
                    functionPool.RegenerateFromPoints(customPoolPoints);
                    customPoolPoints = null;
                }
            }

            //On envoi l'objet sur un layer innexistant pour eviter que les raycast ciblent dès la première frame le prochains objet instancié
            newObjGameObject.layer = 9;
            
            if (newObjGameObject.GetComponent<Rigidbody>() != null) Destroy(newObjGameObject.GetComponent<Rigidbody>());
            
            
            
            
            newObjTransform             = newObjGameObject.transform;
            // Instantiate names the copy after the model with "(Clone)", and the counter is
            // appended, e.g. "Table(Clone)" becomes "Table(Clone)7".
            newObjTransform.name        = newObjTransform.name + ++objectNumber;
            newObjTransform.parent         = _mainNodeObj.transform;

            // The new object starts unlocked.
            objBehav         = newObjGameObject.AddComponent<ObjBehav>();
            objBehav.Lock    = false;

            newObjGameObject.AddComponent<ApplyShader>();
            // ObjData links the instance to its catalogue entry, and the post-processing below
            // reads ObjectModel back from it.
            var objData = newObjGameObject.AddComponent<ObjData>();
            objData.ObjectModel = osLibObj;
            while (UsefullData.k_InitializingObject > 0) yield return new WaitForEndOfFrame();
            // Together with the poll above, this waits until the global k_InitializingObject
            // counter is zero and then one more frame before materials are applied.
            yield return new WaitForEndOfFrame();
            // Materials are applied from the bundle before the next step unloads it, since they
            // are read from it.
            objData.ApplyMaterialsConfiguration(assetBundle, objData.GetMaterialsConfiguration());
            // Stores the catalogue selection from the last AddObject call.
            objData.SelTyp                   = _selFab;
            objData.SelFab1               = _selTyp1;
            objData.SelFab2            = _selTyp2;
            objData.SelObj                   = _selObj;

            yield return UsefulFunctions.UnloadAssetBundle(assetBundle);

            // Registers the object, raises the count event and plays the spawn particles.
            AddGameObjectToInstantiatedList(newObjGameObject, true);
        }
        // Meshes named "water" do not receive shadows.
        var meshs = newObjTransform.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshs.Length; i++)
        {
            MeshRenderer mesh = meshs[i];
            if (mesh != null && mesh.name.Equals("water"))
            {
                mesh.receiveShadows = false;
            }
        }

        // Types shown in the 2D mode view are added to it: pergola, pool, abri, dynamicShelter, or
        // any model flagged IsMode2D.
        var osLibObject = newObjTransform.GetComponent<ObjData>().ObjectModel;
        if (osLibObject != null)
        {
            if (osLibObject.GetObjectType() == "pergola" || osLibObject.GetObjectType() == "pool" || osLibObject.GetObjectType() == "abri" || osLibObject.GetObjectType() == "dynamicShelter" || osLibObject.IsMode2D())
            {
                if (m_mode2D) m_mode2D.AddObj(newObjTransform);
            }
        }

        // Adds layer 0 to each Water component's reflection mask and keeps the layers already set.
        var waters = newObjTransform.GetComponentsInChildren<Water>();
        for (int i = 0; i < waters.Length; i++)
        {
            Water water = waters[i];
            water.m_ReflectLayers = water.m_ReflectLayers | (1 << 0);
        }

        // Only direct children named "margelle" are checked, and each one must have a
        // MeshRenderer.
        foreach (Transform t in newObjTransform.transform)
        {
            if (t.name.Equals("margelle"))
            {
                t.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }


        Transform glow = newObjTransform.Find("glow");
        if (glow != null)
        {
            glow.gameObject.SetActive(false);
        }

        //J'ajoute un collider sur le mesh de la plage
        Transform mesh_plage = newObjTransform.Find("plage");
        // A MeshCollider built from the plage mesh is added only when the mesh exists and no
        // collider is present, and it is put on the same layer as the object root.
        if (mesh_plage != null)
        {
            MeshFilter   mesh   = mesh_plage.GetComponent<MeshFilter>();
            MeshCollider collider = mesh_plage.GetComponent<MeshCollider>();
            if ((mesh != null) && (collider == null))
            {
                collider            = mesh_plage.gameObject.AddComponent<MeshCollider>();
                collider.sharedMesh = mesh.sharedMesh;
                mesh_plage.gameObject.layer = 9;
            }
        }
        // DontRequireReceiver keeps the broadcasts from logging errors on objects that have no
        // handler.
        SendMessageOptions options = SendMessageOptions.DontRequireReceiver;
        newObjGameObject.BroadcastMessage("MarkMeshDirty", options);
        newObjGameObject.BroadcastMessage("MarkMappingDirty", options);

        // For surface-designer objects, the surface casts no shadow, is regenerated and is added
        // to the level matching objBehav.RealHeight; the "surface" child must exist.
        var surface = newObjGameObject.GetComponent<Function_SurfaceDesigner>();
        
        if (surface != null)
        {
            var tmp = newObjTransform.Find("surface").GetComponent<MeshRenderer>();
            if (tmp != null) tmp.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            surface.ReGenerate();
            Global.PC.ObjSurfaceDesignerUI.GetLevel(objBehav.RealHeight).AddSurface(surface);
            isSurface = true;
        }

        // FindObjectsOfType counts the active light switches in the whole scene, this object's
        // included; the warning fires at 10 or more, once per run.
        if (FindObjectsOfType<Function_SwitchLight>().Length >= 10 && !AlertNbLightsDone)
        {
            ModalsManager.Instance.ShowInfoModal(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderWarning), _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageAlertNbLights), null, TextAlignmentOptions.Center);
            AlertNbLightsDone = true;
        }

        #region POSITION
        // FixObject runs and a frame passes before Init, and then the model rotation and height
        // are restored.
        ObjData.FixObject(newObjGameObject);
        yield return new WaitForEndOfFrame();
        objBehav.Init();
        newObjTransform.rotation    = rot;
        objBehav.RealHeight         = pos.y;
        // A new surface is selected and scaled through DoTheScaleMonoObject(2), except inside a
        // clone callback.
        if (isSurface)
        {
            if (!UsefullEvents.IsOnCloneObjectCB())
            {
                Global.PC.objObjInteraction.SetSelected(newObjGameObject);
                Global.PC.objObjInteraction.DoTheScaleMonoObject(2);
            }
        }
        var col = newObjTransform.GetComponent<Collider>();
        if (col != null) {
            if (osLibObj.GetObjectType().Equals("pool"))
            {
                // A zero-size collider is not ready yet, so WaitFrametoCalculatePosition places
                // the pool later; meanwhile pos keeps its staging value.
                if (col.bounds.size == Vector3.zero)
                {
                    StartCoroutine(WaitFrametoCalculatePosition(col, newObjTransform));
                }
                else
                {
                    // For example, a 10 x 6 footprint gives 60 / 150 = 0.4 along the camera
                    // forward.
                    pos = Camera.main.transform.forward * (col.bounds.size.x * col.bounds.size.z / areaDivisionOffset);
                }
            }
            else if (osLibObj.GetObjectType().Equals("carre"))
            {
                // For example, an 11 x 4 footprint gives 44 / 22 = 2.
                pos = Camera.main.transform.forward * (col.bounds.size.x * col.bounds.size.z / surfaceDesignerDivisionOffset);
            }  
            else
            {
                // Uses the squared 3D size, e.g. (1, 2, 2) gives 9 / 225 = 0.04.
                pos = Camera.main.transform.forward * (col.bounds.size.sqrMagnitude / squareMagnitudeDivisionOffset);
            }            }
        else {
            // Without a collider, the combined renderer bounds are used: a 2 x 3 footprint gives 6
            // / 0.5 = 12.
            var bounds = ObjBehav.CalculateBoundingBox(newObjGameObject, false, false);
            var size   = new Vector2(bounds.size.x, bounds.size.z);
            pos = Camera.main.transform.forward * (size.x * size.y / .5f);
        }
        
        // Models with a "sol" module override all of the above with the camera position plus
        // forward times 5 * max(10, scale x), e.g. scale 1 gives 50 units in front of the camera.
        if (osLibObj.GetModules().FindModule("sol") != null)
        {
            pos = Camera.main.transform.position + Camera.main.transform.forward * 5 * Mathf.Max(10, newObjTransform.localScale.x);
        }
        
        // Every spawn lands at height 0, and RealHeight is reset to match.
        if (pos.y != 0) pos = new Vector3(pos.x, 0, pos.z);
        Debug.Log($"Setting object position: {pos}");
        newObjTransform.position = pos;
        objBehav.RealHeight      = 0;
        // CSG and surface objects trigger a full surface rebuild one frame after placement, except
        // inside a clone callback.
        if (((newObjGameObject.GetComponent<TagCSG>() != null) || (newObjGameObject.GetComponent<Function_SurfaceDesigner>() != null)) && !UsefullEvents.IsOnCloneObjectCB())
        {
            yield return new WaitForEndOfFrame();
            Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1);
        }

        #endregion
        // Objects whose name starts with "dp005Ref" are never selected here.
        if (!UsefullEvents.IsOnCloneObjectCB() && !newObjGameObject.name.StartsWith("dp005Ref"))
        {
            Global.PC.objObjInteraction.SetSelected(newObjGameObject);
        }

        if (!UsefullEvents.IsOnCloneObjectCB())
        {
            _mainSceneObj.GetComponent<PleaseWaitUI>().SetDisplayIcon(false);
        }

        // LaunchOnCloneObjectCB is always called first and runs the clone callback. Update
        // animates the turn to 180 degrees only when it returns false and the library is none of
        // the three named ones.
        if (!UsefullEvents.LaunchOnCloneObjectCB(newObjGameObject) && (!osLibObj.GetLibrary().Name.ToUpper().Equals("OS3D_DESIGNER_POOL") && !osLibObj.GetLibrary().Name.ToUpper().Equals("SOLLABEX") && !osLibObj.GetLibrary().Name.ToUpper().Equals("BRANEVIAPERGOLASV2")))
        {
            m_obj2rotate = newObjGameObject;
        }

        // More than 1000 children under MainNode sets the memory limit, which stops the next
        // CloneObject and SwapObject calls at their first check.
        if (GameObject.Find("MainNode").transform.childCount > 1000)
        {
            Global.PC.objMemoryController.MemoryLimitReached = true;
        }

        StartMontageManager.ActivateHighlightingSystem(oldHighlighting);

        // For surfaces, the surface UI is validated when nothing ended up selected, the surface
        // material is applied, and the surface UI is opened on this object if it was disabled.
        if (isSurface)
        {
            if (Global.PC.objObjInteraction.SelectedObject == null)
            {
                Global.PC.ObjSurfaceDesignerUI.DoValidateUI();
            }
            Global.PC.objObjInteraction.ChangeSurfaceMat(newObjGameObject.GetComponent<Function_SurfaceDesigner>());
            if (!Global.PC.ObjSurfaceDesignerUI.enabled)
            {
                Global.PC.ObjSurfaceDesignerUI.enabled = true;
                Global.PC.ObjSurfaceDesignerUI.DoActionUI(newObjGameObject);
            }
        }
    }

    /// <summary>
    /// Polls once per frame until the collider has non-zero bounds, stopping quietly if the object
    /// or collider is destroyed. It then moves the pool to camera forward times x * z /
    /// areaDivisionOffset.
    /// </summary>
    IEnumerator WaitFrametoCalculatePosition(Collider collider, Transform trans)
    {
        while(collider.bounds.size == Vector3.zero)
        {
            yield return null;
            if(trans == null || collider == null)
            {
                yield break;
            }
        }

        Vector3 position = Camera.main.transform.forward * (collider.bounds.size.x * collider.bounds.size.z / areaDivisionOffset);
        trans.position           = position;
    }

    /// <summary>
    /// Replaces oldGO with a new instance of osLibObj and carries over its position, local
    /// rotation, scale and RealHeight. When oldGO is null, the origin, identity rotation, unit
    /// scale and height 0 are used. Selection indices come from the arguments, and the swap exits
    /// early when the memory limit is set or no bundle loads.
    /// </summary>
    public IEnumerator SwapObject(Vector3 pos, OSLibObject osLibObj, GameObject oldGO,
                                  int selFab, int selTyp1, int selTyp2, int selObj,
                                  bool afterGizmo_Replace = false)
    {
        Debug.Log("Swapping object");
        var oldHighlighting = StartMontageManager.IsHighlightingSystem();
        StartMontageManager.ActivateHighlightingSystem(false);
        yield return new WaitForEndOfFrame();
        if (Global.PC.objMemoryController.MemoryLimitReached) {
            ModalsManager.Instance.ShowInfoModal(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderMemoryLimitReached), _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageMemoryLimitReached), null, TextAlignmentOptions.Center);
            StartMontageManager.ActivateHighlightingSystem(oldHighlighting);
            yield break;
        }

        // The wait icon is skipped inside swap callbacks and while the stairs menu item is on.
        if (!UsefullEvents.IsOnSwapObjectCB() && !MontageManager.Instance.CanvasMontage.ConfigurationMenu.stairsMenuItemON)
        {
            _mainSceneObj.GetComponent<PleaseWaitUI>().SetDisplayIcon(true);
            yield return new WaitForEndOfFrame();
        }

        var tmpRotate          = Quaternion.identity;
        tmpRotate.eulerAngles  = oldGO ? oldGO.transform.localRotation.eulerAngles : Vector3.zero;
        var         oldLocalScale   = oldGO ? oldGO.transform.localScale : Vector3.one;
        Transform  newObjTransform = null;
        GameObject newObjGameObject = null;
        ObjBehav   objBehav        = null;

        var osLib = osLibObj.GetLibrary();
        yield return UsefulFunctions.LoadAssetBundle(osLib.AssetBundlePath, osLib.Version);
        while (UsefulFunctions.isLoadingAssetBundle) yield return new WaitForEndOfFrame();   // wait
        // This local shadows the assetBundle field. There is no StreamingAssets fallback here, so
        // a null bundle ends the swap at the objBehav check below.
        var assetBundle = UsefulFunctions.LoadedAssetBundle;

        if (assetBundle != null)
        {
            var model = assetBundle.LoadAsset<GameObject>(osLibObj.GetModel().GetPath());
            var position         = oldGO == null ? Vector3.zero : oldGO.GetComponent<ObjBehav>().CurrentPosition;
            newObjGameObject = Instantiate(model, position, tmpRotate);
            ObjData.CheckGameObjectIntegrity(newObjGameObject);
            if (setPointsForCustomPool)
            {
                setPointsForCustomPool = false;
                var functionPool       = newObjGameObject.GetComponent<Function_PoolDesigner>();
                if (functionPool != null)
                {
                    functionPool.RegenerateFromPoints(customPoolPoints);
                    customPoolPoints = null;
                }
            }
            
            // The old scale is applied at once, and the position has already come from the old
            // object's ObjBehav.CurrentPosition.
            newObjGameObject.transform.localScale = oldLocalScale;
            //On envoi l'objet sur un layer innexistant pour eviter que les raycast ciblent dès la première frame le prochains objet instancié
            newObjGameObject.layer = 9;
            yield return new WaitForEndOfFrame();
            if (newObjGameObject.GetComponent<Rigidbody>() != null) Destroy(newObjGameObject.GetComponent<Rigidbody>());
            newObjTransform          = newObjGameObject.transform;
            newObjTransform.name     = newObjTransform.name + ++objectNumber;
            newObjTransform.parent   = _mainNodeObj.transform;
            objBehav                 = newObjGameObject.AddComponent<ObjBehav>();
            objBehav.Lock            = false;
            newObjGameObject.AddComponent<ApplyShader>();
            var objectData           = newObjGameObject.AddComponent<ObjData>();
            objectData.ObjectModel   = osLibObj;

            while (UsefullData.k_InitializingObject > 0) yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Decides whether the reference object's functions and materials are copied. With a
            // reference model present, it becomes true when both libraries share a name that lacks
            // a given prefix or belongs to the equipment or designer-pool group, or when both
            // libraries are among the two pool libraries. Two named libraries always force it to
            // false.
            sameParams           = false;
            if (null != Global.PC.objObjInteraction.ReferenceObjectModel)
            {
                sameParams |= !osLib.Name.StartsWith("OS3D") 
                              && Global.PC.objObjInteraction.ReferenceObjectModel.GetLibrary().Name.Equals(osLib.Name);
                sameParams |= (osLib.Name.StartsWith("OS3D_EQUIPEMENT") || osLib.Name.Equals("OS3D_DESIGNER_POOL"))
                              && osLib.Name.Equals(Global.PC.objObjInteraction.ReferenceObjectModel.GetLibrary().Name);
                sameParams |= (osLib.Name.Equals("OS3D_DESIGNER_POOL") || osLib.Name.Equals("OS3D_EQUIPEMENT_POOL")) 
                              && (Global.PC.objObjInteraction.ReferenceObjectModel.GetLibrary().Name.Equals("OS3D_DESIGNER_POOL") 
                                  || Global.PC.objObjInteraction.ReferenceObjectModel.GetLibrary().Name.Equals("OS3D_EQUIPEMENT_POOL"));

                if (osLib.Name.Equals("Jalrelin") || osLib.Name.Equals("ValsaRa"))
                {
                    sameParams = false;
                }
            }
            // Without shared parameters, a light-range function is reset to its defaults instead.
            if (sameParams)
            {
                objectData.ApplyFunctionsConfiguration(Global.PC.objObjInteraction.ReferenceObjectFunctions);
            }
            else if (!sameParams && newObjGameObject.GetComponent<Function_AdjustLightRange>() != null)
            {
                objectData.gameObject.GetComponent<Function_AdjustLightRange>().SetDefaultConfig ();
            }
            objectData.ApplyMaterialsConfiguration(assetBundle, sameParams ? Global.PC.objObjInteraction.ReferenceObjectConfig : objectData.GetMaterialsConfiguration());
            objectData.SelTyp             =  selFab;
            objectData.SelFab1            =  selTyp1;
            objectData.SelFab2            =  selTyp2;
            objectData.SelObj             =  selObj;
            // Records the new model as the interaction controller's selected catalogue entry.
            Global.PC.objObjInteraction.SelectedOSLibObj = objectData.ObjectModel;

            yield return UsefulFunctions.UnloadAssetBundle(assetBundle);
            
            AddGameObjectToInstantiatedList(newObjGameObject, true);
        }
        yield return new WaitForEndOfFrame();

        // objBehav is still null only when no bundle loaded, so the icon and highlighting are
        // restored before leaving.
        if (objBehav == null)
        {
            if (!UsefullEvents.IsOnSwapObjectCB()) _mainSceneObj.GetComponent<PleaseWaitUI>().SetDisplayIcon(false);
            StartMontageManager.ActivateHighlightingSystem(oldHighlighting);
            yield break;
        }

        // Transform values are written again after Init, so the last values set are the old
        // object's position, rotation and scale.
        objBehav.Init();
        newObjTransform.position    = oldGO == null ? Vector3.zero : oldGO.GetComponent<ObjBehav>().CurrentPosition;
        newObjTransform.rotation    = tmpRotate;
        newObjTransform.localScale  = oldLocalScale;
        objBehav.RealHeight         = oldGO == null ? 0 : oldGO.GetComponent<ObjBehav>().RealHeight;

        //Suppression du mode2D dès le swap de l'objet (pour éviter de récupérer les meshs dans son Gameobject)
        var oldOsLibObject = oldGO ? oldGO.transform.GetComponent<ObjData>().ObjectModel : null;
        // The old object leaves 2D mode only for pergola, pool or IsMode2D models, and when oldGO
        // is present it must carry ObjData.
        if (oldOsLibObject != null && (oldOsLibObject.GetObjectType() == "pergola" || oldOsLibObject.GetObjectType() == "pool" || oldOsLibObject.IsMode2D()))
        {
            m_mode2D.RemoveObj(oldGO.transform);
        }

        var osLibObject = newObjTransform.GetComponent<ObjData>().ObjectModel;
        if (osLibObject != null)
        {
            if (osLibObject.GetObjectType() == "pergola" || osLibObject.GetObjectType() == "pool" || osLibObject.GetObjectType() == "abri" || osLibObject.GetObjectType() == "dynamicShelter" || osLibObject.IsMode2D())
            {
                m_mode2D.AddObj(newObjTransform);
            }
        }

        // The later surface rebuild runs if either object carries CSG or surface-designer data, or
        // when there was no old object.
        var bRebuildCSG = (newObjGameObject.GetComponent<TagCSG>() != null)
                          || (newObjGameObject.GetComponent<Function_SurfaceDesigner>() != null)
                          || (oldGO == null)
                          || (oldGO.GetComponent<TagCSG>() != null)
                          || (oldGO.GetComponent<Function_SurfaceDesigner>() != null);

        var waters = newObjTransform.GetComponentsInChildren<Water>();
        for (int i = 0; i < waters.Length; i++)
        {
            Water water = waters[i];
            water.m_ReflectLayers = water.m_ReflectLayers | (1 << 0);
        }

        foreach (Transform t in newObjTransform.transform)
        {
            if (t.name.Equals("margelle"))
            {
                t.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }


        Transform glow = newObjTransform.Find("glow");
        if (glow != null)
        {
            glow.gameObject.SetActive(false);
        }

        //J'ajoute un collider sur le mesh de la plage
        Transform mesh_plage = newObjTransform.Find("plage");
        if (mesh_plage != null)
        {
            var mesh        = mesh_plage.GetComponent<MeshFilter>();
            var meshCollider = mesh_plage.GetComponent<MeshCollider>();
            if ((mesh != null) && (meshCollider == null))
            {
                meshCollider            = mesh_plage.gameObject.AddComponent<MeshCollider>();
                meshCollider.sharedMesh = mesh.sharedMesh;
                mesh_plage.gameObject.layer = 9;
            }
        }

        SendMessageOptions options = SendMessageOptions.DontRequireReceiver;
        newObjGameObject.BroadcastMessage("MarkMeshDirty", options);
        newObjGameObject.BroadcastMessage("MarkMappingDirty", options);
        Debug.Log("JDOE: OBJECT SPECIFIC PROCESSING 2");

        var surface = newObjGameObject.GetComponent<Function_SurfaceDesigner>();
        if (surface != null)
        {
            var tmp = newObjTransform.Find("surface").GetComponent<MeshRenderer>();
            if (tmp != null) tmp.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            surface.ReGenerate();
            // The surface level is taken from the position copied from the old object.
            Global.PC.ObjSurfaceDesignerUI.GetLevel(newObjTransform.position.y).AddSurface(surface);
        }

        // Hands both objects to the interaction controller after all per-object setup, then waits
        // a frame before counting lights.
        Global.PC.objObjInteraction.SwapObject(newObjGameObject, oldGO, afterGizmo_Replace);
        yield return new WaitForEndOfFrame();
        var nbLights = FindObjectsOfType<Function_SwitchLight>().Length;
        // With no light switch left in the scene, night mode is turned off.
        if (nbLights == 0)
        {
            UsefullEvents.FireNightMode(false);
        }

        if (nbLights >= 10 && !AlertNbLightsDone)
        {
            ModalsManager.Instance.ShowInfoModal(_stringMontageTable.TryGetLocalizedValue(StaticStrings.HeaderWarning), _stringMontageTable.TryGetLocalizedValue(StaticStrings.MessageAlertNbLights), null, TextAlignmentOptions.Center);
            AlertNbLightsDone = true;
        }

        ObjData.FixObject(newObjGameObject);

        if (!UsefullEvents.IsOnSwapObjectCB())
        {
            yield return new WaitForEndOfFrame();

            if (bRebuildCSG)
            {
                Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1);
            }
        }

        if (!UsefullEvents.IsOnSwapObjectCB())
        {
            _mainSceneObj.GetComponent<PleaseWaitUI>().SetDisplayIcon(false);
        }

        // Swap callbacks run after the icon is hidden; highlighting is then restored and the new
        // object is always selected.
        UsefullEvents.LaunchOnSwapObjectCB(newObjGameObject);
        StartMontageManager.ActivateHighlightingSystem(oldHighlighting);

        Global.PC.objObjInteraction.SetSelected(newObjGameObject);
    }


}
