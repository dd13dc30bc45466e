/*
 * Shows and hides the scene's views by their type, finding them among the scene's objects, hidden
 * ones included. It also runs coroutines for objects that are not MonoBehaviours, such as an
 * Episode's download.
 */
namespace RalviTra.IxneRia.UI
{
    using UnityEngine;

    public class UIManager : MonoBehaviour
    {
        #region Variables Declarations
        private static UIManager _instance;

        /// <value>The instance.</value>
        public static UIManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<UIManager>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("UIManager").AddComponent<UIManager>();
                    }
                }

                return _instance;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shows the scene's view of the given type with its animation and returns it.
        /// </summary>
        public T ShowView<T>() where T : UIView
        {
            var view = FindObjectOfType<T>(true);
            if (view != null)
                view.Show();

            return view;
        }

        /// <summary>
        /// Hides the scene's view of the given type with its animation.
        /// </summary>
        public void HideView<T>() where T : UIView
        {
            var view = FindObjectOfType<T>(true);
            if (view != null)
                view.Hide();
        }
        #endregion
    }
}
