/*
 * Holds a slider's value state: its range, position, edit text and an optional snap point.
 * SnapDetect records which side of SnapValue Pos is on, and SnapClamp then keeps later values on
 * that side.
 */
using UnityEngine;

public class NewGUIItemSlider : NewGUIItemBase
{

	#region local variables

	/// <summary>
	/// Static, so all sliders share one value, and each Awake rescales it by the global display
	/// ratio.
	/// </summary>
	protected static int CMargin = 10;

	public string TextFormat;

	public string TextUnit;

	protected Texture2D TexBackground;

	public float Prop = 0.5f;

	private float _pos;

	private string _posEdit = "";

	private bool _loop;

	private bool _snapActive;

	private float _snapValue = 250f;

	/// <summary>
	/// -1 below the snap value, 1 above it, 0 exactly on it.
	/// </summary>
	private int _snapState;

	public float Min { get; set; }

	public float Max { get; set; }

	public float Pos
	{
		get
		{
			return _pos;
		}
		set
		{
			_pos = value;
		}
	}

	public string PosEdit
	{
		get
		{
			return _posEdit;
		}
		set
		{
			_posEdit = value;
		}
	}

	public bool Loop
	{
		get
		{
			return _loop;
		}
		set
		{
			_loop = value;
		}
	}

	public bool SnapActive
	{
		get
		{
			return _snapActive;
		}
		set
		{
			_snapActive = value;
		}
	}

	public float SnapValue
	{
		get
		{
			return _snapValue;
		}
		// Setting it switches snapping on and records which side the current Pos is on.
		set
		{
			_snapValue = value;
			SnapActive = true;
			SnapDetect();
		}
	}

	public bool IsEditable { get; set; }

	#endregion

	#region local routines

	public override void Awake()
	{
		base.Awake();
		CMargin = Mathf.FloorToInt(10*UsefullData.GlobalDisplayRatio);
	}

	public void SetBackground(Texture2D bg)
	{
		TexBackground = bg;
	}

	public void SnapDetect()
	{
		if (!SnapActive)
		{
			return;
		}

		if (Pos < SnapValue)
		{
			_snapState = -1;
			return;
		}

		if (Pos > SnapValue)
		{
			_snapState = 1;
			return;
		}
		_snapState = 0;
	}

	/// <summary>
	/// Take a range of 0 to 1000, snap 250 and Pos 100, which gives state -1, so 400 becomes 250.
	/// At state 0 the value picks a side and the method recurses once.
	/// </summary>
	public float SnapClamp(float value)
	{
		if (!SnapActive)
		{
			return value;
		}

		if (_snapState == -1)
		{
			return Mathf.Clamp(value, Min, SnapValue);
		}

		if (_snapState == 1)
		{
			return Mathf.Clamp(value, SnapValue, Max);
		}

		if (value < SnapValue)
		{
			_snapState = -1;
			return SnapClamp(value);
		}

		if (value > SnapValue)
		{
			_snapState = 1;
			return SnapClamp(value);
		}

		_snapState = 0;
		return Mathf.Clamp(value, Min, Max);
	}

	#endregion

}
