using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Free-fly debug camera: the mouse steers pitch and yaw, WASD moves in local space, shift
/// accelerates and space keeps the height fixed.
/// </summary>
public class FlyCamera : MonoBehaviour
{
	/*
	wasd : basic movement
	shift : Makes camera accelerate
	space : Moves camera on X and Z axis only.  So camera doesn't gain any height*/


    [SerializeField] float mainSpeed = 100.0f; //regular speed
    [SerializeField] float shiftAdd = 250.0f; //multiplied by how long shift is held.  Basically running
    [SerializeField] float maxShift = 1000.0f; //Maximum speed when holdin gshift
    [SerializeField] float camSens = 0.25f; //How sensitive it with mouse

    /// <summary>
    /// The first frame's delta is measured from this point, so the view can jump once on start.
    /// </summary>
    private Vector3 lastMouse = new Vector3(255, 255, 255); //kind of in the middle of the screen, rather than at the top (play)
    private float totalRun = 1.0f;

    void Update()
    {
        // Per-frame mouse delta. Vertical motion becomes pitch (inverted so moving up looks up)
        // and horizontal becomes yaw; roll is forced to zero.
        lastMouse = Input.mousePosition - lastMouse;
        lastMouse = new Vector3(-lastMouse.y * camSens, lastMouse.x * camSens, 0);
        lastMouse = new Vector3(transform.eulerAngles.x + lastMouse.x, transform.eulerAngles.y + lastMouse.y, 0);

        transform.eulerAngles = lastMouse;
        // Store the raw position, not the delta, as the origin for next frame.
        lastMouse = Input.mousePosition;
        //Mouse  camera angle done.

        //Keyboard commands
        Vector3 p = GetBaseInput();

        if (Input.GetKey(KeyCode.LeftShift))
        {
            // Speed grows with hold time. Example: after one second held, totalRun is about 2, so
            // W gives 2 * 250 = 500 units per second, capped per axis at maxShift.
            totalRun += Time.deltaTime;
            p = p * totalRun * shiftAdd;
            p.x = Mathf.Clamp(p.x, -maxShift, maxShift);
            p.y = Mathf.Clamp(p.y, -maxShift, maxShift);
            p.z = Mathf.Clamp(p.z, -maxShift, maxShift);
        }
        else
        {
            // Halving keeps dropping toward 1 but is clamped, so a new shift press starts again
            // near base speed.
            totalRun = Mathf.Clamp(totalRun * 0.5f, 1f, 1000f);
            p = p * mainSpeed;
        }

        // Scale by frame time so speed is per second, not per frame.
        p = p * Time.deltaTime;
        Vector3 newPosition = transform.position;
        if (Input.GetKey(KeyCode.Space))
        { //If player wants to move on X and Z axis only
            // Translate moves in local space, so a pitched camera would change height; the
            // original y is restored to keep it level.
            transform.Translate(p);
            newPosition.x = transform.position.x;
            newPosition.z = transform.position.z;
            transform.position = newPosition;
        }
        else
        {
            transform.Translate(p);
        }
    }

    /// <summary>
    /// Diagonal input is not normalised, so W+D moves about 1.41 times faster.
    /// </summary>
    private Vector3 GetBaseInput()
    { //returns the basic values, if it's 0 than it's not active.
        Vector3 p_Velocity = new Vector3();
        if (Input.GetKey(KeyCode.W))
        {
            p_Velocity += new Vector3(0, 0, 1);
        }
        if (Input.GetKey(KeyCode.S))
        {
            p_Velocity += new Vector3(0, 0, -1);
        }
        if (Input.GetKey(KeyCode.A))
        {
            p_Velocity += new Vector3(-1, 0, 0);
        }
        if (Input.GetKey(KeyCode.D))
        {
            p_Velocity += new Vector3(1, 0, 0);
        }
        return p_Velocity;
    }
}
