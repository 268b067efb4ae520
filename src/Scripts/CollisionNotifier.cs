using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Forwards Unity's 2D collision messages to delegates set by other code. A handler left null turns
/// that message into a no-op.
/// </summary>
public class SFCollisionNotifier : MonoBehaviour
{

    /// <summary>
    /// Do angle threshold check on grounded collision
    /// </summary>
    public float AngleThreshold = 0.7f;
	/// <summary>
	/// Is grounded?
	/// </summary>
	public bool IsGrounded = false;

    /// <summary>
    /// Delegate to entered collider;
    /// </summary>
    public UnityAction<Collision2D> CollisionEnterHandler = null;

    /// <summary>
    /// Delegate to exited collider;
    /// </summary>
    public UnityAction<Collision2D> CollisionExitHandler = null;

    /// <summary>
    /// Delegate to staying collider;
    /// </summary>
    public UnityAction<Collision2D> CollisionStayHandler = null;

    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (CollisionEnterHandler != null)
        {
            CollisionEnterHandler.Invoke(collision);
        }
    }

    public void OnCollisionExit2D(Collision2D collision)
    {
        if (CollisionExitHandler != null)
        {
            CollisionExitHandler.Invoke(collision);
        }
    }

    /// <summary>
    /// Unity sends this on every physics step while contact lasts, so the stay handler runs far
    /// more often than the enter or exit handlers.
    /// </summary>
    public void OnCollisionStay2D(Collision2D collision)
    {
        if (CollisionStayHandler != null)
        {
            CollisionStayHandler.Invoke(collision);
        }
    }
}
