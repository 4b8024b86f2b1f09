using UnityEngine;

public class FXManager : MonoBehaviour {

    public static FXManager Instance { get; private set; }

    public AudioSource source;
    public AudioClip[] clips;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Plays the clip of that name, and nothing while the game's sound is off.
    /// </summary>
    public void PlaySound(string clip_name)
    {
        if (!GameManager.Instance.snd) return;
        foreach (AudioClip clip in clips)
        {
            if (clip.name == clip_name) source.PlayOneShot(clip);
        }
    }
}
