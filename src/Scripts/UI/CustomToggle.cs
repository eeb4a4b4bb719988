/*
 * A clickable toggle that swaps its label between onText and offText and its image between the on
 * and off colors, using hover colors while the pointer is over it. Start shows the initial isOn
 * state. A click flips isOn and shows the non-hover color, even though the pointer is still over
 * the toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomToggle : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public bool isOn;

    [Space]
    public TextMeshProUGUI targetText;
    public string onText;
    public string offText;

    [Space]
    public Image targetGraphic;
    public Color onColor;
    public Color hoverOnColor;
    public Color offColor;
    public Color hoverOffColor;

    void Start()
    {
        targetText.text = isOn ? onText : offText;
        targetGraphic.color = isOn ? onColor : offColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        targetGraphic.color = isOn ? hoverOnColor : hoverOffColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        targetGraphic.color = isOn ? onColor : offColor;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        isOn = !isOn;
        targetText.text = isOn ? onText : offText;
        targetGraphic.color = isOn ? onColor : offColor;
    }
}
