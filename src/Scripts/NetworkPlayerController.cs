using UnityEngine;

// The avatar of another player
public class NetworkPlayerController : MonoBehaviour
{
    public void Move(Vector3 position, Vector3 forward)
    {
        transform.position = position;
        transform.forward = forward;
    }
}
