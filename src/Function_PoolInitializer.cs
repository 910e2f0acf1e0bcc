/*
 * Marks a pool built from the pool library and prepares it when it appears: the water surface
 * neither casts nor receives shadows, and the beach ("plage") gets a collider so that it can be
 * picked. ObjData and the surface designer recognise pools by this component.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Function_PoolInitializer : MonoBehaviour
{
    private void Start()
    {
        Transform water = transform.Find("water");
        if (water != null)
        {
            foreach (Renderer r in water.GetComponentsInChildren<Renderer>(true))
            {
                r.receiveShadows = false;
                r.shadowCastingMode = ShadowCastingMode.Off;
            }
        }
        Transform plage = transform.Find("plage");
        if (plage != null && plage.GetComponent<Collider>() == null)
        {
            MeshFilter mf = plage.GetComponent<MeshFilter>();
            if (mf != null)
            {
                MeshCollider mc = plage.gameObject.AddComponent<MeshCollider>();
                mc.sharedMesh = mf.sharedMesh;
            }
        }
    }
}
