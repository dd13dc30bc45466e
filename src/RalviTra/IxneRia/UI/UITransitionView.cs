/*
 * Fades out the theme music as the view appears, then starts the stored Episode once the base
 * animation wait completes. The episode only starts from the animated path, because an immediate
 * show, or a view with no Animator, never runs WaitForAnimation.
 */
using UnityEngine;
using System.Collections;

namespace RalviTra.IxneRia.UI
{
    public class UITransitionView : UIView
    {
        #region Variables Declarations
        // Public Variables
        public Episode Episode { get; set; }

        // Inspector Variables
        [SerializeField]
		private ThemeMusic _themeMusic;
        #endregion
        
        #region UIView Methods
        public override void Awake()
        {
            base.Awake();
        }

        public override void Show(bool immediate = false)
        {
			base.Show(immediate);
            _themeMusic.FadeOut(0);
        }
        #endregion

        #region Coroutines
        protected override IEnumerator WaitForAnimation()
        {
            // Waiting on the base coroutine means the state is already settled and
            // AnimationEndedEvent already raised before the episode starts.
            yield return StartCoroutine(base.WaitForAnimation());
            EpisodeManager.Instance.StartEpisode(Episode);
        }
        #endregion
    }
}
