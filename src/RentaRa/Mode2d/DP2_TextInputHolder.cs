/*
 * Handles a text indicator. Its floating text, typed in one input field, is written into the
 * selected shape's resizable text rect, and a second field mirrors its text into a bottom label.
 * Start wires the add button itself and does not call base.Start. New indicators spawn in white
 * and take the current floating text through AddShapeProperties. Deselecting clears the floating
 * text field.
 */
using RentaRa.EventSystemProject;
using TMPro;
using UnityEngine;

namespace RentaRa.Mode2d
{
    public class DP2_TextInputHolder : ShapeSelectUi
    {
        
        [Header("Text Input")]
        [SerializeField] protected TMP_InputField movingTextIF;
        
        [Space]
        [SerializeField] protected ReSizableInputTextRect reSizableInputTextRectPrefab;

        [SerializeField] protected RectTransform spawnParent;
        
        


        [Space]
        [SerializeField] protected TMP_InputField bottomIF;
        [SerializeField] protected TMP_Text bottomText;
        


        protected override void Start()
        {
            addButton.onClick.AddListener(() =>
            {
                OnAddButtonPressed();
            });
            
            bottomIF.onValueChanged.AddListener(value =>
            {
                // The label always shows exactly what is typed into the bottom field.
                bottomText.text = value;
            });


            movingTextIF.onValueChanged.AddListener(value =>
            {
                // Edits go to the shape only while this panel is selected, so clearing the field
                // after deselection leaves the shape's text as it was.
                if (_isSelected)
                {
                    var shapeDP = Tab_DP2.Instance.GetSelectedShape();
                    if (shapeDP != null)
                    {
                        shapeDP.GetComponent<ReSizableInputTextRect>().SetUp(movingTextIF.text, true);
                    }
                }
            });
            
           
        }
        
        protected override void OnAddButtonPressed()
        {
            // The color input is not used here, so text indicators always spawn in white.
            Tab_DP2.Instance.SpawnShape(ShapeType, Color.white);
            FlashAddButton();
        }
        
        
        public override void AddShapeProperties(ShapeDP shapeDP)
        {
            shapeDP.GetComponent<ReSizableInputTextRect>().SetUp(movingTextIF.text, true);
        }
        

        
        
        public void SetInputFieldValue(string value)
        {
            movingTextIF.text = value;
        }
        
        public void SetBottomInputFieldValue(string value)
        {
            bottomIF.text = value;
            // The label is set directly too, rather than relying only on the change listener.
            bottomText.text = value;
        }
        
        public string GetBottomText()
        {
            // This returns the input field's text, not the label's.
            return bottomIF.text;
        }

        /// <summary>
        /// empties the input field text so the next time an indicator might be selected / spawned
        /// the inputfield is set on select
        /// </summary>
        public virtual void ClearFloatingTextInput()
        {
            movingTextIF.text = "";
        }
        
      
        public override void DeSelect()
        {
            // The flag is cleared before the field is emptied, so the movingTextIF listener skips
            // the selected shape and that shape keeps its text.
            _isSelected = false;
            selectIndicator.SetActive(false);
            if(deleteButton != null) deleteButton.gameObject.SetActive(false);
            
            StopFlashingAddButton();
            movingTextIF.text = "";
        }
        
    }
}
