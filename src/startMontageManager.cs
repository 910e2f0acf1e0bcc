/*
 * Runs the start screen of the montage: it registers itself on the global PC holder, tracks module
 * authorizations, and switches the background image, grid and eraser between menu and montage
 * states. Importing a photo opens a native file dialog. A coroutine then loads the chosen file,
 * shrinks it to fit 1920 by 1080, installs it as the montage background and opens the starter
 * menu. Static helpers find the main camera and the floor-shadow object by fixed scene paths and
 * switch or query HBAO, bloom, highlighting and floor shadows.
 */
using System;
using System.Collections;
using System.Reflection;
using Zalnorel;
using Zalnorel.Global;
using Zalnorel.Tools;
using ExifLib;
using UnityEngine;
using Zalnorel.Parametres.Tarif;

public class StartMontageManager : MonoBehaviour
{
	// Variables

	private Texture bkupTexture;
	/// <summary>
	/// Holds the imported photo; each import creates a new texture, which is then handed to the
	/// montage background.
	/// </summary>
	private Texture2D _textureTemp;
	public GameObject m_mainCam;
	public GameObject mBackGrid;
	public GameObject m_eraser;
	[HideInInspector]
	public bool InExitRequest;

	/// <summary>
	/// Set by module authorization callbacks, keyed by module name.
	/// </summary>
	private bool _authClientsFile = false;
	private bool _authPhotoPerso = false;

	private void Awake()
	{
		// The reference checks only log errors; they do not stop startup.
		PC.startMontageManager = this;
		if(m_mainCam == null)
		{
			Debug.LogError(MethodBase.GetCurrentMethod().DeclaringType.Name + ":" + MethodBase.GetCurrentMethod().Name + " > mainCam" + PC.MISSING_REF);
		}
		if(mBackGrid == null)
		{
			Debug.LogError(MethodBase.GetCurrentMethod().DeclaringType.Name + ":" + MethodBase.GetCurrentMethod().Name + " > BackGrid" + PC.MISSING_REF);
		}
		if(m_eraser == null)
		{
			Debug.LogError(MethodBase.GetCurrentMethod().DeclaringType.Name + ":" + MethodBase.GetCurrentMethod().Name + " > Eraser" + PC.MISSING_REF);
		}

		// Paired with the removal in OnDestroy so a destroyed component stops receiving callbacks.
		ModulesAuthorization.moduleAuth += AuthorizePlugin;
	}

	private void OnDestroy()
	{
		ModulesAuthorization.moduleAuth -= AuthorizePlugin;
	}

	private void OnEnable()
	{
		if (Zalnorel.Global.PC.objMontage)
		{
			// Whenever this component is enabled and the montage object exists, the quick-save
			// project and client names are cleared.
			Zalnorel.Global.PC.objMontage.m_quicksave_project = "";
			Zalnorel.Global.PC.objMontage.m_quicksave_client = "";
		}
	}

	void Start()
	{
		Screen.autorotateToPortrait = false;
	}

