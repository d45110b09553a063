/*
 * Rolls and spins parts of a rig from their own movement and may play one animation clip. OnEnable
 * records the wheel and ball positions, and Update compares against them each frame to turn
 * travelled distance into roll, storing the new positions afterward. Update also spins each rotate
 * transform at a fixed rate. Both methods do nothing outside a game unless updateInMenu is set.
 */
using UnityEngine;

public class LegsController : MonoBehaviour
{
    public enum DirectionType
    {
        Monodirectional,
        Bidirectional,
        Omnidirectional,
        OmnidirectionalTurn
    }

    public DirectionType directionType;
    public Transform pelvis;

    // Animation
    public Animation anim;
    public string animationName;
    public bool updateInMenu;
    public bool dontPlayAnimationInMenu;

    // Wheels
    public Transform leftWheel;
    public Transform rightWheel;
    private Vector3 lastLeftWheelPosition;
    private Vector3 lastRightWheelPosition;
    public float wheelRadius;

    // Ball
    public Transform ball;
    private Vector3 lastBallPosition;

    // Rotation
    public Transform[] rotateTransforms;
    /// <summary>
    /// Indexed modulo its length: with three transforms and two speeds, the third transform uses
    /// the first speed.
    /// </summary>
    public Vector3[] rotateSpeeds;

    void OnEnable()
    {
        if (!updateInMenu && !Game.Exists)
            return;

        if (leftWheel && rightWheel)
        {
            // Seeding here stops the first Update from rolling the wheels by the distance they
            // moved while disabled.
            lastLeftWheelPosition = leftWheel.position;
            lastRightWheelPosition = rightWheel.position;
        }

        if (ball)
        {
            lastBallPosition = ball.position;
        }

        // Play animation
        if (anim && anim.GetClip(animationName))
        {
            if (Game.Exists || !dontPlayAnimationInMenu)
                anim.Play(animationName);
        }
    }

    void Update()
    {
        if (!updateInMenu && !Game.Exists)
            return;

        // Rotation
        if (rotateTransforms.Length > 0 && rotateSpeeds.Length > 0)
        {
            for (int i = 0; i < rotateTransforms.Length; i++)
            {
                rotateTransforms[i].Rotate(rotateSpeeds[i % rotateSpeeds.Length] * Time.deltaTime);
            }
        }

        // Wheels (Only approximation)
        if (leftWheel && rightWheel)
        {
            Vector3 leftWheelMovement = leftWheel.position - lastLeftWheelPosition;
            Vector3 rightWheelMovement = rightWheel.position - lastRightWheelPosition;

            leftWheelMovement.y = 0f;
            rightWheelMovement.y = 0f;

            // The sign of the dot product with the body's forward axis picks forward or backward
            // roll.
            float leftDot = Vector3.Dot(transform.forward, leftWheelMovement);
            float rightDot = Vector3.Dot(transform.forward, rightWheelMovement);

            // The angle in degrees is distance over radius: moving 0.1 with radius 0.5 rolls 0.2
            // rad, about 11.5 degrees about local X.
            leftWheel.Rotate(new Vector3(leftWheelMovement.magnitude / wheelRadius * Mathf.Rad2Deg * Mathf.Sign(leftDot), 0f, 0f));
            rightWheel.Rotate(new Vector3(rightWheelMovement.magnitude / wheelRadius * Mathf.Rad2Deg * Mathf.Sign(rightDot), 0f, 0f));

            lastLeftWheelPosition = leftWheel.position;
            lastRightWheelPosition = rightWheel.position;
        }

        // Ball
        if (ball)
        {
            Vector3 delta = ball.position - lastBallPosition;
            float x = delta.x;
            // Swapping X and Z and negating the new Z turns the movement 90 degrees about Y, which
            // gives a roll axis lying across the direction of travel.
            delta.x = delta.z;
            delta.z = -x;

            ball.Rotate(delta, delta.magnitude / wheelRadius * Mathf.Rad2Deg, Space.World);

            lastBallPosition = ball.position;
        }
    }
}
