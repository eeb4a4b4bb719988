/*
 * Shows or hides the referenced pause menu object on request.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    [SerializeField]
    GameObject pauseMenu;

    public void Toggle(bool show)
    {
        pauseMenu.SetActive(show);
    }
}
