/*
 * Shows a message in a popup.
 */
namespace RalviTra.IxneRia.UI
{
    using TMPro;
    using UnityEngine;

    public class UIPopupView : UIView
    {
        #region Variables Declarations
        /// <value>The message shown on the popup's text.</value>
        public string Message
        {
            get { return _messageText.text; }
            set { _messageText.text = value; }
        }

        // Inspector Variables
        [SerializeField]
        private TextMeshProUGUI _messageText;
        #endregion
    }
}
