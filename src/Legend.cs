/*
 * Shows a text label that copies another field's text, scales a target object from a 2D slider's
 * value, and switches an associated map object between movable and fixed while recolouring its
 * button. Activate pushes the state into the carrier and the slider, and Update reads it back from
 * the carrier to blink the background. A pool legend also follows the pool transform each frame.
 */
using UnityEngine;
using UI=UnityEngine.UI;

using static Zalnorel.Global.PC;

public class Legend : MonoBehaviour
{
    [SerializeField] Slider_2D slider;
    [SerializeField] UI.Text sourceField;
    [SerializeField] UI.Image background;
    [SerializeField] MapObjectsCarrier carrier;
    [SerializeField] GameObject button;

    float Scaling
    {
        // Both axes use (max degree / 2 + value) / 500; e.g. if GetMaxDegree returned 360 and the
        // value were 90, the scale would be (180 + 90) / 500 = 0.54.
        set { scalingObject.localScale = new Vector3((slider.GetMaxDegree() / 2 + value) / 500, (slider.GetMaxDegree() / 2 + value) / 500, 0.1f); }
    }
    [SerializeField] bool poolLegend;
    Transform pool;
    (Color activated, Color unactivated) buttonColor = (Color.green, new Color(0.38f, 0.38f, 0.48f));
    Transform scalingObject;

    UI.Text targetField;
    // Start is called before the first frame update
    void Start()
    {
        RefreshTargetField();
        // Must run before the Scaling assignment below, because the setter writes to
        // scalingObject.
        scalingObject = (poolLegend) ? transform : background.transform;
        Scaling = slider.Value;
    }
    public void RefreshTargetField()
    {
            GetComponent<UI.Text>().text = sourceField.text;
    }
    public void SetPool(Transform _pool)
    {
        pool = _pool;
    }
    public void Activate(bool _activate = true)
    {
        // Activation is skipped while this object is inactive; deactivation is not.
        if (_activate && !GetComponent<UI.Text>().gameObject.activeSelf) return;
        if (carrier) carrier.MakeRelocatable(_activate);
        if (!_activate && background)
            background.color = Color.clear;
        if (button)
        {
            button.GetComponent<UI.Image>().color = (_activate) ? buttonColor.activated : buttonColor.unactivated;
            button.GetComponentInChildren<UI.Text>().color = (_activate) ? Color.black : Color.white;
        }
        if (slider) slider.MarkObjectAsActivated(_activate);
    }
    private void OnDisable()
    {
        // Disabling forces the deactivated state, so the carrier stops being relocatable and the
        // slider is told the object is no longer activated.
        Activate(false);
    }
    // Update is called once per frame
    void Update()
    {
        if (Input.anyKeyDown) RefreshTargetField();
        if (slider)
            if (PC.In.Click1Hold()) Scaling = slider.Value;
        if (carrier)
            if (carrier.ChectRalocatibility())
                if (!poolLegend)
                    background.color = (Time.time % 1 > 0.5f) ? Color.green : Color.clear;
        // Places the legend at the pool's local position, 2 units lower on z.
        if(poolLegend && pool) transform.localPosition = pool.localPosition + new Vector3(0,0,-2f);
    }
}
