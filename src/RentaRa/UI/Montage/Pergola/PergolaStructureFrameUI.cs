/*
 * Runs the frame panel of a pergola configurator. Three sliders edit the height and the selected
 * bay's width and depth, one button group picks a bay mode (single, double or expert), another
 * picks a color family, and in expert mode four side buttons add, select or remove neighbouring
 * bays. Each edit goes through FuncPAF and is followed by GenerateCR. Open builds the panel state
 * from the configured object, and while the panel is open Update keeps the sliders and header in
 * step with the model and places screen indicators on the selected bay's side gizmos. Side state
 * lives in SelectedSide and _oldSelectedSide, and slider handlers are attached in OnEnable and
 * detached in OnDisable.
 */
using Zalnorel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GARVILIA.OneshotCore;

namespace RentaRa.UI.Montage.Pergola
{
	/// <summary>
	/// Depends on the base class for FuncPAF, pergolaDesigner, stringTable, isOpened and
	/// GameObjectToConfigure. The side directions are fixed throughout: N is PosD + 1, S is PosD -
	/// 1, E is PosW + 1 and W is PosW - 1 on the bay grid.
	/// </summary>
	public class PergolaStructureFrameUI : PergolaUIFunctionsBase
	{
		[Header("Sliders"), SerializeField]
		private SliderController sliderControllerLeft;

		[SerializeField]
		private SliderController sliderControllerMiddle;

		[SerializeField]
		private SliderController sliderControllerRight;

		[Header("Colors Scroll rect"), SerializeField]
		private PergolaGridColorChart pergolaGridColorChart;

		[Header("Color types buttons"), SerializeField]
		private PergolaItemButton mattColorButton;

		[SerializeField]
		private PergolaItemButton brightColorButton;

		[SerializeField]
		private PergolaItemButton architecturalColorButton;

		[Header("Bay buttons"), SerializeField]
		private PergolaItemButton expertBayButton;

		[SerializeField]
		private PergolaItemButton doubleBayButton;

		[SerializeField]
		private PergolaItemButton singleBayButton;

		[Header("Sides Buttons"), SerializeField]
		private GameObject sideButtonsHolder;

		[SerializeField]
		private PergolaSideButton ItemActionButtonSelectN;

		[SerializeField]
		private PergolaSideButton ItemActionButtonSelectS;

		[SerializeField]
		private PergolaSideButton ItemActionButtonSelectE;

		[SerializeField]
		private PergolaSideButton ItemActionButtonSelectW;

		/// <summary>
		/// Bay-mode button currently marked. DeSetSelectedBayButton unmarks it before marking the
		/// next one, so that path leaves at most one mode button marked.
		/// </summary>
		private PergolaItemButton selectedBayButton;

		/// <summary>
		/// Color-family button currently marked. It is kept the same way as selectedBayButton,
		/// through DeSetSelectedColorTypeButton.
		/// </summary>
		private PergolaItemButton selectedColorTypeButton;

		/// <summary>
		/// Cached from Camera.main in Open. Update uses it to project gizmo positions to screen
		/// space.
		/// </summary>
		private Camera mainCamera;

		/// <summary>
		/// Set only when expert mode is confirmed or found in SetUpSelectedBay, and cleared when
		/// single or double mode is chosen. It gates the gizmo indicators in Update and the
		/// indicator hiding in Close.
		/// </summary>
		private bool _isExpertMode;

		private const float HeightMin = 1;

		private const float HeightMax = 3;

		private const float WidthMin = 1;

		private const float WidthMax = 10;

		private const float DepthMin = 1;

		private const float DepthMax = 10;

		/// <summary>
		/// Holds "_N", "_S", "_E", "_W" or empty. The suffix matches the gizmo object names that
		/// Update and SelectSubObject build.
		/// </summary>
		private string _selectedSide;

		/// <summary>
		/// The side last chosen. The OnChooseSide methods compare against it, so that pressing the
		/// same side again destroys that neighbour instead of selecting it.
		/// </summary>
		private string _oldSelectedSide;

		public bool IsExpertMode => _isExpertMode;

		public string SelectedSide
		{
			get
			{
				return _selectedSide;
			}
			set
			{
				// The setter only marks the matching button as selected and never clears the
				// others, so callers that switch bays reset the Selected flags themselves. An
				// empty or unknown value changes no button.
				_selectedSide = value;
				if (_selectedSide == "_N")
				{
					if (ItemActionButtonSelectN != null)
					{
						ItemActionButtonSelectN.Selected = true;
					}
				}
				else if (_selectedSide == "_S")
				{
					if (ItemActionButtonSelectS != null)
					{
						ItemActionButtonSelectS.Selected = true;
					}
				}
				else if (_selectedSide == "_W")
				{
					if (ItemActionButtonSelectW != null)
					{
						ItemActionButtonSelectW.Selected = true;
					}
				}
				else if (_selectedSide == "_E" && ItemActionButtonSelectE != null)
				{
					ItemActionButtonSelectE.Selected = true;
				}
			}
		}

