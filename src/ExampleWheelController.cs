/*
 * Drives a rigidbody wheel from the arrow keys and feeds its spin into a material property for the
 * motion blur showcase. Each frame it adds torque about the local X axis, then turns the X angular
 * velocity into a clamped value that it writes to the motion vector renderer's material, when one
 * is assigned.
 */
using UnityEngine;

/// <summary>
/// A simple wheel controller for Motion Blur showcase.
/// </summary>
public class ExampleWheelController : MonoBehaviour
{
    /// <summary>
    /// Caches the shader property ID once so Update does not look the string up every frame.
    /// </summary>
    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start()
    {
        // Start must run before Update, because Update uses m_Rigidbody without a null check.
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raises the spin cap to 100 rad/s, so the wheel can reach the speeds that the motion
        // amount below is scaled against.
        m_Rigidbody.maxAngularVelocity = 100;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        else if (Input.GetKey(KeyCode.DownArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);

        // Divides by the same 100 as the spin cap and flips the sign; for example, an angular
        // velocity of -40 on X gives 0.4.
        float motionAmount = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
        {
            // Clamps to ±0.25, so the 0.4 from the example is written as 0.25; Renderer.material
            // works on that renderer's own material instance.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionAmount, -0.25f, 0.25f));
        }
    }
}
