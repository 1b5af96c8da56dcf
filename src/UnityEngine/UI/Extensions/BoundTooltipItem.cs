namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/Bound Tooltip/Tooltip Item")]
    public class BoundTooltipItem : MonoBehaviour
    {
        // the toolTip's text component
        public Text TooltipText;

        // Offset for the tool tip (so it's not under the cursor i.e: 10, -10, 0 to have it up and slighty to the right
        public Vector3 ToolTipOffset;

        // static instance of this tool tip
        private static BoundTooltipItem instance;

        /// <summary>
        /// Return if the tooltip is currently displayed
        /// </summary>
        public bool IsActive
        {
            get { return gameObject.activeSelf; }
        }

        // Initialize the tool tip and set the initial text
        void Awake()
        {
            // The last tooltip to run Awake becomes the shared instance.
            instance = this;
            if (!TooltipText)
                TooltipText = GetComponentInChildren<Text>();
            // Starts hidden. Awake has already run, so instance stays set while the tooltip is
            // inactive.
            HideTooltip();
        }

        /// <summary>
        /// Show the tooltip at the position (specifically a RectTransform from your UI component)
        /// </summary>
        /// <param name="text">The text you want to display</param>
        /// <param name="pos">The position to display</param>
        public void ShowTooltip(string text, Vector3 pos)
        {
            // change text
            if (TooltipText.text != text)
                TooltipText.text = text;
            // Move toolip to position
            transform.position = pos + ToolTipOffset;

            // Activate tooltip
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hide  and deactivate the tooltip
        /// </summary>
        public void HideTooltip()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Return the static tooltip component
        /// </summary>
        public static BoundTooltipItem Instance
        {
            get
            {
                // if no static instance found...
                if (instance == null)
                {
                    // Try to find one
                    instance = FindObjectOfType<BoundTooltipItem>();
                }
                return instance;
            }
        }
    }
}
