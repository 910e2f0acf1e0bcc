/*
 * Undoable command that applies one entry of a surface's color, texture or material choices to its
 * "surface" child and records that choice. Do applies NewIndex and Undo applies OldIndex through
 * the same Apply. Each index is a flat position across a module's colors, then textures, then
 * materials. It is resolved separately for each module of type "mod.surface" in the object's
 * model. Texture and material changes are handed to MontageManager coroutines, while colors are
 * set directly on the renderers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Zalnorel.Global;
using RentaRa;
using RentaRa.Managers;

namespace Zalnorel
{
public class UR_ChangeMaterialSurface : IUndoable 
{
	#region Attributs
	public Int32 tempIndex;

	public Function_SurfaceDesigner CurrentFunction;
	public Int32 OldIndex;
	public Int32 NewIndex;
	#endregion

	#region Method
    public string DoFunctionName {
        get;set;
    }
    public bool Do() {
		return Apply (NewIndex);
    }
    public string UndoFunctionName {
        get;set;
    }
    public bool Undo() {
		return Apply (OldIndex);
    }
	public bool isUndoable
	{
		get { return true; }
	}
	public bool Reverse{get;set;}

	/// <summary>
	/// Example: with 3 colors, 2 textures and 4 materials, idx 1 picks color 1, idx 4 picks texture
	/// 1 (4 - 3) and idx 6 picks material 1 (6 - 5); an idx of 9 or more matches nothing.
	/// </summary>
	public bool Apply (Int32 idx)
	{
		GameObject current_surface = CurrentFunction.gameObject;
		GameObject sub_surface = CurrentFunction.gameObject.transform.Find ("surface").gameObject;

		OSLibObject os_lib_obj = current_surface.GetComponent<ObjData> ().ObjectModel;
		List<OSLibModule> mod_list = os_lib_obj.GetModules ().GetStandardModuleList();
		foreach (var module in mod_list) 
		{
			if (module.GetModuleType ().Equals ("mod.surface")) 
			{
				Int32 colors = module.GetColorsList ().Count;
				Int32 textures = module.GetTexturesList ().Count;
				Int32 materials = module.GetMaterialsList ().Count;

				// it is the start of the current block within the flat index and restarts at 0 for
				// every module.
				Int32 it = 0;

				if (idx >= it && idx < it + colors) 
				{
					OSLibColor oslib_color = module.GetColorsList ()[idx - it];
					MeshRenderer material = sub_surface.GetComponent<MeshRenderer>();
					if (material != null)
					{
						// Clearing the main texture lets the plain color show; in low-tech mode
						// the shader's decal texture, if it has one, becomes the main texture
						// instead.
						material.material.mainTexture = null;
						if (material.material.HasProperty("_DecalTex") && UsefullData.lowTechnologie)
						{
							material.material.mainTexture = material.material.GetTexture("_DecalTex");
						}
					}

					foreach (var renderer in sub_surface.GetComponentsInChildren<MeshRenderer>()) 
					{
						renderer.material.color= oslib_color.GetColor();
					}
					// A second color goes to the child whose name is the color's second type, if
					// that child exists.
					if(!string.IsNullOrEmpty(oslib_color.GetColorType2()))
					{
						Color c = oslib_color.GetColor2 ();
						Transform t = sub_surface.transform.Find (oslib_color.GetColorType2 ());
						if (t != null) 
						{
							material = t.GetComponent<MeshRenderer> ();
							if (material != null) 
							{
								material.material.mainTexture = null;
								if (material.material.HasProperty("_DecalTex") && UsefullData.lowTechnologie)
								{
									material.material.mainTexture = material.material.GetTexture("_DecalTex");
								}
							}

							foreach (var renderer in t.GetComponentsInChildren<MeshRenderer>()) 
							{
								renderer.material.color= c;
							}
						}
					}
				} 
				it = it + colors;
				if (textures > 0) 
				{
					if (idx >= it && idx < it + textures) 
					{
						OSLibTexture oslib_texture = module.GetTexturesList () [idx - it];

						MontageManager.Instance.StartCORApplyTexture (sub_surface.transform, -1, oslib_texture, os_lib_obj.GetLibrary());
						if (oslib_texture.GetTextureType2 () != null) 
						{
							Transform t = sub_surface.transform.Find (oslib_texture.GetTextureType2 ());
							if (t != null) 
							{
								MontageManager.Instance.StartCORApplyTexture2 (t, -1, oslib_texture, os_lib_obj.GetLibrary());
							}
						}
					}
					it = it + textures;
				}
				if (materials > 0) 
				{
					if (idx >= it && idx < it + materials) 
					{
						OSLibMaterial oslib_material = module.GetMaterialsList () [idx - it];
						MontageManager.Instance.StartCORApplyMaterial (sub_surface.transform, -1, oslib_material, os_lib_obj.GetLibrary());
						if (!string.IsNullOrEmpty (oslib_material.GetMaterialType2 ())) 
						{
							Transform t = sub_surface.transform.Find (oslib_material.GetMaterialType2 ());
							if (t != null) {
								MontageManager.Instance.StartCORApplyMaterial2 (t, -1, oslib_material, os_lib_obj.GetLibrary());
							}
						}
					}
					it = it + materials;
				}

				// The index is stored under the module type for every surface module, whether or
				// not it matched an entry.
				current_surface.GetComponent<ObjData>().SetConfigurationId(module.GetModuleType(), idx);
			}
		}

		Zalnorel.Global.PC.ObjSurfaceDesignerUI.SetSelectedSurface (current_surface);
		return true;
	}
	#endregion
}
}
