/*
 * Holds three assignable callbacks, each paired with a public method that invokes it, so a caller
 * holding only this component can fire code set up elsewhere.
 */
using UnityEngine;

public class SFAnimatorNotifier : MonoBehaviour {

    // Use this for initialization
    public UnityEngine.Events.UnityAction TriggeredAction1;
    public UnityEngine.Events.UnityAction TriggeredAction2;
    public UnityEngine.Events.UnityAction TriggeredAction3;
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void TriggerAction1()
    {
        // The null check lets a trigger fire before anything has been assigned; it then does
        // nothing.
        if (TriggeredAction1 != null)
        {
            TriggeredAction1();
        }
    }

    public void TriggerAction2()
    {
        if (TriggeredAction2 != null)
        {
            TriggeredAction2();
        }
    }

    public void TriggerAction3()
    {
        if (TriggeredAction3 != null)
        {
            TriggeredAction3();
        }
    }
}
