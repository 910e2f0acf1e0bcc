/*
 * Drives a Unity panel for editing the feet of the selected pergola bay. Two sliders set the
 * selected foot's position and elevation, and clicks on scene sub-objects select, hide or show
 * feet or switch bay. Open turns on the feet gizmos, fills the header, caches the main camera and
 * shows the action indicators; Close turns the gizmos and indicators off again. Every frame,
 * Update places screen-space indicators over hidden feet and the selected foot. Slider edits write
 * into the foot data and call GenerateCR(false), while selection changes call GenerateCR(true) and
 * then refresh the sliders.
 */
using OneShot.Pergola;
using Zalnorel.Global;
using UnityEngine;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaStructureFeetUI : PergolaUIFunctionsBase
    {
        [Header("Sliders")]
        [SerializeField] private SliderController positionSlider = null;
        [SerializeField] private SliderController heightSlider = null;

        /// <summary>
        /// Assigned only in Open, so it stays null until the panel has been opened once; Update
        /// reads it.
        /// </summary>
        private Camera mainCamera = null;

        private void Start()
        {
            // Both sliders start on a 0–1 range with two decimals; UpdateItemsState later keeps
            // 0–1 for position and gives height a range that depends on the pergola height.
            positionSlider.SetUp(title: this.stringTable.TryGetLocalizedValue(StaticStrings.Position), sliderRange: new Vector2(0, 1), extraSymbol: StaticStrings.Units.heightUnit, snapValue: 0, stringFormat: "F2", sliderStartValue: -1);
            heightSlider.SetUp(title: this.stringTable.TryGetLocalizedValue(StaticStrings.Height), sliderRange: new Vector2(0, 1), extraSymbol: StaticStrings.Units.heightUnit, snapValue: 0, stringFormat: "F2", sliderStartValue: -1);
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the handlers from running
            // while the panel is inactive and from stacking up when it is re-enabled.
            positionSlider.OnValueChanged += this.OnPositionSliderChanged;
            heightSlider.OnValueChanged += this.OnHeightChanged;
        }
        
        private void OnDisable()
        {
            positionSlider.OnValueChanged -= this.OnPositionSliderChanged;
            heightSlider.OnValueChanged -= this.OnHeightChanged;
        }

        private void Update()
        {
            if (this.isOpened && this.GameObjectToConfigure != null)
            {
                if (FuncPAF == null) return;
                
                var bay = FuncPAF.GetSelectedBay();

                // Indicators are placed only while the bay returned by GetSelectedBay carries the
                // current SelectedBayIndex and the feet gizmos are shown.
                if (bay != null && bay.Index == FuncPAF.SelectedBayIndex && FuncPAF.IsFeetGizmosShown)
                {
                    // count is the indicator slot and grows only for feet whose renderer is
                    // enabled, so slot i belongs to the i-th visible foot in ListFeet order, not
                    // to its list index.
                    var count = 0;
                    
                    foreach (var feetName in bay.ListFeet)
                    {
                        var feet = FuncPAF.FeetsDict[feetName];
                        if (feet != null && feet.go3D != null && feet.go3D.GetComponent<Renderer>().enabled)
                        {
                            if (feet.Hidden)
                            {
                                var localPos = feet.go3D.transform.localPosition;
                                // A hidden foot's indicator moves down by half of (Height −
                                // beamSizeH − Elevation); for example, Height 2.5, beamSizeH 0.2
                                // and Elevation 0.3 give (2.3 − 0.3) / 2 = 1.0.
                                localPos.y -= ((FuncPAF.Height - FuncPAF.beamSizeH) - feet.Elevation) / 2;
                                // The local point is taken through the parent's matrix to world
                                // space and then to screen space; the cast to Vector2 drops the
                                // depth.
                                var worldPos = feet.go3D.transform.parent.localToWorldMatrix.MultiplyPoint(localPos);
                                var scPos = (Vector2)mainCamera.WorldToScreenPoint(worldPos);

                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(count, true, scPos);
                            }
                            else if (FuncPAF.SelectedFeet == feetName)
                            {
                                var localPos = feet.go3D.transform.localPosition;
                                var worldPos = feet.go3D.transform.parent.localToWorldMatrix.MultiplyPoint(localPos);
                                var scPos = (Vector2)mainCamera.WorldToScreenPoint(worldPos);

                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(count, false, scPos);
                            }
                            else
                            {
                                // Visible feet that are neither hidden nor selected get their
                                // indicator slot switched off.
                                pergolaDesigner.PergolaActionIndicators.GetIndicatorItemWithIndex(count).gameObject.SetActive(false);
                            }

                            count++;
                        }
                    }
                }
            }
        }

        public override void Open()
        {
            // Keeps the part of the object name before the first '(' in upper case; "Pergola(1)"
            // gives "PERGOLA".
            string GetLeftText()
            {
                var _str = this.GameObjectToConfigure.name;
                _str = _str.Substring(0, _str.IndexOf('('));
                return _str.ToUpper();
            }

            string GetRightText()
            {
                var bay = this.FuncPAF.GetSelectedBay();
                // "00.00" pads to two integer digits: Width 3.5 and Depth 4 give "03.50 x 04.00 m
                // -  14.00 m²  ".
                return bay.Width.ToString("00.00") + " x " + bay.Depth.ToString("00.00") + " m  -  " + (bay.Width * bay.Depth).ToString("00.00") + " m\u00B2  ";
            }

            base.Open();
            this.UpdateItemsState();
            pergolaDesigner.SetHeaderText(this.stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaFeet), GetLeftText(), GetRightText());
            
            this.FuncPAF.ShowFeetGizmos(true);
            UsefullEvents.FireNightMode(false);

            mainCamera = Camera.main;
            pergolaDesigner.PergolaActionIndicators.SetVisibility(true);
        }

        public override void Close()
        {
            base.Close();
            
            this.FuncPAF.ShowFeetGizmos(false);
            pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
        }

        public override void SelectSubObject()
        {
            // Sub-object names are read as "<name>_<kind>"; "F3_feet" gives foot F3 and kind
            // "feet". Names with no underscore are ignored.
            var splitName = PC.objObjInteraction.SelectedSubObject.name.Split('_');
            if (splitName.Length >= 2)
            {
                var generationCenterRequired = false;
                var generationZoomRequired = false;

                if (splitName[1].Equals("feet"))
                {
                    var bay = FuncPAF.GetSelectedBay();

                    // A click on a foot of the selected bay cycles its state: hidden becomes shown
                    // and selected, with that foot's glass data deactivated; selected becomes
                    // hidden and deselected, with its window-box data deactivated; any other foot
                    // just becomes selected.
                    if (bay.ListFeet.Contains(splitName[0]))
                    {
                        var feet = FuncPAF.GetFeet(splitName[0]);
                        if (feet.Hidden)
                        {
                            feet.Hidden = false;
                            FuncPAF.SelectedFeet = splitName[0];
                            generationZoomRequired = true;

                            var pProtection = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;
                            var glass = pProtection.GetGlassDataByName(bay, splitName[0]);
                            if (glass != null)
                            {
                                if(glass.Active)
                                    glass.Active = false;
                            }
                        }
                        else if (feet.Name == FuncPAF.SelectedFeet)
                        {
                            feet.Hidden = true;
                            // Deselection stores "" rather than null, so UpdateItemsState's null
                            // check lets it through and the sliders are then switched off by the
                            // side matches and the IsNullOrEmpty test.
                            FuncPAF.SelectedFeet = "";
                            generationZoomRequired = true;
                            
                            var pProtection = FuncPAF.GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;
                            var windowBox = pProtection.GetWindowBoxDataByName(bay, splitName[0]);
                            if (windowBox != null)
                            {
                                if(windowBox.Active)
                                    windowBox.Active = false;
                            }
                        }
                        else
                        {
                            FuncPAF.SelectedFeet = splitName[0];
                            generationZoomRequired = true;
                        }

                    }
                    else
                    {
                        // A foot outside the selected bay is handled below as a bay change.
                        generationCenterRequired = true;
                    }
                }

                if (splitName[1].Equals("beam") || generationCenterRequired)
                {
                    // A beam click finds its bay by name; a foreign foot picks the bay closest to
                    // the clicked object, relative to the current bay.
                    var bay = generationCenterRequired
                        ? FuncPAF.GetClosestBay(FuncPAF.GetSelectedBay(), PC.objObjInteraction.SelectedSubObject)
                        : FuncPAF.GetBay(splitName[0], true);
                    if (bay != null && FuncPAF.SelectedBayIndex != bay.Index)
                    {
                        // Gizmos are switched off while SelectedBayIndex still names the old bay
                        // and switched back on once it names the new one.
                        FuncPAF.ShowFeetGizmos(false);
                        FuncPAF.SelectedBayIndex = bay.Index;
                        FuncPAF.ShowFeetGizmos(true);
                        generationZoomRequired = true;
                    }
                }

                if (generationZoomRequired)
                {
                    // Runs only when the selection or bay changed, then refreshes the sliders and
                    // the highlighting for the new state.
                    FuncPAF.GenerateCR(true);
                    UpdateItemsState();
                    FuncPAF.ReinitHighlightingSystem();
                }
            }
        }

        private void UpdateItemsState()
        {
            if (FuncPAF == null)
                return;

            var bay = FuncPAF.GetSelectedBay();
            if (bay != null)
            {
                var feetName = FuncPAF.SelectedFeet;
                // A null selection disables both sliders and skips the range setup.
                if (feetName == null)
                {
                    positionSlider.SetIsActive(false);
                    heightSlider.SetIsActive(false);
                    return;
                }

                var feetN = FuncPAF.GetFeetBySide(bay, "_N");
                var feetS = FuncPAF.GetFeetBySide(bay, "_S");
                var feetE = FuncPAF.GetFeetBySide(bay, "_E");
                var feetW = FuncPAF.GetFeetBySide(bay, "_W");

                // The position slider is enabled only when the selected foot is the one
                // GetFeetBySide returns for one of the four side suffixes; the height slider needs
                // only a non-empty selection.
                positionSlider.SetIsActive(
                        ((feetN != null && feetName.Equals(feetN.Name))
                        || (feetS != null && FuncPAF.SelectedFeet.Equals(feetS.Name))
                        || (feetE != null && FuncPAF.SelectedFeet.Equals(feetE.Name))
                        || (feetW != null && FuncPAF.SelectedFeet.Equals(feetW.Name))));

                heightSlider.SetIsActive(string.IsNullOrEmpty(FuncPAF.SelectedFeet) == false);

                var feet = FuncPAF.GetSelectedFeet();
                if (feet != null)
                {
                    positionSlider.UpdateSliderRange(new Vector2(0, 1), true);
                    positionSlider.SetValueFromRange(feet.DeltaPosition);

                    // The height range is 0 to Height − beamSizeH − 0.4; with 2.5 and 0.2 that is
                    // 0–1.9. Elevation is clamped only for display and is stored only after a
                    // slider change.
                    heightSlider.UpdateSliderRange(new Vector2(0, FuncPAF.Height - FuncPAF.beamSizeH - 0.4f), true);
                    heightSlider.SetValueFromRange(Mathf.Clamp(feet.Elevation, heightSlider.GetSliderRange().x, heightSlider.GetSliderRange().y));
                }
            }
        }

        private void OnPositionSliderChanged(float value)
        {
            var feet = FuncPAF.GetSelectedFeet();
            if (feet != null)
            {
                // An exact float comparison; when the value equals the stored one, the write and
                // the regeneration are skipped.
                if(value.Equals(feet.DeltaPosition) == false)
                {
                    positionSlider.SetValueFromRange(value);
                    feet.DeltaPosition = value;
                    this.FuncPAF.GenerateCR(false);
                }
            }
        }

        private void OnHeightChanged(float value)
        {
            var feet = FuncPAF.GetSelectedFeet();
            if (feet != null)
            {
                // Same pattern as the position handler, applied to Elevation.
                if(value.Equals(feet.Elevation) == false)
                {
                    heightSlider.SetValueFromRange(value);
                    feet.Elevation = value;
                    this.FuncPAF.GenerateCR(false);
                }
            }
        }
    }
}