		private void Start()
		{
			// The slider ranges are 1–3 for height and 1–10 for width and depth, shown with two
			// decimals ("F2"). All three sliders use the same unit label.
			sliderControllerLeft.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Height), new Vector2(1f, 3f), StaticStrings.Units.heightUnit, 0f, "F2", -1f);
			sliderControllerMiddle.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Width), new Vector2(1f, 10f), StaticStrings.Units.heightUnit, 0f, "F2", -1f);
			sliderControllerRight.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Depth), new Vector2(1f, 10f), StaticStrings.Units.heightUnit, 0f, "F2", -1f);
			// Button listeners are added here rather than in OnEnable, so they are registered once
			// per component, not once per enable.
			SetupBayButtonActions();
			SetupColorTypeButtonActions();
			SetupSideButtons();
		}

		private void OnEnable()
		{
			// Delegate.Combine appends the handler. Delegate.Remove in OnDisable matches by target
			// and method, so the new delegate instances there still detach these handlers, keeping
			// one handler per enable cycle.
			sliderControllerLeft.OnValueChanged = (UnityEngine.Events.UnityAction<float>)System.Delegate.Combine(sliderControllerLeft.OnValueChanged, new UnityEngine.Events.UnityAction<float>(DoLeftSliderAction));
			sliderControllerMiddle.OnValueChanged = (UnityEngine.Events.UnityAction<float>)System.Delegate.Combine(sliderControllerMiddle.OnValueChanged, new UnityEngine.Events.UnityAction<float>(DoMiddleSliderAction));
			sliderControllerRight.OnValueChanged = (UnityEngine.Events.UnityAction<float>)System.Delegate.Combine(sliderControllerRight.OnValueChanged, new UnityEngine.Events.UnityAction<float>(DoRightSliderAction));
		}

		private void OnDisable()
		{
			sliderControllerLeft.OnValueChanged = (UnityEngine.Events.UnityAction<float>)System.Delegate.Remove(sliderControllerLeft.OnValueChanged, new UnityEngine.Events.UnityAction<float>(DoLeftSliderAction));
			sliderControllerMiddle.OnValueChanged = (UnityEngine.Events.UnityAction<float>)System.Delegate.Remove(sliderControllerMiddle.OnValueChanged, new UnityEngine.Events.UnityAction<float>(DoMiddleSliderAction));
			sliderControllerRight.OnValueChanged = (UnityEngine.Events.UnityAction<float>)System.Delegate.Remove(sliderControllerRight.OnValueChanged, new UnityEngine.Events.UnityAction<float>(DoRightSliderAction));
		}

		private void Update()
		{
			// Runs every frame, but only while the panel is open and has an object to configure.
			if (isOpened && GameObjectToConfigure != null)
			{
				// Pushing model values into the sliders each frame keeps them in step with changes
				// made elsewhere. The slider handlers compare against the model, so echoed values
				// do not regenerate.
				UpdateSliderStats();
				pergolaDesigner.SetRightText(GetRightText());
				if (FuncPAF == null)
				{
					return;
				}
				// Each side follows the same pattern. Find the gizmo named bay name + "_gizmo_X"
				// and project it to the screen. If an active neighbour already exists on that
				// side, show indicator X in delete state (false) only while that side's button is
				// selected, otherwise hide the icon. If there is no active neighbour, show
				// indicator X in add state (true). Indicator indices are 0 = N, 1 = S, 2 = E, 3 =
				// W.
				if (FuncPAF.DisplayBayGizmos && _isExpertMode)
				{
					FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
					if (selectedBay != null)
					{
						if (ItemActionButtonSelectN.Active)
						{
							string name = selectedBay.Name + "_gizmo_N";
							Transform child = FuncPAF.RootGizmo.Find(name);
							if (child != null)
							{
								// WorldToScreenPoint returns a Vector3. Storing it in a Vector2
								// drops the depth, so the value passed on has z = 0.
								Vector2 vector = mainCamera.WorldToScreenPoint(child.position);
								FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetBay(selectedBay.PosW, selectedBay.PosD + 1, false);
								if (bay != null && bay.Active)
								{
									if (ItemActionButtonSelectN.Selected)
									{
										pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, false, (Vector3)vector);
										ItemActionButtonSelectN.ActivateDeleteIcon();
									}
									else
									{
										ItemActionButtonSelectN.HideIcon();
									}
								}
								else
								{
									pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, true, (Vector3)vector);
									ItemActionButtonSelectN.ActivateAddIcon();
								}
							}
							else
							{
								ItemActionButtonSelectN.HideIcon();
							}
						}
						else
						{
							ItemActionButtonSelectN.HideIcon();
						}
						// South side: indicator 1, neighbour at PosD - 1.
						if (ItemActionButtonSelectS.Active)
						{
							string name2 = selectedBay.Name + "_gizmo_S";
							Transform child2 = FuncPAF.RootGizmo.Find(name2);
							if (child2 != null)
							{
								Vector2 vector2 = mainCamera.WorldToScreenPoint(child2.position);
								FunctionConf_PergolaAutoFeet.Bay bay2 = FuncPAF.GetBay(selectedBay.PosW, selectedBay.PosD - 1, false);
								if (bay2 != null && bay2.Active)
								{
									if (ItemActionButtonSelectS.Selected)
									{
										pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, false, (Vector3)vector2);
										ItemActionButtonSelectS.ActivateDeleteIcon();
									}
									else
									{
										ItemActionButtonSelectS.HideIcon();
									}
								}
								else
								{
									pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, true, (Vector3)vector2);
									ItemActionButtonSelectS.ActivateAddIcon();
								}
							}
							else
							{
								ItemActionButtonSelectS.HideIcon();
							}
						}
						else
						{
							ItemActionButtonSelectS.HideIcon();
						}
						// East side: indicator 2, neighbour at PosW + 1.
						if (ItemActionButtonSelectE.Active)
						{
							string name3 = selectedBay.Name + "_gizmo_E";
							Transform child3 = FuncPAF.RootGizmo.Find(name3);
							if (child3 != null)
							{
								Vector2 vector3 = mainCamera.WorldToScreenPoint(child3.position);
								FunctionConf_PergolaAutoFeet.Bay bay3 = FuncPAF.GetBay(selectedBay.PosW + 1, selectedBay.PosD, false);
								if (bay3 != null && bay3.Active)
								{
									if (ItemActionButtonSelectE.Selected)
									{
										pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, false, (Vector3)vector3);
										ItemActionButtonSelectE.ActivateDeleteIcon();
									}
									else
									{
										ItemActionButtonSelectE.HideIcon();
									}
								}
								else
								{
									pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, true, (Vector3)vector3);
									ItemActionButtonSelectE.ActivateAddIcon();
								}
							}
							else
							{
								ItemActionButtonSelectE.HideIcon();
							}
						}
						else
						{
							ItemActionButtonSelectE.HideIcon();
						}
						// West side is handled last, so returning here only skips the west gizmo
						// work.
						if (!ItemActionButtonSelectW.Active)
						{
							ItemActionButtonSelectW.HideIcon();
							return;
						}
						string name4 = selectedBay.Name + "_gizmo_W";
						Transform child4 = FuncPAF.RootGizmo.Find(name4);
						if (child4 != null)
						{
							Vector2 vector4 = mainCamera.WorldToScreenPoint(child4.position);
							// West neighbour at PosW - 1, indicator 3.
							FunctionConf_PergolaAutoFeet.Bay bay4 = FuncPAF.GetBay(selectedBay.PosW - 1, selectedBay.PosD, false);
							if (bay4 != null && bay4.Active)
							{
								if (ItemActionButtonSelectW.Selected)
								{
									pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, false, (Vector3)vector4);
									ItemActionButtonSelectW.ActivateDeleteIcon();
								}
								else
								{
									ItemActionButtonSelectW.HideIcon();
								}
							}
							else
							{
								pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, true, (Vector3)vector4);
								ItemActionButtonSelectW.ActivateAddIcon();
							}
						}
						else
						{
							ItemActionButtonSelectW.HideIcon();
						}
					}
				}
			}
		}

		public override void SelectSubObject()
		{
			// The clicked sub-object's name is split on '_'. For example "X_gizmo_N" gives ["X",
			// "gizmo", "N"], which turns into side "_N". Any other second token is treated as a
			// click on part of a bay.
			string[] array = Zalnorel.Global.PC.objObjInteraction.SelectedSubObject.name.Split('_');
			if (array.Length >= 2)
			{
				if (array[1].Equals("gizmo"))
				{
					string text = "_" + array[2];
					// A gizmo click only counts when that side's button is Active. It then goes
					// down the same path as pressing the side button.
					if (text == "_N" && ItemActionButtonSelectN.Active)
					{
						OnChooseSideN();
						return;
					}
					if (text == "_S" && ItemActionButtonSelectS.Active)
					{
						OnChooseSideS();
						return;
					}
					if (text == "_E" && ItemActionButtonSelectE.Active)
					{
						OnChooseSideE();
						return;
					}
					if (text == "_W" && ItemActionButtonSelectW.Active)
					{
						OnChooseSideW();
						return;
					}
				}
				else
				{
					FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
					// GetClosestBay maps the clicked object to a bay. Clicking a part of the bay
					// that is already selected changes nothing.
					FunctionConf_PergolaAutoFeet.Bay closestBay = FuncPAF.GetClosestBay(selectedBay, Zalnorel.Global.PC.objObjInteraction.SelectedSubObject);
					if (closestBay != null && FuncPAF.SelectedBayIndex != closestBay.Index)
					{
						// When switching bays, the gizmos are hidden, and every side flag and
						// _oldSelectedSide is cleared. This stops the first side press on the new
						// bay from deleting a neighbour because of state left from the old bay.
						FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
						ItemActionButtonSelectN.Selected = false;
						ItemActionButtonSelectS.Selected = false;
						ItemActionButtonSelectE.Selected = false;
						ItemActionButtonSelectW.Selected = false;
						_oldSelectedSide = null;
						FuncPAF.SelectedBayIndex = closestBay.Index;
						// Setting SelectedSide to empty lets UpdateSelectSidesButtons choose the
						// first neighbour found, in N, S, E, W order, for the new bay.
						SelectedSide = "";
						UpdateSelectSidesButtons();
						// Builds the gizmo mask x = N, y = S, z = E, w = W, with 1 for each Active
						// side button. It is stored in DisplayBayGizmosNSEW and used to show the
						// gizmos again.
						Vector4 zero = Vector4.zero;
						if (ItemActionButtonSelectN.Active)
						{
							zero.x = 1f;
						}
						if (ItemActionButtonSelectS.Active)
						{
							zero.y = 1f;
						}
						if (ItemActionButtonSelectE.Active)
						{
							zero.z = 1f;
						}
						if (ItemActionButtonSelectW.Active)
						{
							zero.w = 1f;
						}
						FuncPAF.DisplayBayGizmosNSEW = zero;
						FuncPAF.ShowBayGizmos(false, true, zero);
					}
				}
			}
		}

		private void SetupBayButtonActions()
		{
			singleBayButton.Button.onClick.AddListener(delegate
			{
				// Choosing the current mode again does nothing. Single and double modes discard
				// every bay and foot and start over from one bay.
				if (FuncPAF.Mode != FunctionConf_PergolaAutoFeet.PergolaMode.SingleBay)
				{
					FuncPAF.Clear();
					FuncPAF.BaysDict.Clear();
					FuncPAF.FeetsDict.Clear();
					FuncPAF.Height = 2.5f;
					// A single bay at grid (0,0), 3.55 by 3.25, with height 2.5. The dictionary is
					// keyed by the bay's Name.
					FunctionConf_PergolaAutoFeet.Bay bay = new FunctionConf_PergolaAutoFeet.Bay
					{
						Index = 0,
						PosW = 0,
						PosD = 0,
						Width = 3.55f,
						Depth = 3.25f
					};
					FuncPAF.BaysDict[bay.Name] = bay;
					FuncPAF.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.SingleBay;
					FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
					FuncPAF.GenerateCR(true);
					// Moves the "pivot" child to minus half the bay size and shifts the root by
					// the pivot's old offset minus that half size. For the 3.55 × 3.25 bay with
					// the pivot at the origin, the half size is (1.775, 0, 1.625), so the root
					// moves by (-1.775, 0, -1.625) and the pivot ends at the same value.
					Transform transform = FuncPAF.transform.Find("pivot");
					if (transform != null)
					{
						Vector3 vector = new Vector3(bay.Width / 2f, 0f, bay.Depth / 2f);
						Vector3 localPosition = transform.localPosition;
						localPosition -= vector;
						FuncPAF.transform.localPosition += localPosition;
						transform.localPosition = -vector;
					}
					// Single mode has no side editing, so the side buttons and indicators are
					// hidden and expert mode is cleared.
					DeSetSelectedBayButton(singleBayButton);
					sideButtonsHolder.gameObject.SetActive(false);
					_isExpertMode = false;
					pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
				}
			});
			doubleBayButton.Button.onClick.AddListener(delegate
			{
				if (FuncPAF.Mode != FunctionConf_PergolaAutoFeet.PergolaMode.DoubleBay)
				{
					FuncPAF.Clear();
					FuncPAF.BaysDict.Clear();
					FuncPAF.FeetsDict.Clear();
					FuncPAF.Height = 2.5f;
					// A double layout starts as one 5.5 by 5.5 bay at grid (0,0), at height 2.5.
					FunctionConf_PergolaAutoFeet.Bay bay = new FunctionConf_PergolaAutoFeet.Bay
					{
						Index = 0,
						PosW = 0,
						PosD = 0,
						Width = 5.5f,
						Depth = 5.5f
					};
					FuncPAF.BaysDict[bay.Name] = bay;
					FuncPAF.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.DoubleBay;
					// Cleared so the new double layout starts without the area-limit flag.
					FuncPAF.DoubleBayAreaLimitReached = false;
					FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
					FuncPAF.GenerateCR(true);
					Transform transform = FuncPAF.transform.Find("pivot");
					if (transform != null)
					{
						Vector3 vector = new Vector3(bay.Width / 2f, 0f, bay.Depth / 2f);
						Vector3 localPosition = transform.localPosition;
						localPosition -= vector;
						FuncPAF.transform.localPosition += localPosition;
						transform.localPosition = -vector;
					}
					DeSetSelectedBayButton(doubleBayButton);
					sideButtonsHolder.gameObject.SetActive(false);
					_isExpertMode = false;
					pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
				}
			});
			expertBayButton.Button.onClick.AddListener(delegate
			{
				if (FuncPAF.Mode != FunctionConf_PergolaAutoFeet.PergolaMode.Expert)
				{
					// Expert mode keeps the existing bays and needs confirmation. The cancel
					// callback is empty, so cancelling leaves the mode as it was.
					ModalsManager.Instance.ShowConfirmCancelModal(stringTable.TryGetLocalizedValue(StaticStrings.HeaderWarning), stringTable.TryGetLocalizedValue(StaticStrings.MessageMsgModeExpert), delegate
					{
						FuncPAF.Mode = FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
						DeSetSelectedBayButton(expertBayButton);
						sideButtonsHolder.gameObject.SetActive(true);
						_isExpertMode = true;
						pergolaDesigner.PergolaActionIndicators.SetVisibility(true);
						// Shows gizmos on all four sides, then refreshes which side buttons are
						// active and which side is selected.
						UpdateBayModelGizmos();
						UpdateSelectSidesButtons();
					}, delegate
					{
					});
				}
			});
		}

		private void SetupSideButtons()
		{
			// Side button clicks reach the same handlers as gizmo clicks in SelectSubObject.
			ItemActionButtonSelectN.Button.onClick.AddListener(delegate
			{
				OnChooseSideN();
			});
			ItemActionButtonSelectS.Button.onClick.AddListener(delegate
			{
				OnChooseSideS();
			});
			ItemActionButtonSelectE.Button.onClick.AddListener(delegate
			{
				OnChooseSideE();
			});
			ItemActionButtonSelectW.Button.onClick.AddListener(delegate
			{
				OnChooseSideW();
			});
		}

		private void OnChooseSideN()
		{
			// Gets the north neighbour, creating it if it is missing or reactivating it if it
			// exists. If north was also the side chosen last and FuncPAF allows it, the bay is
			// destroyed instead, so a second press removes it.
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetBay(selectedBay.PosW, selectedBay.PosD + 1, false);
			if (bay == null)
			{
				bay = FuncPAF.CreateNorthBay(selectedBay);
			}
			else
			{
				bay.Active = true;
			}
			if (_oldSelectedSide == "_N" && FuncPAF.CanDestroyBay(bay))
			{
				FuncPAF.DestroyBay(bay);
				bay = null;
				ItemActionButtonSelectN.Selected = false;
			}
			else
			{
				ItemActionButtonSelectN.Selected = true;
			}
			// When a bay remains, the selection moves to it and SelectedSide is cleared.
			// UpdateSelectSidesButtons then overwrites both side fields for the new bay. For
			// example, after creating (0,1) from (0,0), if GetBay finds nothing at (0,2) but finds
			// (0,0), the result is "_S".
			SelectedSide = ((bay != null) ? "_N" : "");
			_oldSelectedSide = SelectedSide;
			if (bay != null)
			{
				FuncPAF.SelectedBayIndex = bay.Index;
				SelectedSide = "";
			}
			// Regenerates after every side action, including a destroy. In that case the selection
			// index is left unchanged.
			FuncPAF.GenerateCR(true);
			UpdateSelectSidesButtons();
		}

		private void OnChooseSideS()
		{
			// Mirrors OnChooseSideN for the south neighbour at PosD - 1.
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetBay(selectedBay.PosW, selectedBay.PosD - 1, false);
			if (bay == null)
			{
				bay = FuncPAF.CreateSouthBay(selectedBay);
			}
			else
			{
				bay.Active = true;
			}
			if (_oldSelectedSide == "_S" && FuncPAF.CanDestroyBay(bay))
			{
				FuncPAF.DestroyBay(bay);
				bay = null;
				ItemActionButtonSelectS.Selected = false;
			}
			else
			{
				ItemActionButtonSelectS.Selected = true;
			}
			SelectedSide = ((bay != null) ? "_S" : "");
			_oldSelectedSide = SelectedSide;
			if (bay != null)
			{
				FuncPAF.SelectedBayIndex = bay.Index;
				SelectedSide = "";
			}
			FuncPAF.GenerateCR(true);
			UpdateSelectSidesButtons();
		}

		private void OnChooseSideE()
		{
			// Mirrors OnChooseSideN for the east neighbour at PosW + 1.
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetBay(selectedBay.PosW + 1, selectedBay.PosD, false);
			if (bay == null)
			{
				bay = FuncPAF.CreateEastBay(selectedBay);
			}
			else
			{
				bay.Active = true;
			}
			if (_oldSelectedSide == "_E" && FuncPAF.CanDestroyBay(bay))
			{
				FuncPAF.DestroyBay(bay);
				bay = null;
				ItemActionButtonSelectE.Selected = false;
			}
			else
			{
				ItemActionButtonSelectE.Selected = true;
			}
			SelectedSide = ((bay != null) ? "_E" : "");
			_oldSelectedSide = SelectedSide;
			if (bay != null)
			{
				FuncPAF.SelectedBayIndex = bay.Index;
				SelectedSide = "";
			}
			FuncPAF.GenerateCR(true);
			UpdateSelectSidesButtons();
		}

		private void OnChooseSideW()
		{
			// Mirrors OnChooseSideN for the west neighbour at PosW - 1.
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetBay(selectedBay.PosW - 1, selectedBay.PosD, false);
			if (bay == null)
			{
				bay = FuncPAF.CreateWestBay(selectedBay);
			}
			else
			{
				bay.Active = true;
			}
			if (_oldSelectedSide == "_W" && FuncPAF.CanDestroyBay(bay))
			{
				FuncPAF.DestroyBay(bay);
				bay = null;
				ItemActionButtonSelectW.Selected = false;
			}
			else
			{
				ItemActionButtonSelectW.Selected = true;
			}
			SelectedSide = ((bay != null) ? "_W" : "");
			_oldSelectedSide = SelectedSide;
			if (bay != null)
			{
				FuncPAF.SelectedBayIndex = bay.Index;
				SelectedSide = "";
			}
			FuncPAF.GenerateCR(true);
			UpdateSelectSidesButtons();
		}

		private void UpdateBayModelGizmos()
		{
			// Hides the gizmos, then shows them on all four sides with mask Vector4.one and stores
			// that mask as the current one.
			FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
			Vector4 vector = Vector4.one;
			FuncPAF.DisplayBayGizmosNSEW = vector;
			FuncPAF.ShowBayGizmos(false, true, FuncPAF.DisplayBayGizmosNSEW);
		}

		private void SetupColorTypeButtonActions()
		{
			// Each color-family button reads the frame's current color ID, falling back to the
			// chart's first key when it has none; LINQ First throws on an empty chart. It then
			// loads that family's chart into the grid and writes the grid's selection back as the
			// frame color.
			mattColorButton.Button.onClick.AddListener(delegate
			{
				Function_PergolaDesigner funcPD = FuncPAF.GetFuncPD("Frame");
				if (funcPD != null)
				{
					Dictionary<string, int> materialsConfiguration = funcPD.GetMaterialsConfiguration(false);
					if (materialsConfiguration != null)
					{
						string key = funcPD.FunctionName.ToLower();
						int num = materialsConfiguration.ContainsKey(key) ? materialsConfiguration[key] : funcPD.ColorChart.First().Key;
						Debug.Log($"MattColor: {funcPD.FunctionName.ToLower()} : {num}");
						if (funcPD.ColorChart.ContainsKey(num))
						{
							string module = funcPD.ColorChart[num].Module;
							int selectedID = pergolaGridColorChart.GetSelectedID();
							List<Function_PergolaDesigner.PergolaColorData> colorChart = funcPD.GetColorChart("frostmatt");
							// If the current color belongs to "architectural", the new chart opens
							// at ID 0. Otherwise it keeps the grid's previous selected ID.
							pergolaGridColorChart.SetUp(colorChart, this, module.Equals("architectural") ? 0 : selectedID);
							materialsConfiguration[funcPD.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();
							funcPD.ApplyMaterialsConfiguration(materialsConfiguration);
							FuncPAF.GenerateCR(false);
						}
					}
					// The button is marked even when the configuration is null or the current ID
					// is missing from the chart.
					DeSetSelectedColorTypeButton(mattColorButton);
				}
			});
			brightColorButton.Button.onClick.AddListener(delegate
			{
				Function_PergolaDesigner funcPD = FuncPAF.GetFuncPD("Frame");
				if (funcPD != null)
				{
					Dictionary<string, int> materialsConfiguration = funcPD.GetMaterialsConfiguration(false);
					if (materialsConfiguration != null)
					{
						string key = funcPD.FunctionName.ToLower();
						int num = materialsConfiguration.ContainsKey(key) ? materialsConfiguration[key] : funcPD.ColorChart.First().Key;
						Debug.Log($"Bright: {funcPD.FunctionName.ToLower()} : {num}");
						if (funcPD.ColorChart.ContainsKey(num))
						{
							string module = funcPD.ColorChart[num].Module;
							int selectedID = pergolaGridColorChart.GetSelectedID();
							List<Function_PergolaDesigner.PergolaColorData> colorChart = funcPD.GetColorChart("bright");
							// Same selection rule as the matt button, with the "bright" chart.
							pergolaGridColorChart.SetUp(colorChart, this, (!module.Equals("architectural")) ? selectedID : 0);
							materialsConfiguration[funcPD.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();
							funcPD.ApplyMaterialsConfiguration(materialsConfiguration);
							FuncPAF.GenerateCR(false);
						}
					}
					DeSetSelectedColorTypeButton(brightColorButton);
				}
			});
			architecturalColorButton.Button.onClick.AddListener(delegate
			{
				Function_PergolaDesigner funcPD = FuncPAF.GetFuncPD("Frame");
				if (funcPD != null)
				{
					Dictionary<string, int> materialsConfiguration = funcPD.GetMaterialsConfiguration(false);
					if (materialsConfiguration != null)
					{
						string key = funcPD.FunctionName.ToLower();
						int num = materialsConfiguration.ContainsKey(key) ? materialsConfiguration[key] : funcPD.ColorChart.First().Key;
						if (funcPD.ColorChart.ContainsKey(num))
						{
							string module = funcPD.ColorChart[num].Module;
							int selectedID = pergolaGridColorChart.GetSelectedID();
							List<Function_PergolaDesigner.PergolaColorData> colorChart = funcPD.GetColorChart("architectural");
							// Same rule with the "architectural" chart, so switching within that
							// family also opens at ID 0.
							pergolaGridColorChart.SetUp(colorChart, this, (!module.Equals("architectural")) ? selectedID : 0);
							materialsConfiguration[funcPD.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();
							funcPD.ApplyMaterialsConfiguration(materialsConfiguration);
							FuncPAF.GenerateCR(false);
						}
					}
					DeSetSelectedColorTypeButton(architecturalColorButton);
				}
			});
		}

		public override void Open()
		{
			string GetLeftText()
			{
				// Takes the object name up to the first '(' and upper-cases it, so "Frame (1)"
				// becomes "FRAME ". The name must contain '(', because IndexOf returns -1
				// otherwise and Substring throws.
				string text = GameObjectToConfigure.name;
				text = text.Substring(0, text.IndexOf('('));
				return text.ToUpper();
			}
			// base.Open runs first, then button data, color, bay mode and side state are set up.
			// The camera is cached before the header is built and before the next Update projects
			// gizmos.
			base.Open();
			SetupButttonsData();
			SetUpSelectedColor();
			SetUpSelectedBay();
			UpdateSelectSidesButtons();
			mainCamera = Camera.main;
			pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaFrame), GetLeftText(), GetRightText());
		}

		public override void Close()
		{
			base.Close();
			Debug.Log("closing frame ui");
			if (FuncPAF != null)
			{
				// Gizmos are hidden on close. The indicators are hidden only if expert mode had
				// shown them.
				FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
			}
			if (_isExpertMode)
			{
				pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
			}
		}

		private string GetRightText()
		{
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			// Uses the "00.00" format. A 3.55 × 3.25 bay gives "03.55 x 03.25 m  -  11.54 m²  ",
			// because the area 11.5375 rounds to two decimals.
			return selectedBay.Width.ToString("00.00") + " x " + selectedBay.Depth.ToString("00.00") + " m  -  " + (selectedBay.Width * selectedBay.Depth).ToString("00.00") + " m²  ";
		}

		private void SetupButttonsData()
		{
			// Loads each button's image key and localized label. These are reloaded on every Open.
			mattColorButton.LoadImage("buttonFrameFrostMatt", stringTable.TryGetLocalizedValue(StaticStrings.ButtonFrostMatt));
			brightColorButton.LoadImage("buttonFrameBright", stringTable.TryGetLocalizedValue(StaticStrings.ButtonBright));
			architecturalColorButton.LoadImage("buttonFrameMatt", stringTable.TryGetLocalizedValue(StaticStrings.ButtonArchi));
			singleBayButton.LoadImage("buttonFrameMode1Bay", stringTable.TryGetLocalizedValue(StaticStrings.ButtonModeSingleBay));
			doubleBayButton.LoadImage("buttonFrameMode2Bays", stringTable.TryGetLocalizedValue(StaticStrings.ButtonModeDoubleBay));
			expertBayButton.LoadImage("buttonFrameModeExpert", stringTable.TryGetLocalizedValue(StaticStrings.ButtonModeExpert));
		}

		private void SetUpSelectedColor()
		{
			Function_PergolaDesigner funcPD = FuncPAF.GetFuncPD("Frame");
			if (funcPD == null)
			{
				return;
			}
			Dictionary<string, int> materialsConfiguration = funcPD.GetMaterialsConfiguration(false);
			if (materialsConfiguration != null)
			{
				string key = funcPD.FunctionName.ToLower();
				// Same fallback as the color buttons: use the stored ID, or the first chart key if
				// there is none.
				int num = materialsConfiguration.ContainsKey(key) ? materialsConfiguration[key] : funcPD.ColorChart.First().Key;
				if (funcPD.ColorChart.ContainsKey(num))
				{
					string module = funcPD.ColorChart[num].Module;
					// Opens the chart of the family the current color belongs to, with that color
					// selected, then marks the family's button. "frostmatt" and "architectural"
					// map to their own buttons and any other module maps to bright.
					List<Function_PergolaDesigner.PergolaColorData> colorChart = funcPD.GetColorChart(module);
					pergolaGridColorChart.SetUp(colorChart, this, num);
					if (module.Equals("frostmatt"))
					{
						DeSetSelectedColorTypeButton(mattColorButton);
					}
					else if (module.Equals("architectural"))
					{
						DeSetSelectedColorTypeButton(architecturalColorButton);
					}
					else
					{
						DeSetSelectedColorTypeButton(brightColorButton);
					}
				}
			}
			// This local function has the same name as the class method, and calls inside this
			// method resolve to it. Its body matches the class method's.
			void DeSetSelectedColorTypeButton(PergolaItemButton newButton)
			{
				if (selectedColorTypeButton != null)
				{
					selectedColorTypeButton.DeSelectMark();
				}
				selectedColorTypeButton = newButton;
				selectedColorTypeButton.MarkSelected();
			}
		}

		private void SetUpSelectedBay()
		{
			// The upper-cased root name is checked against three prefixes further down.
			string text = FuncPAF.transform.name.ToUpper();
			// UpdateSelectSidesButtons may replace the side selection, so the current side is
			// saved and restored afterward, and _oldSelectedSide is reset to it.
			string selectedSide = SelectedSide;
			UpdateSelectSidesButtons();
			SelectedSide = selectedSide;
			_oldSelectedSide = SelectedSide;
			singleBayButton.Interactable = true;
			if (FuncPAF.Mode == FunctionConf_PergolaAutoFeet.PergolaMode.SingleBay)
			{
				DeSetSelectedBayButton(singleBayButton);
			}
			// Double and expert modes are unavailable for names starting with any of the three
			// prefixes. Single mode is always available.
			doubleBayButton.Interactable = (!text.StartsWith("BIO120") && !text.StartsWith("BIOONE") && !text.StartsWith("EMOTION"));
			if (FuncPAF.Mode == FunctionConf_PergolaAutoFeet.PergolaMode.DoubleBay)
			{
				DeSetSelectedBayButton(doubleBayButton);
			}
			expertBayButton.Interactable = (!text.StartsWith("BIO120") && !text.StartsWith("BIOONE") && !text.StartsWith("EMOTION"));
			// The current mode decides which button is marked and whether the expert side UI and
			// all-side gizmos are shown.
			if (FuncPAF.Mode == FunctionConf_PergolaAutoFeet.PergolaMode.Expert)
			{
				DeSetSelectedBayButton(expertBayButton);
				sideButtonsHolder.gameObject.SetActive(true);
				_isExpertMode = true;
				pergolaDesigner.PergolaActionIndicators.SetVisibility(true);
				UpdateBayModelGizmos();
				UpdateSelectSidesButtons();
			}
			else
			{
				sideButtonsHolder.gameObject.SetActive(false);
				_isExpertMode = false;
				pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
			}
		}

		private void UpdateSelectSidesButtons()
		{
			// Side buttons are active only in expert mode and when the root name does not start
			// with the first prefix.
			bool flag = !FuncPAF.transform.name.ToUpper().StartsWith("BIO120") && FuncPAF.Mode == FunctionConf_PergolaAutoFeet.PergolaMode.Expert;
			string text = SelectedSide;
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			if (ItemActionButtonSelectN != null)
			{
				ItemActionButtonSelectN.Active = flag;
				FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetBay(selectedBay.PosW, selectedBay.PosD + 1, true);
				// With no side selected, the first side that has a neighbour is chosen, in N, S,
				// E, W order. An existing selection is kept.
				if (string.IsNullOrEmpty(text) && bay != null)
				{
					text = "_N";
				}
			}
			if (ItemActionButtonSelectS != null)
			{
				ItemActionButtonSelectS.Active = flag;
				FunctionConf_PergolaAutoFeet.Bay bay2 = FuncPAF.GetBay(selectedBay.PosW, selectedBay.PosD - 1, true);
				if (string.IsNullOrEmpty(text) && bay2 != null)
				{
					text = "_S";
				}
			}
			if (ItemActionButtonSelectE != null)
			{
				ItemActionButtonSelectE.Active = flag;
				FunctionConf_PergolaAutoFeet.Bay bay3 = FuncPAF.GetBay(selectedBay.PosW + 1, selectedBay.PosD, true);
				if (string.IsNullOrEmpty(text) && bay3 != null)
				{
					text = "_E";
				}
			}
			if (ItemActionButtonSelectW != null)
			{
				ItemActionButtonSelectW.Active = flag;
				FunctionConf_PergolaAutoFeet.Bay bay4 = FuncPAF.GetBay(selectedBay.PosW - 1, selectedBay.PosD, true);
				if (string.IsNullOrEmpty(text) && bay4 != null)
				{
					text = "_W";
				}
			}
			// Both side fields end up equal, so the next press on this side counts as a second
			// press.
			SelectedSide = text;
			_oldSelectedSide = SelectedSide;
		}

		public override void OnColorButtonPressed()
		{
			// Writes the grid's current selection as the frame color and applies it. The grid
			// receives this panel through SetUp.
			Function_PergolaDesigner funcPD = FuncPAF.GetFuncPD("Frame");
			Dictionary<string, int> materialsConfiguration = funcPD.GetMaterialsConfiguration(false);
			materialsConfiguration[funcPD.FunctionName.ToLower()] = pergolaGridColorChart.GetSelectedID();
			funcPD.ApplyMaterialsConfiguration(materialsConfiguration);
			FuncPAF.GenerateCR(false);
		}

		/// <summary>
		/// Sliders show the shared height and the selected bay's own width and depth.
		/// </summary>
		private void UpdateSliderStats()
		{
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			sliderControllerLeft.SetSliderFromRange(FuncPAF.Height);
			sliderControllerMiddle.SetSliderFromRange(selectedBay.Width);
			sliderControllerRight.SetSliderFromRange(selectedBay.Depth);
		}

		private void DoLeftSliderAction(float newValue)
		{
			// Equals on the exact float skips regeneration when the slider reports the value the
			// model already has.
			if (!newValue.Equals(FuncPAF.Height))
			{
				FuncPAF.Height = newValue;
				FuncPAF.GenerateCR(true);
			}
		}

		private void DoMiddleSliderAction(float newValue)
		{
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			if (!newValue.Equals(selectedBay.Width))
			{
				// The resize is keyed by the selected bay's PosW, so it goes through FuncPAF
				// rather than editing the bay directly.
				FuncPAF.ResizeWidthInDepth(selectedBay.PosW, newValue);
				FuncPAF.GenerateCR(true);
			}
		}

		private void DoRightSliderAction(float newValue)
		{
			FunctionConf_PergolaAutoFeet.Bay selectedBay = FuncPAF.GetSelectedBay();
			if (!newValue.Equals(selectedBay.Depth))
			{
				// The resize is keyed by the selected bay's PosD.
				FuncPAF.ResizeDepthInWidth(selectedBay.PosD, newValue);
				FuncPAF.GenerateCR(true);
			}
		}

		/// <summary>
		/// Unmarks the previous mode button, if any, and marks the new one.
		/// </summary>
		private void DeSetSelectedBayButton(PergolaItemButton newButton)
		{
			if (selectedBayButton != null)
			{
				selectedBayButton.DeSelectMark();
			}
			selectedBayButton = newButton;
			selectedBayButton.MarkSelected();
		}

		/// <summary>
		/// Unmarks the previous color-family button, if any, and marks the new one. The color
		/// button listeners call this method.
		/// </summary>
		private void DeSetSelectedColorTypeButton(PergolaItemButton newButton)
		{
			if (selectedColorTypeButton != null)
			{
				selectedColorTypeButton.DeSelectMark();
			}
			selectedColorTypeButton = newButton;
			selectedColorTypeButton.MarkSelected();
		}
	}
}
