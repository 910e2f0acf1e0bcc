/*
 * Drives a three-slider panel for the selected object's height, its rotation around the vertical
 * axis and its uniform scale. Open captures the current selection. While the panel is open, Update
 * copies the object's values into the sliders every frame so they follow changes made elsewhere.
 * Slider changes flow back through the three handlers, which skip locked objects and rebuild CSG
 * or designed surfaces when the object carries either component.
 */
using RentaRa.Scriptables;
using Zalnorel;
using Zalnorel.Global;
using UnityEngine;

namespace RentaRa.UI.Montage.Pergola
{
    public class PergolaDefaultMainControlsUI : PergolaUIFunctionsBase
    {
        [Header("Sliders")]
        [SerializeField] private SliderController sliderControllerLeft;
        [SerializeField] private SliderController sliderControllerMiddle;
        [SerializeField] private SliderController sliderControllerRight;
        
        /// <summary>
        /// Slider ranges are -50 to 50 for height, 0 to 359.9 degrees for rotation, and 0.11 to 4
        /// for scale relative to the scene scale.
        /// </summary>
        private void Start()
        {
            sliderControllerLeft.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Height), new Vector2(-50f, 50f), StaticStrings.Units.heightUnit);
            sliderControllerMiddle.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Rotation), new Vector2(0f, 359.9f), StaticStrings.Units.degreeUnit);
            sliderControllerRight.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.Scale), new Vector2(0.11f, 4f), StaticStrings.Units.scaleUnit);
        }
        
        private void Update()
        {
            if (isOpened && GameObjectToConfigure != null)
            {
                UpdateSliderStats();
            }
        }        
        
        /// <summary>
        /// Handlers are subscribed here and removed in OnDisable. This keeps a disabled panel from
        /// reacting and prevents double subscription after repeated enabling.
        /// </summary>
        private void OnEnable()
        {
            sliderControllerLeft.OnValueChanged += DoLeftSliderAction;
            sliderControllerMiddle.OnValueChanged += DoMiddleSliderAction;
            sliderControllerRight.OnValueChanged += DoRightSliderAction;
        }
        private void OnDisable()
        {
            sliderControllerLeft.OnValueChanged -= DoLeftSliderAction;
            sliderControllerMiddle.OnValueChanged -= DoMiddleSliderAction;
            sliderControllerRight.OnValueChanged -= DoRightSliderAction;
        }

        /// <summary>
        /// The selection is stored before UpdateSliderStats, because that method reads components
        /// from it.
        /// </summary>
        public override void Open()
        {
            base.Open();
            GameObjectToConfigure = PC.objObjInteraction.SelectedObject;
            UpdateSliderStats();
            pergolaDesigner.SetHeaderText(GetObjectName(GameObjectToConfigure), "", "");
        }

        /// <summary>
        /// Scale is shown divided by the scene scale: with CurrentScale 2 and localScale.x 3, the
        /// right slider reads 1.5.
        /// </summary>
        private void UpdateSliderStats()
        {
            sliderControllerLeft.SetSliderFromRange(GameObjectToConfigure.GetComponent<ObjBehav>().RealHeight);
            sliderControllerMiddle.SetSliderFromRange(GameObjectToConfigure.transform.eulerAngles.y);
            sliderControllerRight.SetSliderFromRange(GameObjectToConfigure.transform.localScale.x / PC.objSceneControl.CurrentScale);
        }
        /// <summary>
        /// With no configured object, the value is dropped after logging and the current selection
        /// is picked up, so only the next slider change applies.
        /// </summary>
        private void DoLeftSliderAction(float newValue)
        {
            if (GameObjectToConfigure == null)
            {
                Debug.LogError("No selected Game Object");
                GameObjectToConfigure = PC.objObjInteraction.SelectedObject;
                return;
            }
            
            // Lock is read from the configured object, while the write goes to the current
            // selection; Open makes them the same object. The equality check means a value equal
            // to the current height causes no write and no rebuild.
            if (!GameObjectToConfigure.GetComponent<ObjBehav>().Lock
                && !newValue.Equals(PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().RealHeight)
                )
            {
                PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().SetCurrentHeightAbsolute(newValue);
                
                if (PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null
                    || PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                {
                    PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                }
            }
        }

        private void DoMiddleSliderAction(float newValue)
        {
            if (GameObjectToConfigure == null)
            {
                Debug.LogError("No selected Game Object");
                GameObjectToConfigure = PC.objObjInteraction.SelectedObject;
                return;
            }

            if (!GameObjectToConfigure.GetComponent<ObjBehav>().Lock
                && !newValue.Equals(PC.objObjInteraction.SelectedObject.transform.eulerAngles.y)
            )
            {
                // Only the y angle is replaced; x and z are kept from the current rotation.
                Vector3 auxVect = PC.objObjInteraction.SelectedObject.transform.eulerAngles;
                auxVect.y = newValue;
                PC.objObjInteraction.SelectedObject.transform.eulerAngles = auxVect;
                
                if (PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null
                    || PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                {
                    PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                }
            }
        }

        private void DoRightSliderAction(float newValue)
        {
            if (GameObjectToConfigure == null)
            {
                Debug.LogError("No selected Game Object");
                GameObjectToConfigure = PC.objObjInteraction.SelectedObject;
                return;
            }

            // For ordinary objects, the slider value is multiplied back by the scene scale and
            // applied to all three axes: 2 with CurrentScale 2 gives localScale (4, 4, 4). A
            // surface designer object instead passes the unscaled value to its point data.
            if (!GameObjectToConfigure.GetComponent<ObjBehav>().Lock)
            {
                var surfaceDesignerTag = GameObjectToConfigure.GetComponent<Function_SurfaceDesigner>();
                if (surfaceDesignerTag == null)
                {
                    newValue = newValue * PC.objSceneControl.CurrentScale;
                    if (!newValue.Equals(PC.objObjInteraction.SelectedObject.transform.localScale.x))
                    {
                        PC.objObjInteraction.SelectedObject.transform.localScale = new Vector3(newValue, newValue, newValue);
                        UsefullEvents.FireScaleChange();
                        
                        // After resizing, a switch-light component on the object is told to update
                        // its light scale.
                        var funcSwitchLight = PC.objObjInteraction.SelectedObject.GetComponent<Function_SwitchLight>();
                        if (funcSwitchLight != null)
                        {
                            funcSwitchLight.UpdateLightScale();
                        }
                        
                        if (PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null
                            || PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                        {
                            PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                        }
                    }
                }
                else
                {
                    surfaceDesignerTag.ScalePointsDataAbsolute(newValue);
                }
            }
        }
    }
}
