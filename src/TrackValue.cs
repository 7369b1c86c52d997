/*
 * Wraps one int, float, string or bool for tracking attributes. It records which constructor set
 * the value so the typed getters can check the kind before returning it.
 */
using System.Globalization;

public class TrackValue
{
	public enum HETVType
	{
		eUndefined,
		eInt,
		eFloat,
		eString,
		eBool
	}

	/// <summary>
	/// Only the field matching myType carries meaning; the others keep these defaults.
	/// </summary>
	private int i_value = 0;
	private float f_value = 0.0f;
	private string s_value = "";
	private bool b_value = false;
	private HETVType myType = HETVType.eUndefined;

	public TrackValue(int value)
	{
		myType = HETVType.eInt;
		i_value = value;
	}

	public TrackValue(float value)
	{
		myType = HETVType.eFloat;
		f_value = value;
	}

	public TrackValue(string value)
	{
		myType = HETVType.eString;
		s_value = value;
	}

	public TrackValue(bool value)
	{
		myType = HETVType.eBool;
		b_value = value;
	}

	public HETVType GetType()
	{
		return myType;
	}

	/// <summary>
	/// On a kind mismatch this logs an error and returns 0 rather than throwing; the other getters
	/// return 0.0f, an empty string or false the same way.
	/// </summary>
	public int GetIValue()
	{
		int ret = 0;

		if( myType != HETVType.eInt )
			UnityEngine.Debug.LogError("Error in TrackValue, wrong type");
		else
			ret = i_value;

		return ret;
	}

	public float GetFValue()
	{
		float ret = 0.0f;
		
		if( myType != HETVType.eFloat )
			UnityEngine.Debug.LogError("Error in TrackValue, wrong type");
		else
			ret = f_value;
		
		return ret;
	}

	public string GetSValue()
	{
		string ret = "";
		
		if( myType != HETVType.eString )
			UnityEngine.Debug.LogError("Error in TrackValue, wrong type");
		else
			ret = s_value;
		
		return ret;
	}

	public bool GetBValue()
	{
		bool ret = false;
		
		if( myType != HETVType.eBool )
			UnityEngine.Debug.LogError("Error in TrackValue, wrong type");
		else
			ret = b_value;
		
		return ret;
	}

	public override string ToString()
	{
		switch( myType )
		{
			case HETVType.eInt: return i_value.ToString();
			case HETVType.eBool: return b_value.ToString();
			// Invariant culture keeps 1.5f as "1.5" whatever the device locale.
			case HETVType.eFloat: return f_value.ToString(CultureInfo.InvariantCulture);
			default: return s_value;
		}
	}
}