	// Load a 'standalone' picture through a path
	IEnumerator LoadStandaloneImg(string s)
	{
		// The path is turned into an absolute URI so WWW can read a local file.
		Uri uri = new Uri(s);

		using(WWW www = new WWW(uri.AbsoluteUri))
		{
			yield return www;

			if(!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("LoadStandaloneImg " + www.error);
			}
			else
			{
				// EXIF data is only logged here; its orientation is not applied to the texture.
				JpegInfo info = ExifReader.ReadJpeg(www.bytes, "Foo");
				Debug.Log("EXIF: " + info.Orientation);
				Debug.Log("EXIF: " + info.Model);

				// The 1x1 size is replaced by LoadImageIntoTexture with the image's own
				// dimensions.
				_textureTemp = new Texture2D(1, 1);
				www.LoadImageIntoTexture(_textureTemp);
			
				yield return new WaitForEndOfFrame(); 
							
				// Only images wider than 1920 or taller than 1080 are resampled, to the size
				// ResizeImagePreservingRatio returns for that box; Apply uploads the changed
				// pixels.
				if(_textureTemp.width > 1920 || _textureTemp.height > 1080)
				{
					Rect r = ImgUtils.ResizeImagePreservingRatio(_textureTemp.width, _textureTemp.height, 1920f, 1080f);
							
					ImgUtils.Point(_textureTemp, (int) r.width, (int) r.height);
					_textureTemp.Apply();
				}

				// The background is set first, then after a frame the background camera is
				// switched off and the scene initialised.
				MontageController.sm.SetBackground(_textureTemp, false, s);
				
				yield return new WaitForEndOfFrame(); 
				CamLoupeUpdater.Instance.ActiveBackGroundCamera(false);

				PC.objSceneControl.Init();
				PC.objGUIMenuMain.SetStarter(true, false, false);
				
				Debug.Log("OLD: LEFT MENU DISPLAY");
				www.Dispose();
				yield return new WaitForEndOfFrame();
			}

			// Memory clearing and the switch to day lighting run whether or not the download
			// failed.
			yield return MemoryController.ClearMemory();
		}

		PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
	}

	public void SwitchToStartMode(bool on)
	{
		// Passing false only disables the component; the background, grid and eraser change only
		// when entering start mode.
		this.enabled = on;
		if(on)
		{
			GameObject.Find("backgroundImage").GetComponent<BgImgManager>().DisableBackGroundImage();
			mBackGrid.GetComponent<BackGridManager>().SetMenuMode();

			if (!UsefullData.lowTechnologie)
			{
				m_eraser.GetComponent<EraserV2>().SetVisible(false);
			}
		}
	}

