/*
 * Keeps a capture-the-flag flag either at its base pose or riding on the car that carries it.
 * Awake copies the starting pose into a separate transform made by dupTrans, and drop and reset
 * send the flag back to that pose. While ownerCar is set, each Update in ctf mode snaps the flag
 * onto the car with a fixed local offset, and it puts back the cloth's tear factor after a tear.
 */
using UnityEngine;

[System.Serializable]
public partial class Flag : MonoBehaviour
{
    private Game g;
    private Transform tf;
    private Transform startTrans;

    private GameObject winTransObj;
    private Transform winTrans;

    [HideInInspector]
    public Car ownerCar;
    [HideInInspector]
    public bool attachedToBase = false;

    private InteractiveCloth cloth;
    private float tearFactor;

    public Material defaultMaterial;
    public Material carriedMaterial;
    public GameObject trailFX;


    public virtual void Awake()
    {
        tf = transform;
        g = (Game)FindObjectOfType(typeof(Game));
        // This must be a separate copy, because keeping tf itself would make the saved pose follow
        // the flag.
        startTrans = dupTrans(tf);
        cloth = GetComponent(typeof(InteractiveCloth)) as InteractiveCloth;
        // Saved here so that Update can write the original value back.
        if (cloth) tearFactor = cloth.tearFactor;
    }

    /// <summary>
    /// Lets the carrier go and puts the flag back at its base pose.
    /// </summary>
    public virtual void drop()
    {
        ownerCar = null;
        tf.position = startTrans.position;
        tf.rotation = startTrans.rotation;
    }

    public virtual void updateStartPos()
    {
        // Only the position changes, so the rotation saved in Awake stays the base rotation.
        startTrans.position = tf.position;
    }

    public virtual void Update()
    {
        // Outside ctf mode nothing is updated, the cloth handling included.
        if (Game.arenaMode != "ctf") return;

        if (ownerCar)
        {
            tf.position = ownerCar.tf.position;
            tf.rotation = ownerCar.tf.rotation;

            // Translate works in local space, so after the car's rotation is copied, this offset
            // follows the car's heading.
            tf.Translate(new Vector3(-0.2407185f, 1.113588f, 1.941305f));
            // Car type 11 adds this further local offset on top of the first one.
            if(ownerCar.carTypeNum == 11) tf.Translate(new Vector3( 0,2,2.5f ));
        }

        if (cloth && cloth.isTeared)
        {
            // Whenever the cloth reports a tear, its tear factor is set to zero and then back to
            // the value saved in Awake.
            cloth.tearFactor = 0;
            cloth.tearFactor = tearFactor;
        }
    }

    public virtual void reset()
    {
        drop();
        // Besides drop, reset also clears attachedToBase.
        attachedToBase = false;
    }

    public virtual Transform dupTrans(Transform origTF)
    {
        // Each call adds a new GameObject to the scene to hold the copied pose.
        Transform tf = new GameObject().transform;
        tf.position = origTF.position;
        tf.rotation = origTF.rotation;
        tf.localScale = origTF.localScale;
        return tf;
    }
}
