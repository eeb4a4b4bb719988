/*
 * Reads input and moves a first-person player each frame, and while online sends the position and
 * look direction as a UDP datagram every frame. The input callbacks only store the latest vectors.
 * Update uses them in a fixed order: camera first, then movement, then the send.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Handles the player input and sends updates to the NetworkManager
/// </summary>
public class PlayerController : MonoBehaviour
{
    public float walkSpeed = 1;
    public float sensitivity = 1;
    public bool online = false;

    /// <summary>
    /// Accumulated vertical look angle, kept between cameraVerticalClamp.x and
    /// cameraVerticalClamp.y, so x must be the lower bound.
    /// </summary>
    private float camVertRot;
    public Vector2 cameraVerticalClamp;
    public Vector2 movementInput { get; private set; }
    public Vector2 cameraInput { get; private set; }

    [Header("References")]
    public Camera cam;
    public Light torch;

    private NetworkWriter writer = new NetworkWriter();

    private Vector3 lastPos;
    private Vector3 velocity;

    private CharacterController cc;

    #region Unity Build-In

    private void Awake()
    {
        cc = GetComponent<CharacterController>();
    }

    private void Start()
    {
        ToggleCursor(false);
    }

    void Update()
    {
        CameraMovementUpdate();
        MovementUpdate();

        if (online)
        {
            // The writer is reused every frame, so it must be cleared first or earlier datagrams
            // would be sent again.
            writer.Clear();
            writer.WriteUDPDatagram_Movement(transform.position, cam.transform.forward);
            NetworkManager.SendUDPMessage(writer.AsArray());
        }
    }

    #endregion

    #region Input

    //CATCHES INPUT SENT FROM: Player Input
    public void OnMove(InputValue value)
    {
        movementInput = value.Get<Vector2>();
    }

    public void OnCameraMove(InputValue value)
    {
        cameraInput = value.Get<Vector2>();
    }

    public void OnInteract()
    {
        Debug.Log("Interact!");
    }

    public void OnUse()
    {
        Debug.Log("Use!");
        torch.enabled = !torch.enabled;
    }

    #endregion

    #region Movement

    void MovementUpdate()
    {
        var move = transform.forward * movementInput.y + transform.right * movementInput.x;
        // SimpleMove takes a speed in units per second and applies gravity itself, so the move is
        // not scaled by deltaTime.
        cc.SimpleMove(move * walkSpeed);
    }

    private void CameraMovementUpdate()
    {
        transform.Rotate(Vector3.up, cameraInput.x * sensitivity * Time.deltaTime);

        camVertRot = Mathf.Clamp(camVertRot + cameraInput.y * sensitivity * Time.deltaTime, cameraVerticalClamp.x, cameraVerticalClamp.y);
        // Negated so positive vertical input tilts the camera up; only the camera pitches, while
        // yaw stays on the body.
        cam.transform.localEulerAngles = new Vector3(-camVertRot, 0);
    }

    private void ToggleCursor(bool unlocked)
    {
        Cursor.lockState = unlocked ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = unlocked;
    }
    #endregion
}
