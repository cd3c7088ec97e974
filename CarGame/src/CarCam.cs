/*
 * Carries one static flag, which GameScene.NewGame clears for every new scene.
 */
using UnityEngine;

[System.Serializable]
public class CarCam : MonoBehaviour
{
    public static bool insideUnderwaterTunnel = false;
}
