/*
 * Manager of the montage scene: holds its canvas, the object instantiator, the grid, the
 * background image and the avatar (the reference figure used to calibrate the scale), plays the
 * spawn and destroy effects, and applies library colours, textures, materials and lightmaps to an
 * object's hierarchy. The StartCOR* variants load the texture or material from the library's
 * asset bundle first. Colours go to the `_Huetint` tint when the material has one (the texture
 * stays visible, the shaders tint in HSV), else to `_Color`.
 */
using System.Collections;
using RentaRa.UI.Montage;
using UnityEngine;

namespace RentaRa.Managers
{
    public class MontageManager : MonoBehaviour
    {
        public static MontageManager Instance { get; private set; }

        [SerializeField] private CanvasMontage canvasMontage;
        public ObjInstanciation objInstanciation;
        public GridControl gridControl;
        public BgImgManager bgImgManager;
        [SerializeField] private Avatar avatar;
        /// <summary>Effect placed on a new object, removed after effectDuration seconds.</summary>
        [SerializeField] private GameObject spawnEffectPrefab;
        /// <summary>Effect placed on a deleted object, removed after effectDuration seconds.</summary>
        [SerializeField] private GameObject destroyEffectPrefab;
        [SerializeField] private float effectDuration = 1.5f;

        public CanvasMontage CanvasMontage => canvasMontage;

        /// <summary>Shows or hides the avatar.</summary>
        public bool DisplayAvatar
        {
            get { Avatar a = GetAvatar(); return a != null && a.gameObject.activeSelf; }
            set { Avatar a = GetAvatar(); if (a != null) a.gameObject.SetActive(value); }
        }

        private void Awake()
        {
            Instance = this;
            if (canvasMontage == null) canvasMontage = FindObjectOfType<CanvasMontage>();
            if (objInstanciation == null) objInstanciation = FindObjectOfType<ObjInstanciation>();
            if (gridControl == null) gridControl = FindObjectOfType<GridControl>();
            if (bgImgManager == null) bgImgManager = FindObjectOfType<BgImgManager>();
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>The avatar component on the "_avatar" object (found once, even inactive).</summary>
        public Avatar GetAvatar()
        {
            if (avatar == null)
            {
                GameObject go = GameObject.Find("_avatar");
                if (go != null) avatar = go.GetComponent<Avatar>();
            }
            return avatar;
        }

        public void PlaySpawnParticles(Transform target)
        {
            if (target == null) return;
            PlayEffect(spawnEffectPrefab, target.position);
        }

        /// <summary>Plays the destroy effect on the selected object(s).</summary>
        public void PlayDestroyParticles()
        {
            ObjInteraction interaction = Zalnorel.Global.PC.objObjInteraction;
            if (interaction == null) return;
            if (interaction.ObjsSelection.Count > 0)
            {
                foreach (GameObject go in interaction.ObjsSelection)
                {
                    if (go != null) PlayEffect(destroyEffectPrefab, go.transform.position);
                }
            }
            else if (interaction.SelectedObject != null)
            {
                PlayEffect(destroyEffectPrefab, interaction.SelectedObject.transform.position);
            }
        }

        private void PlayEffect(GameObject prefab, Vector3 position)
        {
            if (prefab == null) return;
            GameObject fx = Instantiate(prefab, position, Quaternion.identity);
            fx.SetActive(true);
            Destroy(fx, effectDuration);
        }

        public void ApplyColorOnHierarchy(Transform root, Color color)
        {
            if (root == null) return;
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>())
            {
                Material[] materials = r.materials;
                foreach (Material m in materials)
                {
                    if (m == null) continue;
                    if (m.HasProperty("_Huetint")) m.SetColor("_Huetint", color);
                    else if (m.HasProperty("_Color")) m.SetColor("_Color", color);
                }
                r.materials = materials;
            }
        }

