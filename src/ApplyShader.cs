/*
 * Added to each placed object: binds its materials to the project's shaders loaded in PC (a
 * bundle's material arrives with a copy of the shader that the player may not render), matched
 * by the shader's name.
 */
using UnityEngine;
using Zalnorel.Global;

public class ApplyShader : MonoBehaviour
{
    private void Start()
    {
        Apply();
    }

    public void Apply()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            Material[] materials = r.sharedMaterials;
            bool changed = false;
            foreach (Material m in materials)
            {
                if (m == null || m.shader == null) continue;
                Shader s = Match(m.shader.name);
                if (s != null && s != m.shader)
                {
                    m.shader = s;
                    changed = true;
                }
            }
            if (changed) r.sharedMaterials = materials;
        }
    }

    /// <summary>The PC shader standing for a shader name, or null when none does.</summary>
    public static Shader Match(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        string n = name.ToLowerInvariant();
        if (n.Contains("starlight")) return PC.ShaderStarLight;
        if (n.Contains("custom_multiply") || n.Contains("multiply")) return PC.ShaderMultiply;
        if (n.Contains("fullmaterial") && n.Contains("opacity")) return PC.ShaderFullMaterialOpacity;
        if (n.Contains("os3d_fullmaterial")) return PC.AmplifyFullMetallShader;
        if (n.Contains("fullmaterial")) return PC.ShaderFullMaterial;
        if (n.Contains("os3d_plant")) return PC.AmplifyPlantShader;
        if (n.Contains("os3d_glass")) return PC.AmplifyGlassShader;
        if (n.Contains("os3d_reflection")) return PC.AmplifyReflectionShader;
        if (n.Contains("glassfx")) return PC.ShaderGlassFX;
        if (n.Contains("animated_vegetation")) return PC.ShaderAnimatedVegetation;
        if (n.Contains("transparentreflective")) return PC.ShaderTransparentReflective;
        if (n.Contains("fx_water")) return PC.ShaderWaterP;
        if (n.Contains("standardspecular") || n.Contains("standartspecular")) return PC.StandartSpecular;
        if (n == "standard") return PC.StandartShader;
        return null;
    }
}
