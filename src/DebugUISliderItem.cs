/*
 * Binds one float setting to a row with a name label, a slider, a draggable area and three inputs
 * for the exact value and the lower and upper bounds. Init reads the start value through the
 * getter, draws the texts and registers handlers. Slider moves, drags and submitted inputs then
 * all go through UpdateExactValue, which widens the bounds to include the value and pushes real
 * changes to the setter.
 */
using System;
using UnityEngine;
using Ixnonia;

public class DebugUISliderItem : MonoBehaviour
{
    public UILabel lbl_name;
    public UIInput input_exact, input_from, input_to;
    public UIWidget dragger;
    public UISlider slider;
    public UIEventTrigger trigger;

    private float f_exact, f_from, f_to;
    private System.Func<float> getter;
    private System.Action<float> setter;
    private string s_format;
    
    public float f_dragDelta = 0.5f;
    private int i_decimalPlaces = 2;
    

    public void Init (string _name, System.Func<float> _getter, System.Action<float> _setter, float _val_from, float _val_to, int _i_decimalPlaces = 2) {
        slider.onChange.Clear ();
        trigger.onDrag.Clear ();
        input_from.onSubmit.Clear ();
        input_to.onSubmit.Clear ();
        input_exact.onSubmit.Clear ();

        lbl_name.text = _name;
        // setup exact value
        f_exact = _getter ();
        // setup minimum/maximum bounds
        f_from = _val_from;
        f_to = _val_to;
        
        i_decimalPlaces = _i_decimalPlaces;
        // specify decimal places on slider value
        if (_i_decimalPlaces > 0) {
            s_format = "0.";
            for (int i = 0; i < _i_decimalPlaces ; i++) {
                s_format += "#";
            }
        }
        else s_format = "N0";

        input_from.value = f_from.ToString (s_format);
        input_to.value = f_to.ToString (s_format);
        input_exact.value = f_exact.ToString (s_format);

        // The value passed equals f_exact, so the change branch is skipped: this only widens the
        // bounds if the start value lies outside them and refreshes their texts, and the setter is
        // not called.
        UpdateExactValue (f_exact, true);

        UpdateSlider ();
        slider.onChange.Add (new EventDelegate (UpdateExactValue_Slider));
        trigger.onDrag.Add (new EventDelegate (Drag));
        input_from.onSubmit.Add (new EventDelegate (Submit_From));
        input_to.onSubmit.Add (new EventDelegate (Submit_To));
        input_exact.onSubmit.Add (new EventDelegate (Submit_Exact));

        // connect to storage variable
        getter = _getter;

        // connect to optionscontroller
        setter = _setter;
    }

    void Awake () {

    }

    // Start is called before the first frame update
    void Start () {
        addListeners ();
    }

    void OnDestroy () {
        removeListeners ();
    }

    // Update is called once per frame
    void Update () {

    }

    public void UpdateExactValue_Slider () {
        UpdateExactValue (Mathf.Lerp (f_from, f_to, slider.value), true);
    }

    public void UpdateExactValue (float _f, bool _callback = true) {
        // adjust minimum/maximum bounds to follow exact value if required
        if (_f < f_from) f_from = _f;
        if (_f > f_to) f_to = _f;

        input_from.value = f_from.ToString (s_format);
        input_to.value = f_to.ToString (s_format);

        // Both values are scaled by 10 to the power of the decimal places and compared as whole
        // numbers, so with 2 places 1.234 against 1.231 (123 and 123) is ignored while 1.236 (124)
        // counts.
        if (_f != f_exact &&
            Utils.RoundToInt (_f * Mathf.Pow (10, i_decimalPlaces)) != // easier slider round-comparison calculations
            Utils.RoundToInt (f_exact * Mathf.Pow (10, i_decimalPlaces))
        ) {
            f_exact = _f;
            input_exact.value = f_exact.ToString (s_format);

            // With the callback the new value goes to the setter and the slider is left alone;
            // without it, only the slider is moved to match.
            if (_callback) setter (f_exact);
            else slider.value = (f_exact - f_from) / (f_to - f_from);
        }
    }

    public void UpdateSlider () {
        slider.value = (f_exact - f_from) / (f_to - f_from);
    }

    public void addListeners () {

    }

    public void removeListeners () {

    }

    public void Submit_Exact () {
        float _f = 0;
        if (float.TryParse (input_exact.value, out _f)) {
            UpdateExactValue (_f);
            UpdateSlider ();
        }
    }

    public void Submit_From () {
        float _f = 0;
        if (float.TryParse (input_from.value, out _f)) {
            f_from = _f;
            // Re-applying the current value pulls the bound back if it now excludes it, e.g. exact
            // 5 with a typed lower bound of 10 leaves the bound at 5.
            UpdateExactValue (f_exact);
            UpdateSlider ();
        }
    }

    public void Submit_To () {
        float _f = 0;
        if (float.TryParse (input_to.value, out _f)) {
            f_to = _f;
            UpdateExactValue (f_exact);
            UpdateSlider ();
        }
    }

    public void Drag () {
        // Horizontal touch travel is scaled by the dragger width, e.g. 40 pixels on a 200-wide
        // dragger with f_dragDelta 0.5 adds 0.1, then clamped to the slider's 0 to 1 range.
        slider.value = Mathf.Clamp01 (slider.value + (UICamera.currentTouch.delta.x / dragger.width) * f_dragDelta);
    }

    float _f_d = 0;
    [ContextMenu("Debug")]
    private void d_debug () {
        // Context-menu test binding over 0 to 100 with two places, logging each set value as an
        // error.
        Init ("Test", () => { return _f_d; }, (x) => { _f_d = x; Debug.LogError (_f_d); }, 0, 100, 2);
    }
}
