/*
 * An AI walker that moves in the direction given by SetDir. On touching a non-crap item outside
 * the home, it grabs the item and turns back. It also turns back when the point half a unit ahead
 * lies inside the home. Return reverses the direction once per trip, and SetDir re-arms it.
 */
using UnityEngine;

public class Ratman : CharController
{
	[Header("Ratman")]
	public Transform proximityTrigger;
	public bool entering;
	public bool _returning;
	public Transform _target; ///< Only visible in editor

	protected override void Start()
	{
		base.Start();
	}

	public void SetDir(float dx, float dz)
	{
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		_returning = false;
		_dirX = dx;
		_dirZ = dz;
	}

	protected override float CalcMoveForce()
	{
		// Force is four times higher while carrying, to make its escape faster.
		return grabbed ? moveForce * 4f : moveForce;
	}

	protected override float CalcTargetHandAngle()
	{
		return grabbed ? 90f : base.CalcTargetHandAngle();
	}
	
	private void OnTriggerEnter(Collider col)
	{
		if (!grabbed) {
			var gb = col.GetComponentInParent<Grabbable>();
			if (gb && gb.tier != Grabbable.Tier.Crap && !Singleton<Game>.Instance.IsInsideHome( gb.transform.position )) {
				Debug.Log("TRIGGER GB"+ col);
				Grab(gb);
				Return();
			}
		}
	}

	private void Return()
	{
		if (!_returning) {
			_returning = true;
			// Flipping both components sends it back the way it came.
			_dirX *= -1;
			_dirZ *= -1;
		}
	}

	protected override void Update()
	{
		base.Update();
		proximityTrigger.rotation = Quaternion.Euler( 0, _handAngle, 0 );

		if (!_returning && Singleton<Game>.Instance.IsInsideHome( transform.position + new Vector3(_dirX, 0, _dirZ) * 0.5f ))
			Return();
	}

	private void OnDrawGizmos()
	{
		if (_target)
			Gizmos.DrawWireSphere( _target.transform.position, 2 );
	}
}
