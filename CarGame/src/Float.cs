/*
 * Each physics step this pushes the rigidbody toward a surface that a downward raycast finds on
 * layer 19, with a force proportional to the height difference.
 */
using UnityEngine;

[System.Serializable]
public class Float : MonoBehaviour
{
    private Transform tf;
    private Rigidbody rb;

    public virtual void Awake()
    {
        tf = transform;
        rb = rigidbody;
    }

    public virtual void FixedUpdate()
    {
        int layerMask = (1 << 19);
        RaycastHit hit = new RaycastHit();
        // The ray starts 10 units above the object and runs 20, so it finds surfaces up to 10
        // units above or below.
        if (Physics.Raycast(tf.position + new Vector3(0, 10, 0), Vector3.down, out hit, 20, layerMask))
        {
            float waterLevel = hit.point.y;
            // For example, 0.5 below the surface gives an upward force of 5, and above the surface
            // the force turns negative.
            float mag = (waterLevel - tf.position.y) * 10;

            rb.AddForce(new Vector3(0, mag, 0));
            print(mag);
        }
    }
}
