/*
 * Keeps a 0–1 slider and a text field in step for a value in range.x..range.y, and raises OnChange
 * on slider moves.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsSlider : MonoBehaviour
{
    public Vector2 range;

    public UnityEvent OnChange = new UnityEvent();

    [Header("References")]
    public Slider slider;
    public InputField inputField;

    void Invoke()
    {
        OnChange.Invoke();
    }

    public void SetValue(float value)
    {
        inputField.text = value.ToString();
        SetSliderValue(value);
    }

    public void UpdateSettings_Slider()
    {
        // Maps the slider to the range, e.g. range (0, 10) with the slider at 0.25 gives 2.5.
        inputField.text = Mathf.Lerp(range.x, range.y, slider.value).ToString();

        Debug.Log("Slider");
        Invoke();
    }

    public void UpdateSettings_InputField()
    {
        Debug.Log("Input");
        // Unparsable text falls back to the slider's current value; OnChange is not raised on this
        // path.
        if (!float.TryParse(inputField.text, out float value)) value = Mathf.Lerp(range.x, range.y, slider.value);

        inputField.text = Mathf.Clamp(value, range.x, range.y).ToString();
        SetSliderValue(value);
    }

    void SetSliderValue(float value)
    {
        // Inverse of that mapping: 2.5 in range (0, 10) gives 0.25.
        slider.value = (value - range.x) / (range.y - range.x);
    }

    public void Test() { Debug.Log("Test"); }
}
