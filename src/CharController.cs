/*
 * Moves a Rigidbody character along the direction held in the protected _dirX/_dirZ fields, and
 * Update calls Move only when that direction is nonzero. Move eases a hand angle toward the
 * heading, places and turns the hands from it, and pushes the body. A held Grabbable is tracked
 * through Grab and Ungrab and is snapped to grabPosition in LateUpdate.
 */
using UnityEngine;

public class CharController : MonoBehaviour
{
    public Transform handLeft;
    public Transform handRight;
    public Transform body;
    public Transform grabPosition;
    public float angleLerpRate = 2f;
    public float moveForce = 10f;
    public float iconY = 0.1f;
    public Grabbable grabbed = null;
    public float angleOffset = 0f;
    protected float _handAngle;
    protected Rigidbody _rb;
    protected float _dirX;
    protected float _dirZ;

    protected virtual void Start()
    {
        _handAngle = 0f;
        _rb = GetComponent<Rigidbody>();
        // A Grabbable set beforehand is cleared and passed back through Grab; otherwise Grab would
        // refuse it as already held and OnGrab would never run.
        if(grabbed)
        { 
            Grabbable backupGrab = grabbed;
            grabbed = null;
            Grab(backupGrab);
        }
    }

    protected virtual float CalcMoveForce()
    {
        return moveForce;
    }

    protected virtual float CalcTargetHandAngle()
    {
        // Heading in degrees from +X; for example, direction (0, 1) gives 90 plus angleOffset.
        return Mathf.Atan2(_dirZ, _dirX) * Mathf.Rad2Deg + angleOffset;
    }

    protected void Move()
    {
        Vector3 dir = new Vector3(_dirX, 0, _dirZ);
        _handAngle = Mathf.LerpAngle(_handAngle, CalcTargetHandAngle(), angleLerpRate * Time.deltaTime);
        // Cosine maps the angle to 0..1: angle 0 puts the left hand at the second point, and 180
        // at the first.
        handLeft.localPosition = Vector3.Lerp(new Vector3(-0.229f, 0, 0.136f), new Vector3(0.227f, 0.091f, 0.136f), Mathf.Cos(_handAngle * Mathf.Deg2Rad) * 0.5f + 0.5f);
        handLeft.localRotation = Quaternion.Euler(7.854001f, 20.375f, _handAngle);
        handRight.localRotation = Quaternion.Euler(0, 0, _handAngle);
        // Scaled by the frame's share of a physics step, as forces added in Update pile up until
        // the next step; the push per game second then doesn't depend on the frame rate.
        _rb.AddForce(dir * CalcMoveForce() * (Time.deltaTime / Time.fixedDeltaTime));
    }

    protected void Grab(Grabbable gb)
    {
        if(gb == null)
        {
            return;
        }
        // Only one object is held at a time; a second Grab logs and leaves the current one in
        // place.
        if(grabbed)
        {
            Debug.Log("Error, already grabbing!!!");
            return;
        }
        grabbed = gb;
        grabbed.OnGrab(gameObject);
    }

    public Grabbable Ungrab()
    {
        if(grabbed != null)
        {
            Grabbable res = grabbed;
            grabbed.OnUngrab(gameObject);
            grabbed = null;
            return res;
        }
        return null;
    }

    protected virtual void Update()
    {
        if(_dirX != 0 || _dirZ != 0)
        {
            Move();
        }

    }

    void LateUpdate()
    {
        if(grabbed != null)
        {
            // Only position is copied, after this frame's Update moves, so rotation stays the
            // object's own.
            grabbed.transform.position = grabPosition.position;
        }
    }
}
