/*
 * Launches the rigidbody once at start with gravity on, the set force and torque, and draws the
 * force direction in the editor.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Eject : MonoBehaviour
{
    public Vector3 force;
    public Vector3 torque;
    void Start()
    {
        rigidbody.useGravity = true;
        rigidbody.AddForce(force);
        rigidbody.AddTorque(torque);
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, transform.position + force.normalized);
    }
}
