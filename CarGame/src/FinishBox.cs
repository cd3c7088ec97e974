/*
 * Hides up to five effect objects when the scene starts, then shows them all and plays a one-shot
 * finish sound when finish or activate is called.
 */
using UnityEngine;

[System.Serializable]
public class FinishBox : MonoBehaviour
{
    private Game g;

    public AudioClip finishSnd;
    public bool isLanded = false;
    public GameObject ps1;
    public GameObject ps2;
    public GameObject ps3;
    public GameObject ps4;
    public GameObject ps5;
    private int cTiresLanded = 0;


    // Use this for initialization

    public virtual void Start()
    {
        g = (Game)GameObject.FindObjectOfType(typeof(Game));
        // Start hides the effects first, so they appear only after finish or activate runs.
        reset();
    }

    public virtual void finish()
    {
        activate();
    }

    public virtual void reset()
    {
        // ps1 to ps4 must be assigned; ps5 is optional and is skipped when it is empty.
        ps1.active = false;
        ps2.active = false;
        ps3.active = false;
        ps4.active = false;
        if(ps5) ps5.active=false;
    }

    public virtual void activate()
    {
        audio.PlayOneShot(finishSnd);
        ps1.active = true;
        ps2.active = true;
        ps3.active = true;
        ps4.active = true;
        if (ps5) ps5.active = true;

    }
}