        /// <summary>Puts tex on material slot subIndex (-1 = every slot) of each renderer, tiled 1/scale.</summary>
        public void ApplyTextureOnHierarchy(Transform root, int subIndex, Texture2D tex, float scale)
        {
            if (root == null || tex == null) return;
            Vector2 tiling = scale > 0f ? new Vector2(1f / scale, 1f / scale) : Vector2.one;
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>())
            {
                Material[] materials = r.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null || (subIndex > -1 && i != subIndex)) continue;
                    if (materials[i].HasProperty("_Diffuse"))
                    {
                        materials[i].SetTexture("_Diffuse", tex);
                        materials[i].SetTextureScale("_Diffuse", tiling);
                    }
                    else
                    {
                        materials[i].mainTexture = tex;
                        materials[i].SetTextureScale("_MainTex", tiling);
                    }
                }
                r.materials = materials;
            }
        }

        /// <summary>Puts a copy of mat on material slot subIndex (-1 = every slot) of each renderer, tiled 1/scale.</summary>
        public void ApplyMaterialOnHierarchy(Transform root, int subIndex, Material mat, float scale)
        {
            if (root == null || mat == null) return;
            Vector2 tiling = scale > 0f ? new Vector2(1f / scale, 1f / scale) : Vector2.one;
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>())
            {
                Material[] materials = r.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (subIndex > -1 && i != subIndex) continue;
                    Material copy = new Material(mat);
                    copy.SetTextureScale("_MainTex", tiling);
                    materials[i] = copy;
                }
                r.materials = materials;
            }
        }

        public void ApplyLightmapOnHierarchy(Transform root, Texture2D lightmap)
        {
            if (root == null || lightmap == null) return;
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>())
            {
                foreach (Material m in r.materials)
                {
                    if (m != null && m.HasProperty("_Lightmap")) m.SetTexture("_Lightmap", lightmap);
                }
            }
        }

        public void StartCORApplyTexture(Transform root, int subIndex, OSLibTexture texture, OSLib lib)
        {
            StartCoroutine(ApplyTextureFromBundle(root, subIndex, texture.GetFilePath(), texture.GetScale(), lib));
        }

        /// <summary>As StartCORApplyTexture with the texture's second file (its child part).</summary>
        public void StartCORApplyTexture2(Transform root, int subIndex, OSLibTexture texture, OSLib lib)
        {
            StartCoroutine(ApplyTextureFromBundle(root, subIndex, texture.GetFilePath2(), texture.GetScale(), lib));
        }

        public void StartCORApplyMaterial(Transform root, int subIndex, OSLibMaterial material, OSLib lib)
        {
            StartCoroutine(ApplyMaterialFromBundle(root, subIndex, material.GetFilePath(), material.GetScale(), lib));
        }

        /// <summary>As StartCORApplyMaterial with the material's second file (its child part).</summary>
        public void StartCORApplyMaterial2(Transform root, int subIndex, OSLibMaterial material, OSLib lib)
        {
            StartCoroutine(ApplyMaterialFromBundle(root, subIndex, material.GetFilePath2(), material.GetScale(), lib));
        }

        private IEnumerator ApplyTextureFromBundle(Transform root, int subIndex, string asset, float scale, OSLib lib)
        {
            if (string.IsNullOrEmpty(asset) || lib == null) yield break;
            yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);
            while (UsefulFunctions.isLoadingAssetBundle) yield return null;
            AssetBundle bundle = UsefulFunctions.LoadedAssetBundle;
            if (bundle == null) yield break;
            Texture2D tex = bundle.LoadAsset<Texture2D>(asset);
            ApplyTextureOnHierarchy(root, subIndex, tex, scale);
            yield return UsefulFunctions.UnloadAssetBundle(bundle);
        }

        private IEnumerator ApplyMaterialFromBundle(Transform root, int subIndex, string asset, float scale, OSLib lib)
        {
            if (string.IsNullOrEmpty(asset) || lib == null) yield break;
            yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);
            while (UsefulFunctions.isLoadingAssetBundle) yield return null;
            AssetBundle bundle = UsefulFunctions.LoadedAssetBundle;
            if (bundle == null) yield break;
            Material mat = bundle.LoadAsset<Material>(asset);
            ApplyMaterialOnHierarchy(root, subIndex, mat, scale);
            yield return UsefulFunctions.UnloadAssetBundle(bundle);
        }
    }
}
