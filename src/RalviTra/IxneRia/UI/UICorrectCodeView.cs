/*
 * Shown after a key is accepted; once it is visible it hides the view that opened it.
 */
namespace RalviTra.IxneRia.UI
{
    public class UICorrectCodeView : UIView
    {
        #region Variables Declarations
        /// <value>The view to hide once this view is shown.</value>
        public UIView ViewToHide { get; set; }
        #endregion

        #region MonoBehaviour
        public void Update()
        {
            if (ViewToHide == null || State != States.Visible)
                return;

            ViewToHide.Hide();
            ViewToHide = null;
        }
        #endregion
    }
}
