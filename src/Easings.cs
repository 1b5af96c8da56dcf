/// <summary>
/// Easing curves over p in 0..1.
/// </summary>
static public class Easings
{
	public enum Functions
	{
		CubicEaseIn,
		CubicEaseOut
	}

	static public float Interpolate(float p, Functions function)
	{
		switch (function)
		{
			case Functions.CubicEaseOut:
				float f = p - 1.0f;
				return f * f * f + 1.0f;
			default:
				return p * p * p;
		}
	}
}
