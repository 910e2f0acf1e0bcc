using UnityEngine;
using UnityEngine.UI;
using Zalnorel.Global;

public class InputField_DATA : MonoBehaviour
{
    /*
	 * For export DP
	 * 
	 */
    private float value = 1; 
    private InputField inputField;

	#region AWAKE START    

	private void Start()
    {
        inputField = GetComponent<InputField>();
    }

    #endregion END AWAKE START


    #region SET ------------------------------


    /*
     * CLICK METHOD
     * Set the value of the inputfield 
     **/
    public void SetValue(float _value, string _ending = "")
    {
        if (!inputField)
            inputField = GetComponent<InputField>();

        value = _value;
        inputField.text = _value.ToString() + _ending;
    }

    public void SetEmpty()
    {
        if (!inputField)
            inputField = GetComponent<InputField>();

        inputField.text = "";
    }
    #endregion SET END


    #region INDEPENDENT METHODS


    // Refresh value after some modification ! (Safety issue)
    public void RefreshValue()
    {

        Debug.Log("REFRESH VALUE +++++++++++++++");
        // Get value
        string[] sms = inputField.text.Split(' ');
        string value1 = sms[0];
        // Extract the value from text (NO UNITY [MATCH] METHOD WORKS HERE)
        // TO FIX READING ISSUES (SORRY FOR THIS)
        value = PC.objMode2d.TakeFloatFromString(value1);
    }


	#endregion END INDEPENDENT METHODS

	#region GET ----------------------------------


	// Get value by other scripts..
	public float GetValue()
    {
        return value;
    }

    #endregion END GET


}
