/*
 * Shows a wrong-code message that hides itself with its animation about two seconds after it is
 * enabled or shown.
 */
using UnityEngine;

namespace RalviTra.IxneRia.UI
{
    public class UIWrongCodeView : UIView
    {
        #region Variables Declarations
        /// <summary>
        /// This holds the seconds left before hiding; a negative value means no countdown is
        /// running.
        /// </summary>
        private float _timer;
        #endregion
        
        #region UIView
        public void OnEnable()
        {
            _timer = 2f;
        }

        public void OnDisable()
        {
            // Disabling the object cancels any countdown in progress.
            _timer = -1;
        }
        
        public override void Show(bool immediate = false)
        {
            base.Show(immediate);
            // The countdown restarts on each Show, even when the object was already enabled.
            _timer = 2f;
        }
        #endregion
        
        #region MonoBehaviour
        public void Update()
        {
            if (_timer < 0)
                return;

            _timer -= Time.deltaTime;

            if (_timer > 0) 
                return;
            
            // Setting the timer negative before Hide makes Update call Hide only once per
            // countdown.
            _timer = -1;

            Hide();
        }
        #endregion
    }
}
