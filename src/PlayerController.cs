/*
 * A character driven by input axes named per instance, so two players can use different controls.
 * After base movement it places iconTarget on the grid cell in front of the hand and shows the
 * price of the held item. It keeps the target item's targetted counter in sync and, on the grab
 * button, either picks up the target or drops the held item there and takes whatever was on that
 * cell.
 */
using UnityEngine;

public class PlayerController : CharController
{
	public string CtrlHoriz = "Horizontal";
	public string CtrlVert  = "Vertical";
	public string CtrlGrab  = "Grab";

	public Transform iconTarget;
	private Grabbable _prevTarget;

	public TextMesh  txtPrice;
	private Renderer _iconRend;
	private Color    _iconColor;

	protected override void Start()
	{
		base.Start();
		_iconRend = iconTarget.GetComponent<Renderer>();
		_iconColor = _iconRend.material.color;
	}

	protected override void Update()
	{
		// Player controls
		_dirX = Input.GetAxis(CtrlHoriz);
		_dirZ = Input.GetAxis(CtrlVert);

		// Rest of CharController processing
		base.Update();

		// Target
		var handDir = new Vector3( Mathf.Cos(_handAngle * Mathf.Deg2Rad), 0, Mathf.Sin(_handAngle * Mathf.Deg2Rad) );
		iconTarget.position = new Vector3( Mathf.RoundToInt( transform.position.x + handDir.x ), iconY,
			Mathf.RoundToInt( transform.position.z + handDir.z ) );
		// Price text
		if (grabbed)
			txtPrice.text = Grabbable.TierNamesRich[(int)grabbed.tier] +" $"+ Grabbable.Prices[(int)grabbed.tier];
		else
			txtPrice.text = string.Empty;

		// Check for nearby item
		var item = Singleton<Game>.Instance.GetItem( iconTarget.position, false );
		// The previous target is released before the new one is claimed each frame, so targetted
		// counts the players aiming at an item in the current frame.
		if (_prevTarget)
			_prevTarget.targetted--;
		_prevTarget = item;
		if (item)
			item.targetted++;
		// Red means a press would swap the held item with an occupied cell.
		_iconRend.material.color = grabbed && item ? Color.red : _iconColor;

		// Grab or swap item
		if (Input.GetButtonDown(CtrlGrab))
		{
			if (!grabbed) {
				if (item)
					Grab( Singleton<Game>.Instance.ExtractItem(item) );
			} else {
				// The target is extracted before the held item is put down, so the cell is free.
				// The player then grabs the extracted item.
				if (item) // Remove swapped item right away
					Singleton<Game>.Instance.ExtractItem(item);
				grabbed.transform.position = iconTarget.position;
				Singleton<Game>.Instance.PutItem( grabbed );
				Ungrab();
				Grab(item);
			}
		}
	}
}
