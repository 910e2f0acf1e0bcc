/*
 * On a light's part (bulb, glass): switches its materials to their lit version at night. With a
 * night material set, the renderer's materials are swapped for it; otherwise the emission of the
 * materials is raised at night and restored by day.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class Modifier_MaterialNightMode : MonoBehaviour
{
    [SerializeField] private Material nightMaterial;
    [SerializeField] private float nightEmission = 0.4f;

    private Material[] _dayMaterials;
    private float[] _dayEmissions;
    private bool _night;

    public bool IsNight => _night;

    public void UpdateMaterialNightMode(bool night)
    {
        Renderer r = GetComponent<Renderer>();
        if (r == null || night == _night) return;
        if (_dayMaterials == null)
        {
            _dayMaterials = r.sharedMaterials;
            _dayEmissions = new float[_dayMaterials.Length];
            for (int i = 0; i < _dayMaterials.Length; i++)
            {
                _dayEmissions[i] = _dayMaterials[i] != null && _dayMaterials[i].HasProperty("_Emission") ? _dayMaterials[i].GetFloat("_Emission") : 0f;
            }
        }
        _night = night;

        if (nightMaterial != null)
        {
            if (night)
            {
                var lit = new Material[_dayMaterials.Length];
                for (int i = 0; i < lit.Length; i++) lit[i] = nightMaterial;
                r.sharedMaterials = lit;
            }
            else
            {
                r.sharedMaterials = _dayMaterials;
            }
            return;
        }

        for (int i = 0; i < _dayMaterials.Length; i++)
        {
            Material m = _dayMaterials[i];
            if (m != null && m.HasProperty("_Emission")) m.SetFloat("_Emission", night ? nightEmission : _dayEmissions[i]);
        }
    }
}
