// Stand-in for Unity's Standard Assets image effects: the components keep their settings and
// render nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		// The given material, or a new one made from the shader (none without a shader).
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (m2Create != null) return m2Create;
			return s != null ? new Material(s) : null;
		}

		protected void OnEnable() { isSupported = true; }

		protected void Start() { CheckResources(); }

		public virtual bool CheckResources() { return isSupported; }

		protected bool CheckSupport(bool needDepth) { isSupported = true; return true; }

		protected void ReportAutoDisable()
		{
			Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
		}
	}

	public class MotionBlur : MonoBehaviour
	{
	}

	public class Bloom : PostEffectsBase
	{
		public enum BloomQuality { Cheap = 0, High = 1 }

		public BloomQuality quality = BloomQuality.High;

		public override bool CheckResources() { return isSupported; }
	}

	public class Antialiasing : PostEffectsBase
	{
		public override bool CheckResources() { return isSupported; }
	}

	public class ColorCorrectionCurves : PostEffectsBase
	{
		public AnimationCurve redChannel = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public AnimationCurve greenChannel = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public AnimationCurve blueChannel = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public float saturation = 1f;
		public bool updateTextures = true;

		public override bool CheckResources() { return isSupported; }

		// The curves would be baked into lookup textures here; nothing is drawn, so it only marks them done.
		public void UpdateParameters() { updateTextures = false; }
	}
}
