using UnityEngine;

/// <summary>
/// Plays one-shot sounds for any script through <see cref="Instance"/>, set when the scene loads.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Plays one clip picked at random from clips on a new AudioSource at the given position. The
    /// settings mirror a car's own engine AudioSource set-up.
    /// </summary>
    public void PlaySound(AudioClip[] clips, Transform at, bool loop, float volume, float spatialBlend)
    {
        GameObject soundObject = new GameObject("Sound");
        soundObject.transform.position = at.position;

        AudioSource source = soundObject.AddComponent<AudioSource>();
        source.clip = clips[Random.Range(0, clips.Length)];
        source.loop = loop;
        source.playOnAwake = false;
        source.volume = volume;
        source.spatialBlend = spatialBlend;
        source.Play();
    }
}
