/*
 * Builds and positions the louvre blades of one pergola bay as children of a "blade" transform
 * under the owner's root pivot. Init must run first, because it stores the
 * FunctionConf_PergolaAutoFeet that RootBlade and Build depend on. Build is a coroutine. It may
 * first swap refMat for a material loaded from an asset bundle. It then reuses or instantiates
 * blades by name, splits each row into two halves around a beam when the bay span exceeds the
 * blade length, and destroys pieces that are no longer needed. The first and last blade positions
 * it records bound the retraction pass. Options persist in a fixed binary order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using static PergolaAutoFeetEvents;

public class Blade_PAF : MonoBehaviour, IPergolaAutoFeet
{
	/// <summary>
	/// Assigned only in Init; RootBlade and Build dereference it, so Init must be called before
	/// either.
	/// </summary>
	private FunctionConf_PergolaAutoFeet _paf;

	public GameObject meshRefS;	
	public GameObject meshRefP;

	public Material refMat;
	/// <summary>
	/// Maximum span one blade may cover for each TypeBlade value; longer spans are split in two.
	/// bladeW is the centre-to-centre pitch between blades.
	/// </summary>
	public float bladeS;
	public float bladeP;
	public float bladeW;
	/// <summary>
	/// Init starts the opening at the midpoint of these bounds, e.g. 0 and 90 give 45.
	/// </summary>
	public float angleOpenMin;
	public float angleOpenMax;

	/// <summary>
	/// Local positions of the first and last children of RootBlade after Build, used as the bounds
	/// for retraction.
	/// </summary>
	private Vector3 _minBladePos;
	private Vector3 _maxBladePos;

	private Transform _rootBlade;
	public Transform RootBlade
	{ 
		// Lazily finds the "blade" child of the pivot, or creates one with an identity local
		// transform, then caches it.
		get { 
			if (_rootBlade != null)
				return _rootBlade;
			_rootBlade = _paf.RootPivot.Find("blade");
			if (_rootBlade == null)
			{
				_rootBlade = new GameObject("blade").transform;
				_rootBlade.parent = _paf.RootPivot;
				_rootBlade.localPosition = Vector3.zero;
				_rootBlade.localRotation = Quaternion.identity;
				_rootBlade.localScale = Vector3.one;
			}
			return _rootBlade;
		}
		set { _rootBlade = value; }
	}
	public bool TypeBlade { get; set; }


	private bool _bladesOrientation;
	public bool BladesOrientation
	{ 
		get { return _bladesOrientation; }
		set { _bladesOrientation = value; }
	}

	private float _bladesOpening;
	public float BladesOpening
	{ 
		get { return _bladesOpening; }
		set {
			_bladesOpening = value; 
		}
	}
	private float _bladesRetract = 0;
	public float BladesRetract
	{ 
		get { return _bladesRetract; }
		set {
			_bladesRetract = value;
		}
	}

	[HideInInspector]
	public float blade180_doubleBay = 6.1f; 
	[HideInInspector]
	public float blade230_doubleBay = 7.0f;

	/// <summary>
	/// TypeBlade defaults to true, so meshRefS and bladeS are used unless LoadOption overrides it.
	/// </summary>
	void Awake()
	{
		// The handler only stores the flag; blades move only on the next Build.
		PergolaAutoFeetEvents.bladesDirChange += UpdateBladesDir;
		TypeBlade = true;
	}

	void OnDestroy()
	{
		// Unsubscribing keeps the static event from calling into a destroyed component.
		PergolaAutoFeetEvents.bladesDirChange -= UpdateBladesDir;
	}
	
	void Update()
	{
	}

	public void Clear()
	{
		// Children are copied to a list first because destroying them while enumerating the
		// transform would alter the child list being walked.
		List<GameObject> l = new List<GameObject>();
		foreach (Transform c in RootBlade)
			l.Add(c.gameObject);
		foreach (GameObject g in l)
			DestroyImmediate(g);
	}

	public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
	{
		_paf = origin;
		ObjData.FixShader(refMat, null);
		_bladesOpening = (angleOpenMax + angleOpenMin) / 2;
	}

	/// <summary>
	/// Collects the positions of whole blades, or of the "a" halves only, and is cleared on each
	/// build.
	/// </summary>
	List<Vector3> blPos = new List<Vector3>();
	public IEnumerator Build(FunctionConf_PergolaAutoFeet.Bay bay, Vector4 nsew)
	{
		// The inner span is 0.1 less than the bay; the blade height sits half a beam plus 0.07
		// above _paf.Height.
		float innerD = bay.Depth - 0.1f;
		float innerW = bay.Width - 0.1f;
		float innerH = _paf.Height + _paf.beamSizeH / 2f + 0.07f;
		// Moves from the bay corner to its centre, so row offsets are symmetric.
		Vector3 offset = new Vector3(bay.Width / 2f, 0, bay.Depth / 2f);

		// materials
		var funcPD = _paf.GetFuncPD("Blade");
		var materialChoices = funcPD.GetMaterialsConfiguration(false);
		// The swap happens only when the configuration names a "blade" chart entry and refMat's
		// name does not already start with its file name; Color and Texture entries leave refMat
		// unchanged.
		if (materialChoices != null && materialChoices.ContainsKey("blade") && funcPD.ColorChart != null && funcPD.ColorChart.ContainsKey(materialChoices["blade"]))
		{
			var chart = funcPD.ColorChart[materialChoices["blade"]];
			if (!refMat.name.StartsWith(chart.FileName))
				switch (chart.Type)
				{
					case Function_PergolaDesigner.ColorChartType.Color:
						break;
					case Function_PergolaDesigner.ColorChartType.Texture:
						break;
					case Function_PergolaDesigner.ColorChartType.Material:
					{
						var osl = this.transform.GetComponent<ObjData>().ObjectModel.GetLibrary();
						// Waits until the bundle has finished loading; a material found in it
						// replaces refMat, and the bundle is unloaded afterwards either way.
						yield return UsefulFunctions.LoadAssetBundle(osl.AssetBundlePath, osl.Version);
						while(UsefulFunctions.isLoadingAssetBundle)
							yield return new WaitForEndOfFrame();
						var assetBundle = UsefulFunctions.LoadedAssetBundle;
						if (assetBundle != null)
						{
							var mat = assetBundle.LoadAsset<Material>(chart.FileName);
							if (mat != null)
							{
								refMat = mat;
								ObjData.FixShader(refMat, null);
							}
							yield return UsefulFunctions.UnloadAssetBundle(assetBundle);
						}

						break;
					}
				}
		}

		if (BladesOrientation)
		{
			// Example: innerD 3.9 and bladeW 0.2 give floor(19.5) = 19 blades; for objects named
			// with "ONE" this becomes 19/3 + 19%3 = 6 + 1 = 7.
			int numBlade = Mathf.FloorToInt(innerD / bladeW);
			if(this.gameObject.name.Contains("ONE"))
			{ 
				int numOld = Mathf.FloorToInt(innerD / bladeW);
				numBlade = numOld / 3 + (numOld % 3);
			}
			// Centres the row: 7 blades at pitch 0.2 give 0.6, so z runs from +0.6 down to -0.6 as
			// the index grows.
			float offsetZ = numBlade * bladeW / 2f - bladeW / 2;
			float len = TypeBlade ? bladeS : bladeP;
			// One blade spans the whole width when it fits within the blade length; otherwise two
			// halves are built.
			if (bay.Width <= len)
			{
				blPos.Clear();

				for (int i = 0; i < numBlade; ++i)
				{
					// Names follow the pattern <bay>_blade_00, so repeated builds reuse existing
					// objects instead of duplicating them.
					string gName = bay.Name + "_blade_" + i.ToString("00");
					Transform blade = RootBlade.Find(gName);
					if(blade == null)
					{
						GameObject m = TypeBlade ? meshRefS : meshRefP;
						blade = Instantiate(m).transform;
						blade.gameObject.AddComponent<TagSelection>();
						blade.name = gName;
						blade.parent = RootBlade;
						ObjData.FixShaders(blade.gameObject);
					}
					blade.GetComponent<Renderer>().material = refMat;
					blade.localPosition = bay.Pos3D + offset + new Vector3(0, innerH, offsetZ - i * bladeW);
					blPos.Add(blade.localPosition);
					blade.localRotation = Quaternion.identity;
					// Rotation is reset before applying the opening angle about X, so repeated
					// builds don't accumulate rotation.
					blade.Rotate(new Vector3(BladesOpening, 0f, 0f));

					blade.localScale = new Vector3(innerW, 0.6f, 0.6f);
				}
			}
			else
			{
				// A middle beam is created to carry the two half blades.
				_paf.CreateBeam(bay, BladesOrientation);

				// Each half is centred a quarter of the inner width from the middle, plus 0.025,
				// and scaled to half the width less 0.05; innerW 5.9 gives ±1.5 and 2.9.
				float pos = innerW / 4 + 0.025f;
				float sca = innerW / 2 - 0.05f;

				blPos.Clear();

				for (int i = 0; i < numBlade; ++i)
				{
					string gName = bay.Name + "_blade_" + i.ToString("00");
					Transform blade = RootBlade.Find(gName+"a");
					if(blade == null)
					{
						GameObject m = TypeBlade ? meshRefS : meshRefP;
						blade = Instantiate(m).transform;
						blade.gameObject.AddComponent<TagSelection>();
						blade.name = gName + "a";
						blade.parent = RootBlade;
						ObjData.FixShaders(blade.gameObject);
					}
					blade.GetComponent<Renderer>().material = refMat;
					blade.localPosition = bay.Pos3D + offset + new Vector3(-pos, innerH, offsetZ - i * bladeW);
					// Only the "a" half is recorded in blPos.
					blPos.Add(blade.localPosition);
					blade.localRotation = Quaternion.identity;
					blade.Rotate(new Vector3(BladesOpening, 0f, 0f));

					blade.localScale = new Vector3(sca, 0.6f, 0.6f);

					blade = RootBlade.Find(gName + "b");
					if(blade == null)
					{
						GameObject m = TypeBlade ? meshRefS : meshRefP;
						blade = Instantiate(m).transform;
						blade.gameObject.AddComponent<TagSelection>();
						blade.name = gName + "b";
						blade.parent = RootBlade;
						ObjData.FixShaders(blade.gameObject);
					}
					blade.GetComponent<Renderer>().material = refMat;
					blade.localPosition = bay.Pos3D + offset + new Vector3(pos, innerH, offsetZ - i * bladeW);
					blade.localRotation = Quaternion.identity;
					blade.Rotate(new Vector3(BladesOpening, 0f, 0f));

					blade.localScale = new Vector3(sca, 0.6f, 0.6f);
				}
			}
			// Removes indices beyond the new count and the variant not used now (whole blades when
			// split, halves when not); only indices 0–99 are checked.
			for (int i = 0; i < 100; ++i)
			{
				string bladeName = bay.Name + "_blade_" + i.ToString("00");
				Transform blade = RootBlade.Find(bladeName);
				if (blade != null && (i >= numBlade || bay.Width > len))
					DestroyImmediate(blade.gameObject);
				blade = RootBlade.Find(bladeName + "a");
				if (blade != null && (i >= numBlade || bay.Width <= len))
					DestroyImmediate(blade.gameObject);
				blade = RootBlade.Find(bladeName + "b");
				if (blade != null && (i >= numBlade || bay.Width <= len))
					DestroyImmediate(blade.gameObject);
			}
		}
		else
		{
			// Blades now run along the depth and are spaced across the width, rotated 90 degrees
			// about Y, with x increasing as the index grows.
			int numBlade = Mathf.FloorToInt(innerW / bladeW);
			if (this.gameObject.name.Contains("ONE"))
			{
				int numOld = Mathf.FloorToInt(innerW / bladeW);
				numBlade = numOld / 3 + (numOld % 3);
			}
			float offsetX = numBlade * bladeW / 2f - bladeW / 2;
			float len = TypeBlade ? bladeS : bladeP;
			if (bay.Depth <= len)
			{
				blPos.Clear();

				for (int i = 0; i < numBlade; ++i)
				{
					string gName = bay.Name + "_blade_" + i.ToString("00");
					Transform blade = RootBlade.Find(gName);
					if(blade == null)
					{
						GameObject m = TypeBlade ? meshRefS : meshRefP;
						blade = Instantiate(m).transform;
						blade.gameObject.AddComponent<TagSelection>();
						blade.name = gName;
						blade.parent = RootBlade;
						ObjData.FixShaders(blade.gameObject);
					}
					blade.GetComponent<Renderer>().material = refMat;
					blade.localPosition = bay.Pos3D + offset + new Vector3(i * bladeW - offsetX, innerH, 0);
					blPos.Add(blade.localPosition);
					blade.localRotation = Quaternion.identity;
					blade.Rotate(new Vector3(BladesOpening, 90, 0));
					blade.localScale = new Vector3(innerD, 0.6f, 0.6f);
				}
			}
			else
			{
				// Halves sit at ±pos along z, computed from innerD the same way as in the other
				// orientation.
				_paf.CreateBeam(bay, BladesOrientation);

				float pos = innerD / 4 + 0.025f;
				float sca = innerD / 2 - 0.05f;

				blPos.Clear();

				for (int i = 0; i < numBlade; ++i)
				{
					string gName = bay.Name + "_blade_" + i.ToString("00");
					Transform blade = RootBlade.Find(gName + "a");
					if (blade == null)
					{
						GameObject m = TypeBlade ? meshRefS : meshRefP;
						blade = Instantiate(m).transform;
						blade.gameObject.AddComponent<TagSelection>();
						blade.name = gName + "a";
						blade.parent = RootBlade;
						ObjData.FixShaders(blade.gameObject);
					}
					blade.GetComponent<Renderer>().material = refMat;
					blade.localPosition = bay.Pos3D + offset + new Vector3(i * bladeW - offsetX, innerH, pos);
					blPos.Add(blade.localPosition);
					blade.localRotation = Quaternion.identity;
					blade.Rotate(new Vector3(BladesOpening, 90, 0));

					blade.localScale = new Vector3(sca, 0.6f, 0.6f);

					blade = RootBlade.Find(gName + "b");
					if(blade == null)
					{
						GameObject m = TypeBlade ? meshRefS : meshRefP;
						blade = Instantiate(m).transform;
						blade.gameObject.AddComponent<TagSelection>();
						blade.name = gName + "b";
						blade.parent = RootBlade;
						ObjData.FixShaders(blade.gameObject);
					}
					blade.GetComponent<Renderer>().material = refMat;
					blade.localPosition = bay.Pos3D + offset + new Vector3(i * bladeW - offsetX, innerH, -pos);
					blade.localRotation = Quaternion.identity;
					blade.Rotate(new Vector3(BladesOpening, 90, 0));

					blade.localScale = new Vector3(sca, 0.6f, 0.6f);
				}
			}
			for (int i = 0; i < 100; ++i)
			{
				string bladeName = bay.Name + "_blade_" + i.ToString("00");
				Transform blade = RootBlade.Find(bladeName);
				if (blade != null && (i >= numBlade || bay.Depth > len))
					DestroyImmediate(blade.gameObject);
				blade = RootBlade.Find(bladeName + "a");
				if (blade != null && (i >= numBlade || bay.Depth <= len))
					DestroyImmediate(blade.gameObject);
				blade = RootBlade.Find(bladeName + "b");
				if (blade != null && (i >= numBlade || bay.Depth <= len))
					DestroyImmediate(blade.gameObject);
			}
		}

		// Children are read in sibling order. Because z falls while x rises with the index, which
		// end counts as min or max is swapped between the two orientations.
		if (_rootBlade.childCount > 0)
		{
			if (!_bladesOrientation)
			{
				_minBladePos = _rootBlade.GetChild(0).localPosition;
				_maxBladePos = _rootBlade.GetChild(_rootBlade.childCount-1).localPosition;
			}
			else
			{
				_maxBladePos = _rootBlade.GetChild(0).localPosition;
				_minBladePos = _rootBlade.GetChild(_rootBlade.childCount-1).localPosition;
			}
		}

		// hide bladas for emotions 
		if(_paf.transform.name.ToUpper().StartsWith("EMOTION"))
		{ 
			UpdateBladesRetraction();
		}
	}

	/// <summary>
	/// Fields must be read in the same order SaveOption writes them: bool, float, bool, float.
	/// </summary>
	public void LoadOption(BinaryReader buf)
	{
		TypeBlade = buf.ReadBoolean();
		BladesOpening = buf.ReadSingle();
		BladesOrientation = buf.ReadBoolean();
		BladesRetract = buf.ReadSingle();
	}
	
	public void SaveOption(BinaryWriter buf)
	{
		buf.Write(TypeBlade);
		buf.Write(BladesOpening);
		buf.Write(BladesOrientation);
		buf.Write(BladesRetract);
	}
	/// <summary>
	/// SetConfig casts by position, so the list must hold the opening first and the material
	/// second.
	/// </summary>
	public ArrayList GetConfig()
	{
		ArrayList al = new ArrayList();
		al.Add(BladesOpening);
		al.Add(refMat);
		return al;
	}
	public void SetConfig(ArrayList al)
	{
		var i = 0;
		BladesOpening = (float)al[i++];
		refMat = (Material)al[i++];
	}

	/// <summary>
	/// Gives every child the same Euler rotation, discarding any earlier rotation; the zero
	/// quaternion is fully overwritten by the eulerAngles assignment.
	/// </summary>
	private void UpdateBladesOrientation()
	{
		Vector3 angles;
		Quaternion q = new Quaternion(0,0,0,0);
		if (BladesOrientation)
			angles = new Vector3(BladesOpening, 0, 0);
		else
			angles = new Vector3(BladesOpening, 90, 0);
		q.eulerAngles = angles;
		foreach (Transform t in RootBlade)
		{
			t.localRotation = q;
		}
	}

	/// <summary>
	/// Shifts every blade toward the min end by up to 88% of the recorded range, then clamps each
	/// blade into a stacked slot spaced by 12% of the range divided by the blade count. Example:
	/// range 4, retract 50, 10 blades gives move 1.76 and spacing 0.048.
	/// </summary>
	private void UpdateBladesRetraction()
	{
		int childCounter = 0;
		foreach (Transform t in RootBlade)
		{
			childCounter++;
		}

		float move, sign;
		if (BladesOrientation)
		{
			// Child k is capped at maxZ - spacing*k and floored at minZ + spacing*(n-1-k), so
			// fully retracted blades pile up in order without overlapping.
			float range = _maxBladePos.z - _minBladePos.z;
			
			move = range * 0.88f * _bladesRetract / 100f;
			sign = range * 0.12f / childCounter;

			int counter = 0;
			foreach (Transform t in RootBlade)
			{
				Vector3 pos = t.localPosition;
				pos.z -= move;
				float max = _maxBladePos.z - sign * counter;
				if (pos.z > max)
					pos.z = max;
				float min = _minBladePos.z + sign * (childCounter - 1 - counter);
				if (pos.z < min)
					pos.z = min;
				t.localPosition = pos;
				counter++;
			}
		}
		else
		{
			// Mirrors the z case; because x rises with the index, the cap uses (n-1-k) and the
			// floor uses k.
			float range = _maxBladePos.x - _minBladePos.x;
			
			move = range * 0.88f * _bladesRetract / 100f;
			sign = range * 0.12f / childCounter;

			int counter = 0;
			foreach (Transform t in RootBlade)
			{
				Vector3 pos = t.localPosition;
				pos.x -= move;
				float max = _maxBladePos.x - sign * (childCounter - 1 - counter);
				if (pos.x > max)
					pos.x = max;
				float min = _minBladePos.x + sign * counter;
				if (pos.x < min)
					pos.x = min;
				t.localPosition = pos;
				counter++;
			}
		}
	}

	void UpdateBladesDir(bool b)
	{
		BladesOrientation = b;
	}
}