	public void SwitchToInGameMode(bool takePhoto = false, bool importPhoto = false, bool displaySamplePictures = false)
	{
		this.enabled = true;
		// The current background texture is saved, then cleared, so it can be put back if the
		// import is abandoned.
		bkupTexture = GameObject.Find("backgroundImage").GetComponent<BgImgManager>().GetBgRawImage().texture;
		GameObject.Find("backgroundImage").GetComponent<BgImgManager>().GetBgRawImage().texture = null;
		mBackGrid.GetComponent<BackGridManager>().SetMenuMode();

		if (!UsefullData.lowTechnologie)
		{
			m_eraser.GetComponent<EraserV2>().SetVisible(false);
		}
		
		// With neither takePhoto nor importPhoto, only the menu state above is applied;
		// displaySamplePictures is not read here.
		if (!takePhoto)
		{
			if (importPhoto)
			{
				if (!OpenFile())
				{
					this.enabled = false;
					GameObject.Find("backgroundImage").GetComponent<BgImgManager>().GetBgRawImage().texture = bkupTexture;
					mBackGrid.GetComponent<BackGridManager>().SetMontageMode();

					if (!UsefullData.lowTechnologie)
					{
						m_eraser.GetComponent<EraserV2>().SetVisible(true);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Hides MonoBehaviour.enabled with a pass-through, so setting it through this type acts like
	/// the base property.
	/// </summary>
	public new bool enabled
	{
		get
		{
			return base.enabled;
		}
		set
		{
			base.enabled = value;
		}
	}

	public bool OpenFile()
	{
		// A wildcard entry sits alongside the image extensions, so any file can be picked.
		string path = NativePanels.OpenFileDialog(new[] { "jpg", "jpeg", "png", "*" });
		
		DbgTools.Log("GUIStart.OpenFile", path);
		// An empty path means the dialog was cancelled and false is returned; true is returned after the
		// load starts, and the coroutine's result is not reported back.
		if(string.IsNullOrEmpty(path))
			return false;
		
		StartCoroutine(LoadStandaloneImg(path));
		
		return true;
	}
	
	/****************************************************************/
	/*                          Plug-in                             */
	/****************************************************************/
	private void AuthorizePlugin(string name, bool auth)
	{
		// Other module names are ignored; a later call with the same name overwrites the flag.
		if (name == "photo_perso")
		{
			_authPhotoPerso = auth;
		}

		if (name == "dossier_client")
		{
			_authClientsFile = auth;
		}
	}
	
	/****************************************************************/
	/*                          Methods                             */
	/****************************************************************/
	public static void ActivatePostProcessEffects(bool on)
	{
		// One switch for all four effects, though HBAO can stay off after a frame-rate warning and
		// bloom outside night mode.
		ActivateHBAO(on);
		ActivateAmplifyBloom(on);
		ActivateHighlightingSystem(on);
		ActivateFloorShadows(on);
	}

	public static void ActivateFloorShadows(bool on)
	{
		// The scene path is fixed; only a missing final floorShadows child is tolerated.
		Transform floorShadow = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("lightEffects").Find("floorShadows");
		if (floorShadow != null)
		{
			floorShadow.gameObject.SetActive(on);
		}
	}
	public static bool IsFloorShadows()
	{
		// Reports the object's own active flag, not whether its parents are active; false if the
		// object is missing.
		Transform floorShadow = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("lightEffects").Find("floorShadows");
		if (floorShadow != null)
		{
			return floorShadow.gameObject.activeSelf;
		}
		return false;
	}

	public static void ActivateHBAO(bool on, bool force = false)
	{
		Transform cam = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("camPivot").Find("mainCam");
		if (cam != null)
		{
			var hbaoImg = cam.GetComponent<HBAO>();
			if (hbaoImg != null)
			{
				// HBAO runs only when requested and either forced or with no pending frame-rate
				// warning; e.g. on true, force false with a warning set leaves it off.
				hbaoImg.enabled = on && (force || !ObjInstanciation.FrameRateWarning);
				
				if (hbaoImg.enabled)
				{
					// Once HBAO is running, the pending warning is cleared.
					ObjInstanciation.FrameRateWarning = false;
				}
			}
		}
		// The frame-rate counter restarts on every call, whether or not the camera was found.
		ObjInstanciation.CounterFrameRate = 0;
	}
	
	public static bool IsHBAO()
	{
		// A missing camera or component gives false, the same as a disabled effect.
		Transform cam = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("camPivot").Find("mainCam");
		if (cam != null)
		{
			var hbaoImg = cam.GetComponent<HBAO>();
			if (hbaoImg != null)
			{
				return hbaoImg.enabled;
			}
		}
		return false;
	}

	public static void ActivateAmplifyBloom(bool on){
		
		Transform cam = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("camPivot").Find("mainCam");
		if(cam != null)
		{
			var amplify_Bloom = cam.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
			if(amplify_Bloom != null)
			{
				// Bloom is enabled only when on is true and the montage state reports night mode.
				amplify_Bloom.enabled = on && Zalnorel.Global.PC.objMontage.GetSM().NightMode;
			}
		}
	}
	public static bool IsAmplifyBloom()
	{
		Transform cam = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("camPivot").Find("mainCam");
		if (cam != null)
		{
			var amplify_Bloom = cam.GetComponent<UnityStandardAssets.ImageEffects.Bloom>();
			if (amplify_Bloom != null)
			{
				return amplify_Bloom.enabled;
			}
		}
		return false;
	}

	public static void ActivateHighlightingSystem(bool on){
		
		Transform cam = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("camPivot").Find("mainCam");
		if(cam != null)
		{
			var highlight = cam.GetComponent<HighlightingSystem.HighlightingRenderer>();
			if(highlight != null)
			{
				highlight.enabled = on;
			}
		}
	}
	public static bool IsHighlightingSystem()
	{
		Transform cam = GameObject.Find("MainWithLibs").transform.Find("MainScene").Find("camPivot").Find("mainCam");
		if (cam != null)
		{
			var highlight = cam.GetComponent<HighlightingSystem.HighlightingRenderer>();
			if (highlight != null)
			{
				return highlight.enabled;
			}
		}
		return false;
	}
}
