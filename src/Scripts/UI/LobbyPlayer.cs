/*
 * A player row in the room panel that only displays a name.
 */
using TMPro;
using UnityEngine;

public class LobbyPlayer : MonoBehaviour
{
    public TextMeshProUGUI playerName;

    public void Init(string playerName)
    {
        this.playerName.text = playerName;
    }
}
