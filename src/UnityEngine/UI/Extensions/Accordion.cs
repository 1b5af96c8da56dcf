namespace UnityEngine.UI.Extensions
{
	/// <summary>
	/// The layout group and size fitter stack the sections and resize the group. The toggle group
	/// ties the sections' toggles together.
	/// </summary>
	[RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
	[AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
	public class Accordion : MonoBehaviour
	{
	    [SerializeField]
	    private Transition m_Transition;
	    [SerializeField]
	    private float m_TransitionDuration = 0.3f;

	    public Accordion() {}
		
	    // A transition type for the Accordian group.
	    // Instant - show the content instantly
	    // Tween - Open the content
		public enum Transition { Instant, Tween }

		public Transition transition { get { return m_Transition; } set { m_Transition = value; } } 
		public float transitionDuration { get { return m_TransitionDuration; } set { m_TransitionDuration = value; } } 
	}
}
