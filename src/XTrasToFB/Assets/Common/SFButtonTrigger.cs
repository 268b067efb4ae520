/*
 * Acts as a physical push button. Contact or trigger overlap from a body with a Rigidbody2D, other
 * than this object or its direct children, fires the source and target animator triggers and
 * movers once. Each further contact refreshes a timestamp. With AutoReset, Update releases the
 * button once no contact has come for longer than AutoResetTime, firing the unpress and deactivate
 * triggers.
 */
using Assets.Common.Source;
using UnityEngine;
using UnityEngine.Events;


public class SFButtonTrigger : MonoBehaviour
{

    public Animator Source;
    public SFMover SourceMover;
    public Animator Target;
    public SFMover TargetMover;
    public bool AutoReset;
    public bool AutoResetTarget = true;
    /// <summary>
    /// Stay callbacks keep refreshing the timestamp, so with the default the reset comes 0.2 s
    /// after the last contact.
    /// </summary>
    public float AutoResetTime = 0.2f;

    private bool _activated = false;
    private float _lastTouchTime;
    // Use this for initialization
    void Start()
    {

	}
	
	// Update is called once per frame
	void Update () {
	    if (_activated && AutoReset)
	    {
	        if (Time.time - _lastTouchTime > AutoResetTime)
	        {
	            _activated = false;

                // When AutoResetTarget is false only the source resets, and the target stays
                // activated.
                if (AutoResetTarget)
	            {
                    if (Target != null)
                    {
                        Target.SetTrigger("OnDeactivated");
                    }

	                if (TargetMover != null)
	                {
	                    TargetMover.SetMovesForward(false);
	                }
	            }

                if (Source != null)
                {
                    Source.SetTrigger("OnUnpressed");
                }
	            if (SourceMover != null)
	            {
	                SourceMover.SetMovesForward(false);
	            }
	        }
	    }
	}

    private void HandleTrigger(Collider2D collider)
    {
        var r = collider.gameObject.GetComponent<Rigidbody2D>();
        if (r == null)
        {
            // A collider on a child object counts when an ancestor holds the Rigidbody2D.
            r = collider.gameObject.GetComponentInParent<Rigidbody2D>();
        }

        if (r == null)
        {
            return;
        }

        if(collider.gameObject == gameObject)
        {
            return;
        }

        // Only direct children are excluded; deeper descendants still press the button.
        if (collider.gameObject.transform.parent == transform)
        {
            return;
        }

        if (!_activated)
        {
            if (Target != null)
            {
                Target.SetTrigger("OnActivated");
            }
            if (TargetMover != null)
            {
                // The target mover flips direction on each activation, so successive presses
                // toggle it, while a reset always sets it back to not moving forward.
                TargetMover.SetMovesForward(!TargetMover.MovesForward);
            }

            if (Source != null)
            {
                Source.SetTrigger("OnPressed");
            }
            if (SourceMover != null)
            {
                SourceMover.SetMovesForward(true);
            }
            _activated = true;
        }

        // Refreshed on every contact, whether or not this contact activated the button.
        _lastTouchTime = Time.time;
    }

    public void OnCollisionEnter2D(Collision2D collision)
    {

        foreach (var contact in collision.contacts)
        {
            HandleTrigger(contact.collider);
        }

    }

    public void OnCollisionStay2D(Collision2D collision)
    {
        foreach (var contact in collision.contacts)
        {
            HandleTrigger(contact.collider);
        }
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
        HandleTrigger(collider);
    }

    public void OnTriggerStay2D(Collider2D collider)
    {
        HandleTrigger(collider);
    }
}
