/*
 * Moves its object along a polyline of SFMoverPoint positions at a fixed speed, pausing at each
 * reached point for its WaitTime. The state is a segment index plus a distance along that segment.
 * Update advances the distance, steps to the next segment when it passes either end, and stops at
 * the first or last point. At those ends it reverses direction when AutoPlay is set. An optional
 * Animator receives a MoveState integer of 0 for idle, 1 forward and 2 backward.
 */
using System;
using UnityEngine;


/// <summary>
/// A stop on the path: its position and the pause in seconds after arriving there.
/// </summary>
[Serializable]
public class SFMoverPoint
{
    /// <summary>
    /// Position
    /// </summary>
    public Vector3 Pos = Vector3.zero;

    /// <summary>
    /// Point wait time
    /// </summary>
    public float WaitTime = 0;
}

public class SFMover : MonoBehaviour
{
    /// <summary>
    /// Positions
    /// </summary>
    public SFMoverPoint[] Points;

    /// <summary>
    /// Velocity
    /// </summary>
    public float Velocity = 4;

    /// <summary>
    /// Moves forward or backward?
    /// </summary>
    public bool MovesForward = true;

    /// <summary>
    /// Will start PingPong game instantly without any core
    /// </summary>
    public bool AutoPlay = false;


    /// <summary>
    /// Extra animator which will reflect the state current state to animator
    /// </summary>
    public Animator ExtraAnimator = null;

    /// <summary>
    /// Index of the current segment's start point; Update keeps it between 0 and Points.Length - 2.
    /// </summary>
    private int _currentPos;
    /// <summary>
    /// Distance already covered from Points[_currentPos] toward the next point.
    /// </summary>
    private float _currentDelta = 0;


    /// <summary>
    /// Time.time before which Update does nothing; -1 lets movement start at once.
    /// </summary>
    private float _waitUntilTime = -1;

    private SFMover()
    {
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    private void Start()
    {
        // Needs at least one point; Update needs at least two because it reads Points[_currentPos
        // + 1].
        transform.position = Points[_currentPos].Pos;
    }

    // Update is called once per frame
    private void Update()
    {
        if (Time.time < _waitUntilTime) 
            return;

        int moveState = ExtraAnimator == null ? 0 : ExtraAnimator.GetInteger("MoveState");

        // Stops at the far end when moving forward or at the start when moving backward. AutoPlay
        // flips the direction here, so movement resumes on the next frame.
        if ((_currentPos == (Points.Length - 2) && _currentDelta >= (Points[_currentPos + 1].Pos - Points[_currentPos].Pos).magnitude && MovesForward) || (_currentPos == 0 && _currentDelta <= 0 && !MovesForward))
		{
            if (AutoPlay)
            {
                MovesForward = !MovesForward;
            }
            
            //	Idle
		    if (ExtraAnimator != null && moveState != 0)
		    {
		        ExtraAnimator.SetInteger("MoveState", 0);
		    }

            return;
        }

        Vector3 dir = Points[_currentPos + 1].Pos - Points[_currentPos].Pos;
        // At Velocity 4 and 60 frames per second, each frame moves about 0.067 units, so a 2-unit
        // segment takes about 30 frames.
        float step = Velocity * Time.deltaTime;
        if (MovesForward)
        {
            _currentDelta += step;
        }
        else
        {
            _currentDelta -= step;
        }

        if (_currentDelta > dir.magnitude)
        {

            ++_currentPos;
            // Forward arrival: the pause is that of the point just reached.
            _waitUntilTime = Time.time + Points[_currentPos].WaitTime;

            // Past the last point, the mover goes back to the final segment with the full distance
            // so it rests exactly on the end point.
            if (_currentPos == Points.Length - 1)
            {
                --_currentPos;
                _currentDelta = dir.magnitude;
            }
            else
            {
                _currentDelta = 0;
            }
        }
        else if (_currentDelta <= 0)
        {
            // Backward arrival reaches Points[_currentPos], so its wait time is used before
            // stepping to the previous segment.
            _waitUntilTime = Time.time + Points[_currentPos].WaitTime;
            --_currentPos;

            if (_currentPos < 0)
            {
                _currentPos = 0;
                _currentDelta = 0;
            }
            else
            {
                // The direction is recomputed for the previous segment, and the mover starts at
                // its far end.
                dir = Points[_currentPos + 1].Pos - Points[_currentPos].Pos;
                _currentDelta = dir.magnitude;
            }
        }

        if (ExtraAnimator != null)
        {
            if (MovesForward && moveState != 1)
            {
                ExtraAnimator.SetInteger("MoveState", 1);
            }
            if (!MovesForward && moveState != 2)
            {
                ExtraAnimator.SetInteger("MoveState", 2);
            }
        }

        // After a forward hop the distance is 0, so the stale dir has no effect and the object
        // lands on the new point.
        transform.position = Points[_currentPos].Pos + _currentDelta * dir.normalized;
    }

    public void AddPoint()
    {
        Array.Resize(ref Points, Points.Length + 1);
        // New points appear 3 units up and right of the object's current position.
        Points[Points.Length - 1] = new SFMoverPoint() {Pos = transform.position + new Vector3(3, 3, 0)};
    }

    public void SetMovesForward(bool movesForward)
    {
        MovesForward = movesForward;
    }
}
