/*
 * Waits the configured delay after start, then deactivates its own game object.
 */
using UnityEngine;
using System.Collections;

public class DelayedDeactivation : MonoBehaviour
{
    public float delay = 2f;
    IEnumerator Start()
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
