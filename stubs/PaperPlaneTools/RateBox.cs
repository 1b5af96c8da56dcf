// Stand-in for the PaperPlaneTools Rate Box plugin: there is no store to rate in, so Show only
// logs that the rating prompt was asked for.
using UnityEngine;

namespace PaperPlaneTools
{
	public class RateBox
	{
		static RateBox s_instance;

		public static RateBox Instance { get { return s_instance ?? (s_instance = new RateBox()); } }

		public void Show()
		{
			Debug.Log("RateBox: asked to show the rating prompt");
		}
	}
}
