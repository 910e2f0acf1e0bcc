using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewGUIMenuBase : MonoBehaviour, NewGUIMenuInterface {
	private static GUIStyle _guiStyleUnselected=null;
	private static GUIStyle _guiStyleSelected=null;
	private static Font _font=null;
	// variables liées au background noir pour la classe
	private static Texture2D _bgShadowBlack=null, _bgShadowBlack1=null, _bgShadowBlack2=null, _bgShadowBlack3=null, _bgShadowBlack4=null;
	private static Texture2D _bgShadowWhite=null, _bgShadowTransparency=null;
	
	// pour les deux boutons en bas
	private static Texture2D _texBackgroundLowerButtons=null, _texBackgroundOkButton=null;
	private static Texture2D _texLeftButton_active=null, _texLeftButton_idle=null, _texRightButton_active=null, _texRightButton_idle=null, _texOKButton_active=null, _texOKButton_idle=null;
	private ObjInteraction aiScript;

	// les variables spécifiques à la classe
	public static int CMargin = 10;
	public static int CTitle = 28;
	protected List<NewGUIItemBase> ItemActions;

	[HideInInspector] public GUIMenuAnimation MenuAnimation;
	[HideInInspector] public Rect RectBackground, RectTitle, RectView, RectLowerButtons;

	// Chaînes de caractère à afficher en guise de titres.
	[HideInInspector] public string TitleMenuLeft,TitleMenuCentered,TitleMenuRight;
	[HideInInspector] public string TextButtonOK;
	
	// variable pour le background
	private Texture2D _bgTexture; private bool _bgStretchMode=true;

	// prédéfinition d'un skin spécifique à utiliser en toute circonstance
	private static GUISkin _skin=null;

	// La variable principale que l'on va modifier pour piloter le menu à distance : l'objet concerné
	private GameObject _gameObjectToConfigure;
	public GameObject GameObjectToConfigure {
		get {return _gameObjectToConfigure;}
		set {_gameObjectToConfigure=value;}
	}
	public Function_OS3D FunctionToConfigure { get; set; }

	// par exemple, menu contextuel ou pas?
	public bool _menuHiddenMode=false;
	public bool MenuHiddenMode {
		get {return _menuHiddenMode;}
		set {_menuHiddenMode=value;}
	}

	// pour la concaténation des menus liés les uns avec les autres (délimite la portion de screen utilisée par les menus sous le menu)
	private NewGUIMenuBase _upperMenu=null, _lowerMenu=null;
	public NewGUIMenuBase UpperMenu {
		get {return _upperMenu;}
		set {_upperMenu=value;}
	}
	public NewGUIMenuBase LowerMenu {
		get {return _lowerMenu;}
		set {
			_lowerMenu=value;
			if (_lowerMenu!=null) {
				_lowerMenu.UpperMenu=this;
			}
		}
	}
	// position du menu à l'écran (décalages)
	public int MenuPosX { get; set;}
	public int MenuPosY { get; set; }
	public int MenuWidth { get; set; }
	private int _menuHeight;
	public int MenuHeight {
		get { return _menuHeight; }
		set { _menuHeight=value; }
	}
	private bool ignoreNextFrame;
	protected bool _displayGUI;

	// lors de l'initialisation de cette partie
	protected void Awake () {

		CTitle = Mathf.FloorToInt (28); // je n'utilise pas la variable "defaultFontSize" dans le soucis de ne pas induire de lourdeurs d'instanciation

		// tout le nécessaire pour animer le menu !
		MenuAnimation=new GUIMenuAnimation();
		
		RectBackground = new Rect();
		RectLowerButtons = new Rect();
		
		ItemActions= new List<NewGUIItemBase> ();
		
		TitleMenuLeft=""; TitleMenuCentered="Menu";
		MenuPosX = 0; MenuPosY = 0; MenuWidth = 0; MenuHeight = 50;
		TextButtonOK="OK";
	}

	// supprimer les actions lors de la destruction
	protected void OnDestroy () {
		DestroyActions ();
	}

	// Invoked when the object is made active by MonoBehaviour
	protected void OnEnable () {
		// Update the settings and description of the object pointed at
		ExecuteAction(NewGUIItemAction.NewSelectedObject,null);
		// Trigger the function MenuActivate now that the object to configure might be different and that the settings must be updated accordingly
		ExecuteAction(NewGUIItemAction.MenuActivate,null);
		
		// Ensure everything is valid and updated when needed
		if (GameObjectToConfigure!=Zalnorel.Global.PC.objObjInteraction.SelectedObject) {
			// mettre à jour l'objet
			GameObjectToConfigure=Zalnorel.Global.PC.objObjInteraction.SelectedObject;
			// supprimer toutes les actions existantes et ainsi sans actions prédéfinies recréer toutes les actions existantes (vu que l'objet a été changé)
			DestroyActions(); CreateActions();
			// Ré déclencher le démarrage de ces actions
			ExecuteAction(NewGUIItemAction.MenuActivate,null);
			// attribuer le contrÃ´le aux sous menus:
			if (LowerMenu==null || !LowerMenu.DisplayGUI) {
				ExecuteAction(NewGUIItemAction.MenuFocusOn,null);
			}
		} else {
			// rebâtir les menus
			ExecuteAction(NewGUIItemAction.MenuRebuild,null);
		}

		UsefullEvents.OnResizingWindow	+= SetRectsOnResize;
		UsefullEvents.OnResizeWindowEnd	+= SetRectsOnResize;
	}

	protected void OnDisable () {

		UsefullEvents.OnResizingWindow	-= SetRectsOnResize;
		UsefullEvents.OnResizeWindowEnd	-= SetRectsOnResize;


		ExecuteAction(NewGUIItemAction.MenuDeactivate,null);
	}

	
	// lors de l'initialisation de cette partie
	protected void Start () {
		aiScript = Camera.main.GetComponent<ObjInteraction>();
		if (_bgTexture==null) {
			GUIMenu.MenuColors[] menuColors=Zalnorel.Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active);
			SetBackgroundColor(menuColors[2].Normal);
		}
		// attributions que pour un seul type de style: on se base simplement sur le skin courant
		if (_guiStyleUnselected==null) {
			// chargement de la police la plus simple d'utilisation à savoir Unbuntu-M
			GUIMenu.MenuColors[] menuColors=Zalnorel.Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active);
			_font = Resources.Load<Font>("gui/fonts/Ubuntu-M");
			
			// création du style non actif initial
			_guiStyleUnselected = new GUIStyle();
			_guiStyleUnselected.font = _font;
			_guiStyleUnselected.fontSize = 0;	// taille en accord avec tous les éléments du menu
			_guiStyleUnselected.alignment = TextAnchor.MiddleCenter;
			_guiStyleUnselected.clipping = TextClipping.Clip;
			_guiStyleUnselected.imagePosition = ImagePosition.ImageAbove;
			_guiStyleUnselected.richText = true;
			_guiStyleUnselected.stretchWidth = true;
			_guiStyleUnselected.stretchHeight = true;
			_guiStyleUnselected.wordWrap = false;
			_guiStyleUnselected.normal.textColor = menuColors[2].TextNormal;
			_guiStyleUnselected.hover.textColor = menuColors[2].TextActive;
			
			// Indicate the 'on' version of the style
			_guiStyleUnselected.onNormal.background = _guiStyleUnselected.normal.background;
			_guiStyleUnselected.onNormal.textColor = _guiStyleUnselected.normal.textColor;
			_guiStyleUnselected.onHover.background = _guiStyleUnselected.hover.background;
			_guiStyleUnselected.onHover.textColor = _guiStyleUnselected.hover.textColor;
			
			// remplissage du style actif	(active)
			_guiStyleSelected = new GUIStyle();
			_guiStyleSelected.font = _font;
			_guiStyleSelected.fontSize = 0;	// taille en accord avec tous les éléments du menu
			_guiStyleSelected.alignment = TextAnchor.MiddleCenter;
			_guiStyleSelected.clipping = TextClipping.Clip;
			_guiStyleSelected.imagePosition = ImagePosition.ImageAbove;
			_guiStyleSelected.richText = true;
			_guiStyleSelected.stretchWidth = true;
			_guiStyleSelected.stretchHeight = true;
			_guiStyleSelected.wordWrap = false;
			_guiStyleSelected.normal.background = GUIMenu.GetBackground(menuColors[2].Active);
			_guiStyleSelected.normal.textColor = menuColors[2].TextActive;
			_guiStyleSelected.hover.background = GUIMenu.GetBackground(menuColors[2].Active); ;
			_guiStyleSelected.hover.textColor = menuColors[2].TextHover;
			
			// Indicate the 'on' version of the style
			_guiStyleSelected.onNormal.background = _guiStyleUnselected.onNormal.background;
			_guiStyleSelected.onNormal.textColor = _guiStyleUnselected.onNormal.textColor;
			_guiStyleSelected.onHover.background = _guiStyleUnselected.onHover.background;
			_guiStyleSelected.onHover.textColor = _guiStyleUnselected.onHover.textColor;
		
			// chargement des textures gauche et droite pour les boutons de menu
			_texLeftButton_active = Resources.Load<Texture2D>("NewGUI/Designer_VALIDER_gauche_active");
			_texLeftButton_idle = Resources.Load<Texture2D>("NewGUI/Designer_VALIDER_gauche_idle");
			_texRightButton_active = Resources.Load<Texture2D>("NewGUI/Designer_VALIDER_droit_active");
			_texRightButton_idle = Resources.Load<Texture2D>("NewGUI/Designer_VALIDER_droit_idle");
			_texOKButton_idle = Resources.Load<Texture2D>("NewGUI/Designer_VALIDER_centre_idle");
			_texOKButton_active = Resources.Load<Texture2D>("NewGUI/Designer_VALIDER_centre_active");
		}

		// chargement des textures de background pour les boutons OK+- en bas du menu
		if (_texBackgroundOkButton==null&&Zalnorel.Global.PC.objGUIMenu!=null) {
			
			Color background=Zalnorel.Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active)[2].Normal;
			
			// 1ere texture, récupération du cercle à l'intérieur d'une image de taille sufisante
			_texBackgroundOkButton=new Texture2D(70, 70, TextureFormat.ARGB32, false, false);
			for(int y=0; y<_texBackgroundOkButton.height; y++)
			{
				for(int x=0; x<_texBackgroundOkButton.width; x++)
				{
					_texBackgroundOkButton.SetPixel(x, y, Color.clear);
				}
			}
			int cx, cy, r;
			cx = _texBackgroundOkButton.width/2;
			cy = _texBackgroundOkButton.height/2;
			r = cx;
			for (int x = 0; x <= r; ++x) {
				int Y = (int) Mathf.Ceil (Mathf.Sqrt(r * r - x * x));
				for (int y = 0; y <= Y; ++y) {
					int left = cx - x, right = cx + x, down = cy - y, up = cy + y;
					_texBackgroundOkButton.SetPixel(right, up, background);
					_texBackgroundOkButton.SetPixel(left, up, background);
					_texBackgroundOkButton.SetPixel(right, down, background);
					_texBackgroundOkButton.SetPixel(left, down, background);
				}
			}
			_texBackgroundOkButton.Apply();
			
			// 2eme image pour les demi cercles avec tout à l'intérieur
			_texBackgroundLowerButtons=new Texture2D(87, 17, TextureFormat.ARGB32, false, false);
			for(int y=0; y<_texBackgroundLowerButtons.height; y++)
			{
				for(int x=0; x<_texBackgroundLowerButtons.width; x++)
				{
					_texBackgroundLowerButtons.SetPixel(x, y, Color.clear);
				}
			}
			cx = 43;
			cy = 43;
			r = cx;
			for (int x = 0; x <= r; ++x) {
				int Y = (int) Mathf.Ceil (Mathf.Sqrt(r * r - x * x));
				for (int y = 0; y <= Y; ++y) {
					int left = cx - x, right = cx + x, down = cy - y, up = cy + y;
					if (up>=0&&up<_texBackgroundLowerButtons.height) {
						_texBackgroundLowerButtons.SetPixel(right, up, background);
						_texBackgroundLowerButtons.SetPixel(left, up, background);
					}
					if (down>=0&&down<_texBackgroundLowerButtons.height) {
						_texBackgroundLowerButtons.SetPixel(right, down, background);
						_texBackgroundLowerButtons.SetPixel(left, down, background);
					}
				}
			}
			_texBackgroundLowerButtons.Apply();
		}
		
		// si on s'est connecté à l'objet dans un état d'animation de fermeture, on passe à un état neutre (menu complétement masqué)
		if (MenuAnimation.Status==MenuAnimationMode.Closing) {
			MenuAnimation.Status=MenuAnimationMode.Idle;
			MenuAnimation.Offset=0.0f;
		}

		foreach(NewGUIItemBase itemAction in ItemActions) {
			itemAction.Start();
		}
	}

	// on anime le menu
	protected void FixedUpdate () {
		// ici on va animer la partie coulissante du menu, les lags auront plus d'utilité ici!
		if (DisplayGUI || MenuAnimation.Status!=MenuAnimationMode.Idle) {
			if(MenuAnimation.AnimatePanel()){
				SetRectsOnResize();
			}
		}
		// si on arrive à ne plus être affiché, on coupe l'update du script
		if (!DisplayGUI&&MenuAnimation.Status==MenuAnimationMode.Idle) {
			if (LowerMenu==null || !LowerMenu.DisplayGUI) {
				this.enabled=false;
			}
		}

		foreach(NewGUIItemBase itemAction in ItemActions) {
			itemAction.FixedUpdate();
		}
	}

	protected void Update () {
		foreach(NewGUIItemBase itemAction in ItemActions) {
			itemAction.Update();
		}
	}
	protected void LateUpdate () {
		foreach(NewGUIItemBase itemAction in ItemActions) {
			itemAction.LateUpdate();
		}
	}

	// Mise à jour du rendu de l'interface utilisateur avec ses événements
	// bg background
	public void OnGUI () {
		GUISkin ancienSkin=GUI.skin;
		GUI.skin=_skin;
		// le menu doit être actif pour entrer dans cette routine?
		if (DisplayGUI||MenuAnimation.Status!=MenuAnimationMode.Idle) {
			if(aiScript.NotDragging){

				bool isOnBlinkCycle=Time.time%1.0f>0.5f;
				
				NewGUIMenuBase menu=this;
				// récupèrer le plus haut menu en terme de hiérarchie
				while (menu.UpperMenu!=null) {
					menu=menu.UpperMenu;
				}
				// déterminé le menu le plus bas suffisement actif pour recevoir les événements utilisateurs
				while (menu.LowerMenu!=null && menu.LowerMenu.DisplayGUI) {
					menu=menu.LowerMenu;
				}
				// afin de pas rater le début un petit peu décalé (inertie du coulissement des menus)
				NewGUIMenuBase menuRoot=menu;
				while (menuRoot.LowerMenu!=null && menuRoot.LowerMenu.MenuAnimation.Status==MenuAnimationMode.Closing) {
					menuRoot=menuRoot.LowerMenu;
				}
				bool canceable=(menuRoot==this);

				if(!menu.DisplayGUI){
					canceable=false;
				}

				// update bottom lower button rect
				RectLowerButtons.Set(Screen.width/2.0f,(RectBackground.yMax),0,32);

				float fullBottomWidth = _texLeftButton_active.width+_texOKButton_active.width+_texRightButton_active.width;
				RectLowerButtons.width += fullBottomWidth;
				RectLowerButtons.x -= fullBottomWidth/2;

				// récupèrer la couleur initiale
				Color ancienCouleur=GUI.color;
				// injecter la nouvelle couleur (affiner avec les paramètres de couleurs qui viennent plus tard)
				GUI.color=new Color(ancienCouleur.r,ancienCouleur.g,ancienCouleur.b, ancienCouleur.a);
				
				// créer une fenêtre popup de dimension sufisemment grande pour accooder plusieurs items
				Rect rectPrincipale=new Rect(0, GetMenuPosition(),RectBackground.width,RectTitle.height+RectView.height + (canceable?RectLowerButtons.height:0) );
				Vector2 vectorOffsetScrollView=new Vector2(0,0);

				GUI.BeginScrollView(rectPrincipale,vectorOffsetScrollView,RectBackground);

				// on dessine le titre, la zone de travail et le rouge en bas
				Rect rectBackTitle=new Rect(RectTitle.x,RectTitle.y+Mathf.CeilToInt(RectBackground.height-MenuHeight),RectTitle.width,RectTitle.height);
				GUI.DrawTexture(rectBackTitle,GUIMenu.GetBackground(Color.white),ScaleMode.StretchToFill);
				GUI.color=new Color(ancienCouleur.r,ancienCouleur.g,ancienCouleur.b, ancienCouleur.a);
				
				// les labels de gauche centré et droite
				GUI.Label(rectBackTitle,TitleMenuLeft,"labelTitleLeft");
				GUI.Label(rectBackTitle,TitleMenuCentered.ToUpper(),"labelTitleCentered");
				GUI.Label(rectBackTitle,TitleMenuRight,"labelTitleRight");

				// titre du bas (comme un événement d'action directe)
				if (canceable) {

					bool overCursor=Zalnorel.Global.PC.In.CursorOnUI(RectLowerButtons);

					bool hasDown=false; 

					float posX = (Screen.width-RectLowerButtons.width)/2;


					Rect rectLeftButton = new Rect(posX, RectBackground.yMax,_texLeftButton_active.width, RectLowerButtons.height);

					posX+=_texLeftButton_active.width;

					if(RectLowerButtons.xMin>rectLeftButton.xMin)
						RectLowerButtons.xMin=rectLeftButton.xMin;
					if(RectLowerButtons.xMax<rectLeftButton.xMax)
						RectLowerButtons.xMax=rectLeftButton.xMax;

					GUI.DrawTexture(rectLeftButton, !isOnBlinkCycle|overCursor?_texLeftButton_active:_texLeftButton_idle);

					Rect rectOkButton = new Rect(posX, RectBackground.yMax,_texOKButton_active.width, RectLowerButtons.height);

					posX+=_texOKButton_active.width;

					if(RectLowerButtons.xMin>rectOkButton.xMin)
						RectLowerButtons.xMin=rectOkButton.xMin;
					if(RectLowerButtons.xMax<rectOkButton.xMax)
						RectLowerButtons.xMax=rectOkButton.xMax;

					GUI.DrawTexture(rectOkButton, !isOnBlinkCycle|overCursor?_texOKButton_active:_texOKButton_idle);
					hasDown|=GUI.Button(rectOkButton,TextButtonOK.ToUpper(),"newMenuButtons_OK");

					Rect rectRightButton = new Rect(posX, RectBackground.yMax,_texRightButton_active.width, RectLowerButtons.height);

					posX+=_texRightButton_active.width;

					if(RectLowerButtons.xMin>rectRightButton.xMin)
						RectLowerButtons.xMin=rectRightButton.xMin;
					if(RectLowerButtons.xMax<rectRightButton.xMax)
						RectLowerButtons.xMax=rectRightButton.xMax;

					GUI.DrawTexture(rectRightButton, !isOnBlinkCycle|overCursor?_texRightButton_active:_texRightButton_idle);


					if (hasDown&&!ignoreNextFrame) {
						ExecuteAction(NewGUIItemAction.MenuOK,null);
						ignoreNextFrame=true;
					} else {
						if (!Zalnorel.Global.PC.In.Click1Hold()) {
							ignoreNextFrame=false;
						}
					}

				}


				// en revanche le contenant des items des menus
				Rect rectViewLocation=new Rect(RectView.x, RectView.y+(RectBackground.height-MenuHeight), RectView.width, RectView.height);
				if (_bgStretchMode) {
					GUI.DrawTexture(rectViewLocation,_bgTexture,ScaleMode.StretchToFill);
				} else {
					_bgTexture.wrapMode=TextureWrapMode.Repeat;
					GUI.DrawTextureWithTexCoords(rectViewLocation,_bgTexture,new Rect( 0,0,RectBackground.width/_bgTexture.width,RectBackground.height/_bgTexture.height));
				}
				
				// déployer et actionner l'ensemble des items ajoutés au menu en cours
				foreach(NewGUIItemBase itemAction in ItemActions) {
					if (itemAction.Display()&&Event.current.type==EventType.Repaint) {
						ExecuteAction(itemAction.Action,null);
					}
				}
				
				GUI.EndScrollView();
				
				// pour le fond noir semi transparent placé en bas du menu (et des menus en dessous)
				if (_bgShadowBlack==null) {
					_bgShadowBlack=GUIMenu.GetBackground(new Color(0.11764706f,0.11764706f,0.11764706f,1f));
					_bgShadowWhite=GUIMenu.GetBackground(new Color(0.98039216f,0.98039216f,0.98039216f,1f));
					_bgShadowTransparency=GUIMenu.GetBackground(new Color(0.11764706f, 0.11764706f, 0.11764706f, 0.5f));
					_bgShadowBlack1=GUIMenu.GetBackground(new Color(0.11764706f, 0.11764706f, 0.11764706f, 0.0627451f));
					_bgShadowBlack2=GUIMenu.GetBackground(new Color(0.11764706f, 0.11764706f, 0.11764706f, 0.047058824f));
					_bgShadowBlack3=GUIMenu.GetBackground(new Color(0.11764706f, 0.11764706f, 0.11764706f, 0.03137255f));
					_bgShadowBlack4=GUIMenu.GetBackground(new Color(0.11764706f, 0.11764706f, 0.11764706f, 0.015686275f));
				} else {
					// pour le fond le plus bas (s'il est activé)
					if (LowerMenu==null || !LowerMenu.DisplayGUI && LowerMenu.MenuAnimation.Status==MenuAnimationMode.Idle) {
						Rect rect=new Rect(RectBackground.x, GetMenuPosition()+GetMenuHeight(), RectBackground.width, 1);
						GUI.DrawTexture(rect, _bgShadowWhite, ScaleMode.StretchToFill);
						rect.y+=rect.height;
						GUI.DrawTexture(rect, _bgShadowTransparency, ScaleMode.StretchToFill);
					}
					Rect rowShadow=new Rect(RectBackground.x,RectView.y+(RectBackground.height-MenuHeight),RectBackground.width,2);
					GUI.DrawTexture(rowShadow, _bgShadowBlack1, ScaleMode.StretchToFill);
					rowShadow.y+=rowShadow.height;
					GUI.DrawTexture(rowShadow, _bgShadowBlack2, ScaleMode.StretchToFill);
					rowShadow.y+=rowShadow.height;
					GUI.DrawTexture(rowShadow, _bgShadowBlack3, ScaleMode.StretchToFill);
					rowShadow.y+=rowShadow.height;
					GUI.DrawTexture(rowShadow, _bgShadowBlack4, ScaleMode.StretchToFill);
				}
				
				// récupèrer l'ancienne couleur
				GUI.color=ancienCouleur;
			}
		}
		GUI.skin=ancienSkin;
	}

	// pour savoir si les menus sont affichés
	public virtual bool DisplayGUI {
		get {return _displayGUI;}
		set {
			Debug.Log(string.Format("NewGuiMenuBase: {0}",value));
			if (_displayGUI!=value) {
				_displayGUI=value;
				MenuAnimation.Status=_displayGUI?MenuAnimationMode.Opening:MenuAnimationMode.Closing;
			}
		}
	}

	// lorsqu'une requête sur l'emplacement de la souris doit se faire pour ne pas déselectionner l'objet déjà sélectionné
	public virtual bool IsCursorOnGUI () {
		List<Rect> rectsBackground=new List<Rect> ();
		for (NewGUIMenuBase menu=this; menu!=null; menu=menu.LowerMenu) {
			if (menu.DisplayGUI||menu.MenuAnimation.Status!=MenuAnimationMode.Idle) {
				rectsBackground.Add(menu.RectBackground);
				rectsBackground.Add(menu.RectLowerButtons);
			}
		}
		return Zalnorel.Global.PC.In.CursorOnUIs(rectsBackground.ToArray());
	}

	// Méthodes associés aux actions
	public virtual void CreateActions () {}
	public virtual void DestroyActions () {
		ItemActions.Clear();
	}
	public virtual void UpdateActions () {}
	public virtual bool ExecuteAction (NewGUIItemAction action, NewGUIItemBase item) {
		switch(action) {
		case NewGUIItemAction.MenuOK:
			ExecuteAction(NewGUIItemAction.MenuClose,item);	// OK ou annulation, c'est du pareil au même, on ferme le menu
			// redonner le focus input à un des menus du dessus
			if (UpperMenu!=null) {
				UpperMenu.ExecuteAction(NewGUIItemAction.MenuFocusOn,null);
			}
			break;
		case NewGUIItemAction.NewSelectedObject:
			GameObjectToConfigure=Zalnorel.Global.PC.objObjInteraction.SelectedObject;
			break;
		case NewGUIItemAction.MenuFocusOn:
			// gérer le focus sur ce menu
			if(!Zalnorel.Global.PC.objObjInteraction.IsSwapping){
				foreach(NewGUIItemBase itemAction in ItemActions) {
					itemAction.OnEnable();
				}
				return false;
			}
			return true;
		case NewGUIItemAction.MenuFocusOff:
			// gérer la perte de focus
			foreach(NewGUIItemBase itemAction in ItemActions) {
				itemAction.OnDisable();
			}
			break;
		case NewGUIItemAction.MenuRebuild:
			// Supprimer et puis recréer l'existant pour mettre à jour les informations contenues
			DestroyActions(); CreateActions();
			SetRectsOnResize();
			break;
		case NewGUIItemAction.MenuClose:
			// Cacher le menu
			DisplayGUI=false;
			// Retirer toutes le focus de l'entrée
			ExecuteAction(NewGUIItemAction.MenuFocusOff,null);
			break;
		}
		return false;
	}

	public virtual void SetRectsOnResize () {

		float width = Screen.width;

		float menuHeight=GetMenuHeight();
		
		RectBackground.Set(0,GetMenuPosition(),width,menuHeight);
		
		RectTitle.Set(0,RectBackground.y,RectBackground.width,CTitle);
		RectView.Set(0,RectTitle.yMax,RectBackground.width,MenuHeight-CTitle);
		
		UpdateActions();
		foreach(NewGUIItemBase itemAction in ItemActions) {
			itemAction.SetRectsOnResize();
		}
		
	}

	public void LaunchActionCOR(NewGUIItemAction action, NewGUIItemBase item, int delay) {
		StartCoroutine(LaunchAction(action, item, delay));
	}
	// lance une action dans le temps
	public IEnumerator LaunchAction(NewGUIItemAction action, NewGUIItemBase item, int delay) {
		for (int i=delay; i>0; i--) {
			yield return new WaitForEndOfFrame();
		}
		ExecuteAction(action, item);
	}

	public NewGUIItemText AddItemActionText(float xProp,int y, int width, int height, NewGUIItemAction itemAction, string text) {
		NewGUIItemText newItem=new NewGUIItemText();
		newItem.XProp=xProp; newItem.Y=y; newItem.Width=width; newItem.Height=height;
		newItem.Action=itemAction;
		newItem.Text=TextManager.GetText(text);
		newItem.MenuBase=this;
		newItem.Active=false;
		newItem.Awake();
		ItemActions.Add(newItem);
		return newItem;
	}
		
	public NewGUIItemBitmap AddItemActionBitmap(float xP, int y, float widthP, int height, NewGUIItemAction itemAction, string textureName, string text=null) {
		NewGUIItemBitmap newItem=new NewGUIItemBitmap();
		newItem.Style=NewGUIItemButton.ButtonStyle.Normal;
		newItem.XProp=xP; newItem.Y=y; newItem.Width=widthP; newItem.Height=height;
		newItem.Action=itemAction;
		newItem.TextureName=textureName;
		newItem.Text=TextManager.GetText(text);
		newItem.MenuBase=this;
		newItem.Awake();
		ItemActions.Add(newItem);
		return newItem;
	}
		
	public NewGUIItemButton AddItemActionButton(float xP, int y, int width, int height, NewGUIItemAction itemAction, string textureName, string text=null) {
		NewGUIItemButton newItem=new NewGUIItemButton();
		newItem.Style=NewGUIItemButton.ButtonStyle.Normal;
		newItem.XProp=xP; newItem.Y=y; newItem.Width=width; newItem.Height=height;
		newItem.Action=itemAction;
		newItem.TextureName=textureName;
		newItem.Text=TextManager.GetText(text);
		newItem.MenuBase=this;
		newItem.Awake();
		ItemActions.Add(newItem);
		return newItem;
	}
	public NewGUIItemButton AddItemActionButton(float xP, int y, int width, int height, NewGUIItemAction itemAction, Texture2D tex, string text=null) {
		NewGUIItemButton newItem=new NewGUIItemButton();
		newItem.Style=NewGUIItemButton.ButtonStyle.Normal;
		newItem.XProp=xP; newItem.Y=y; newItem.Width=width; newItem.Height=height;
		newItem.Action=itemAction;
		newItem.Text=TextManager.GetText(text);
		newItem.MenuBase=this;
		newItem.SetTexture(tex,tex,tex);
		newItem.Awake();
		ItemActions.Add(newItem);
		return newItem;
	}

	public NewGUIItemButton AddItemActionSwitch(float xP, int y, int width, int height, NewGUIItemAction action, string textureName, string text) {
		NewGUIItemButton newItem=new NewGUIItemButton();
		newItem.Style=NewGUIItemButton.ButtonStyle.Switch;
		newItem.XProp=xP; newItem.Y=y; newItem.Width=width; newItem.Height=height;
		newItem.Action=action;
		newItem.TextureName=textureName;
		newItem.Text=TextManager.GetText(text);
		newItem.MenuBase=this;
		newItem.Awake();
		ItemActions.Add(newItem);
		return newItem;
	}

	public NewGUIItemGrid AddItemActionGrid(int x, int y, float widthP, int height, NewGUIItemAction action, string text=null) {
		NewGUIItemGrid newItem=new NewGUIItemGrid();
		newItem.X=x; newItem.Y=y; newItem.Width=widthP; newItem.Height=height;
		newItem.Action=action;
		newItem.Text=text;
		newItem.MenuBase=this;
		newItem.Awake();
		ItemActions.Add(newItem);
		return newItem;
	}

	public NewGUIItemSliderHorizontal AddItemActionSliderH(float xP, int y, float widthP, int height, NewGUIItemAction itemAction, string text, float min, float max) {
		NewGUIItemSlider newItem =new NewGUIItemSliderHorizontal();
		newItem.XProp=xP; newItem.Y=y; newItem.Width=widthP; newItem.Height=height;
		newItem.Action=itemAction;
		newItem.Text=TextManager.GetText(text);
		newItem.TextFormat="";
		newItem.TextUnit="";
		newItem.Min=min; newItem.Max=max;
		newItem.MenuBase=this;
		newItem.Awake();
		ItemActions.Add(newItem);
		return (NewGUIItemSliderHorizontal)newItem;
	}

	public NewGUIItemSlider AddItemActionSliderV(float xP, int y, float widthP, int height, NewGUIItemAction itemAction, string text, float min, float max) {
		NewGUIItemSlider newItem =new NewGUIItemSliderVertical();
		newItem.XProp=xP; newItem.Y=y; newItem.Width=widthP; newItem.Height=height;
		newItem.Action=itemAction;
		newItem.Text=TextManager.GetText(text);
		newItem.TextFormat="";
		newItem.TextUnit="";
		newItem.Min=min; newItem.Max=max;
		newItem.MenuBase=this;
		newItem.Awake();
		ItemActions.Add(newItem);
		return (NewGUIItemSlider)newItem;
	}

	// Fonction publique pour la gestion du background (texture de type 2D basique)
	public void SetBackgroundColor(Color color) {
		_bgTexture=GUIMenu.GetBackground(color);
	}
	public void SetBackgroundTexture(Texture2D texture) {
		_bgTexture=texture;
	}
	public void SetBackgroundOpacity(float opacity) {
	}
	public void SetBackgroundStretchMode(bool mode) {
		_bgStretchMode=mode;
	}

	// si l'on est un sous menu il faut prendre en compte les menus au dessus
	public int GetMenuPosition() {
		int yPos=0;
		for (NewGUIMenuBase menu=UpperMenu; menu!=null; menu=menu.UpperMenu) {
			yPos+=menu.DisplayGUI?menu.GetMenuHeight():0;
		}
		return yPos;
	}
	
	// si l'on est un sous menu il faut prendre en compte la portion de l'écran utilisé par ce dernier
	public int GetMenuHeight() {
		if (DisplayGUI||MenuAnimation.Status!=MenuAnimationMode.Idle) {
			return Mathf.CeilToInt(MenuHeight*MenuAnimation.Offset);
		} else {
			return 0;
		}
	}

	public void SetLowerMenu(NewGUIMenuBase menu, bool keepCurrentMenuDisplayed){
		if (LowerMenu!=menu) {
			for (NewGUIMenuBase menu2=LowerMenu; menu2!=null; menu2=menu2.LowerMenu) {
				if(menu2.DisplayGUI)
					menu2.ExecuteAction(NewGUIItemAction.MenuClose,null);
			}
		}
		LowerMenu=menu;
		if (LowerMenu!=null) {
			if(!keepCurrentMenuDisplayed)
				DisplayGUI=false;
			ExecuteAction(NewGUIItemAction.MenuFocusOff,null);
			LowerMenu.enabled=true;
			LowerMenu.DisplayGUI=true; 
			LowerMenu.ExecuteAction(NewGUIItemAction.MenuFocusOn,null);
		}

	}

	public NewGUIMenuBase GetNextMenu(Type type) {
		NewGUIMenuBase menu=this;
		while (menu!=null && menu.GetType()!=type) {
			menu=menu.LowerMenu;
		}
		return menu;
	}

	public NewGUIMenuBase GetLastLowerMenu() {
		NewGUIMenuBase menu=this;
		while (menu!=null && menu.LowerMenu!=null) {
			menu=menu.LowerMenu;
		}
		return menu;
	}
	
}
