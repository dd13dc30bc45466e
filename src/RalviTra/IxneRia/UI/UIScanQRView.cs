/*
 * Scans QR codes with the camera and sends each decoded non-empty text to EpisodeManager as a key,
 * with a loading screen shown while the check runs. Show subscribes QRScanned to the scanner's
 * finish event and starts the scanner, and OnDisable unsubscribes and stops it. CodeCheck receives
 * the result: success opens the correct-code view, and failure shows the wrong-code message and
 * resets the scanner.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace RalviTra.IxneRia.UI
{
    public class UIScanQRView : UIView
    {
        #region Variables Declarations
        [SerializeField]
        private QRCodeDecodeController _qrScanner;
        #endregion

        #region Public And Protected Methods
        public UIScanQRView()
        {   
        }

        public override void Awake()
        {
			base.Awake();
        }
        #endregion

        #region Private Methods
        void QRScanned(string text)
        {
            // A scan that yields null or empty text is ignored, with no loading screen and no key
            // check.
            if (string.IsNullOrEmpty(text))
                return;

            // A wrong-code message from an earlier attempt is cleared before the new key is
            // checked.
            UIManager.Instance.HideView<UIWrongCodeView>();

            UIManager.Instance.ShowView<UILoadingScreen>();
            EpisodeManager.Instance.ActivateKey(text, CodeCheck);
        }

        public void OnDisable()
        {
            // The scanner is checked here but not in Show, so a missing scanner only goes
            // unnoticed on disable.
            if (_qrScanner == null)
                return;
            
            _qrScanner.onQRScanFinished -= QRScanned;
            _qrScanner.StopWork();
        }
        #endregion
        
        #region UI Methods
        public override void Show(bool immediate = false)
        {
            if(!immediate)
                UIManager.Instance.HideView<UIWrongCodeView>();
            
            // Removing first keeps one subscription when Show is called on a view already shown.
            _qrScanner.onQRScanFinished -= QRScanned;
            _qrScanner.onQRScanFinished += QRScanned;
            _qrScanner.Reset();
            _qrScanner.StartWork();
            base.Show(immediate);
        }
        public override void Hide(bool immediate = false)
        {
            if(!immediate)
                UIManager.Instance.HideView<UIWrongCodeView>();
            
            base.Hide(immediate);
        }
        public void BackPressed()
        {
            UIManager.Instance.ShowView<UICodeChoiceView>();
            Hide(false);            
        }
        #endregion
        
        #region Callbacks
        void CodeCheck(bool success)
        {
            UIManager.Instance.HideView<UILoadingScreen>();

            if (success)
            {
                UICorrectCodeView correctCodeView = UIManager.Instance.ShowView<UICorrectCodeView>();
                // The accepted code leaves this scan view to be hidden by the correct-code view,
                // so it stays open here.
                correctCodeView.ViewToHide = this;
            }
            else
            {
                UIManager.Instance.ShowView<UIWrongCodeView>();
                // The scanner is reset only after a rejected key; after an accepted one it is left
                // as it is.
                _qrScanner.Reset();
            }
        }
        #endregion
    }
}
