/*
 * Drives a Rigidbody agent on the ground plane from two continuous inputs, forward and turn, each
 * in [-1, 1]. SetContinuousAction stores the inputs and FixedUpdate applies them every physics
 * step. When keyboard testing is enabled and a key is pressed, the keyboard axes override the
 * stored inputs. The inputs persist until they are replaced or cleared by ResetAgentState.
 * GetAgentObservation packs the transform and velocity into flat float lists for an
 * AgentObservationData.
 */
using UnityEngine;

public class AgentController : MonoBehaviour
{
    [Header("Movement Settings")]
    public float moveSpeed = 5f;         // 向前/向后移动速度
    public float turnSpeed = 180f;       // 转向速度 (度/秒)
    [Range(0.1f, 1f)] // Optional: slider in inspector
    public float backwardSpeedMultiplier = 0.5f; // to make backward movement slower

    [Header("Player Input (For Testing)")]
    public bool allowPlayerInput = false; // 是否允许键盘测试
    public string horizontalInputAxis = "Horizontal"; // 水平轴 (转向)
    public string verticalInputAxis = "Vertical";   // 垂直轴 (前进/后退)

    private Rigidbody rb;
    private float aiForwardInput = 0f; // 由Python控制的前进输入
    private float aiTurnInput = 0f;    // 由Python控制的转向输入

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            Debug.LogError("AgentController: Rigidbody component is missing!", this);
            // Disabling the component stops FixedUpdate, so HandleMovement never touches the
            // missing Rigidbody; the public methods still check rb themselves.
            enabled = false;
        }
    }

    void FixedUpdate()
    {
        float finalForwardInput = aiForwardInput;
        float finalTurnInput = aiTurnInput;

        if (allowPlayerInput)
        {
            float playerVertical = Input.GetAxis(verticalInputAxis);
            float playerHorizontal = Input.GetAxis(horizontalInputAxis);

            // This is a 0.01 dead zone: if either axis is pressed, both player axes replace both
            // stored inputs, so pressing only a turn key also zeroes the stored forward input.
            if (Mathf.Abs(playerVertical) > 0.01f || Mathf.Abs(playerHorizontal) > 0.01f)
            {
                finalForwardInput = playerVertical;
                finalTurnInput = playerHorizontal;
            }
        }

        HandleMovement(finalForwardInput, finalTurnInput);
    }

    void HandleMovement(float forwardAmount, float turnAmount)
    {
        float currentMoveSpeed;
        // Only clearly negative input counts as backward; e.g. moveSpeed 5, multiplier 0.5, input
        // -1 and a 0.02 s step move 5 * 0.5 * 0.02 = 0.05 units back per step.
        if (forwardAmount < -0.01f) // Moving backward
        {
            currentMoveSpeed = moveSpeed * backwardSpeedMultiplier;
        }
        else // Moving forward or stationary
        {
            currentMoveSpeed = moveSpeed; // Normal forward speed
        }

        Vector3 moveDirection = transform.forward * forwardAmount * currentMoveSpeed * Time.fixedDeltaTime;
        rb.MovePosition(rb.position + moveDirection);

        // At full input, turnSpeed 180 and a 0.02 s step give 3.6 degrees of yaw per step;
        // multiplying on the right applies it about the agent's own up axis.
        float turnDegrees = turnAmount * turnSpeed * Time.fixedDeltaTime;
        Quaternion turnRotation = Quaternion.Euler(0f, turnDegrees, 0f);
        rb.MoveRotation(rb.rotation * turnRotation);
    }

    public void SetContinuousAction(float[] actions)
    {
        // A null or short array stops the agent instead of keeping the old inputs; any elements
        // past the second are ignored.
        if (actions == null || actions.Length < 2)
        {
            aiForwardInput = 0f;
            aiTurnInput = 0f;
            return;
        }
        aiForwardInput = Mathf.Clamp(actions[0], -1f, 1f);
        aiTurnInput = Mathf.Clamp(actions[1], -1f, 1f);
    }

    public AgentObservationData GetAgentObservation()
    {
        AgentObservationData obs = new AgentObservationData();
        Vector3 pos = transform.position;
        Quaternion rot = transform.rotation;
        Vector3 vel = rb != null ? rb.linearVelocity : Vector3.zero;
        Vector3 fwd = transform.forward;
        obs.Position = new System.Collections.Generic.List<float> { pos.x, pos.y, pos.z };
        // Quaternion components go out in x, y, z, w order, matching the default rotation list.
        obs.Rotation = new System.Collections.Generic.List<float> { rot.x, rot.y, rot.z, rot.w };
        obs.Velocity = new System.Collections.Generic.List<float> { vel.x, vel.y, vel.z };
        obs.ForwardVector = new System.Collections.Generic.List<float> { fwd.x, fwd.y, fwd.z };
        return obs;
    }

    public void ResetAgentState(Vector3 newPosition, Quaternion newRotation)
    {
        transform.position = newPosition;
        transform.rotation = newRotation;
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        // Clearing the stored inputs keeps the agent still after a reset until a new action
        // arrives, and zeroing both velocities stops earlier motion from carrying over.
        aiForwardInput = 0f;
        aiTurnInput = 0f;
    }
}
