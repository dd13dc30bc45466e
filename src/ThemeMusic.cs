/*
 * Fades the required AudioSource's volume up to 1, or down to a given floor, at 2 volume units per
 * second of frame time. Each Fade call first stops every running coroutine on this object, so only
 * one fade changes the volume at a time.
 */
using System.Collections;

[UnityEngine.RequireComponent(typeof(UnityEngine.AudioSource))]
public class ThemeMusic : UnityEngine.MonoBehaviour
{
    private UnityEngine.AudioSource _source;

    public void Awake()
    {
        _source = GetComponent<UnityEngine.AudioSource>();
    }

    public void FadeIn()
    {
        StopAllCoroutines();
        StartCoroutine(FadeAudioIn());
    }

    private IEnumerator FadeAudioIn()
    {
        var vol = _source.volume;
        while (vol < 1f)
        {
            vol += UnityEngine.Time.deltaTime * 2f;
            _source.volume = vol;
            yield return null;
        }
    }

    public void FadeOut(float low)
    {
        StopAllCoroutines();
        StartCoroutine(FadeAudioOut(low));
    }

    private IEnumerator FadeAudioOut(float low)
    {
        var vol = _source.volume;
        while (vol > low)
        {
            vol -= UnityEngine.Time.deltaTime * 2f;
            _source.volume = vol;
            yield return null;
        }

        // Snaps to low because the last step usually overshoots it: from 0.5 down to 0.25 at 60
        // fps, each step is about 0.033 and the eighth lands near 0.233.
        _source.volume = low;
    }
}
