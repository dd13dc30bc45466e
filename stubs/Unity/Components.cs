/*
 * Stand-in for the Unity engine's scene loading, Animator, AudioSource and TextMeshPro text: only
 * what the project calls. Scenes are not written: loading one records its name. The animation
 * clips are missing art: Play sets a blank placeholder clip of half a second.
 */
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active;

        public static void LoadScene(string sceneName)
        {
            _active.name = sceneName;
        }

        public static Scene GetActiveScene() { return _active; }
    }
}

namespace UnityEngine.UI
{
}

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Component
    {
        private AnimatorClipInfo[] _clips = new AnimatorClipInfo[0];

        public void Play(string stateName)
        {
            _clips = new[] { new AnimatorClipInfo { clip = new AnimationClip { name = stateName, length = 0.5f } } };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return _clips; }
    }

    public class AudioSource : Component
    {
        private float _volume = 1f;

        public float volume
        {
            get { return _volume; }
            set { _volume = value < 0f ? 0f : value > 1f ? 1f : value; }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text { get; set; }
    }
}
