using UnityEngine;

/// <summary>
/// Plays what a scene's audio event asks for: background music on one source, sound effects on the
/// other. It honours the player's music and sound settings, and follows a change of the music
/// setting at once.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    public AudioSource musicSource;
    public AudioSource soundSource;

    public void Play(AudioVariable audioVariable)
    {
        if (audioVariable.isMusic)
        {
            musicSource.clip = audioVariable.clip;
            musicSource.loop = true;
            if (GameState.me.MusicIsOn == 1)
            {
                musicSource.Play();
            }
        }
        else if (GameState.me.SfxIsOn == 1)
        {
            soundSource.PlayOneShot(audioVariable.clip);
        }
    }

    void Update()
    {
        bool musicIsOn = GameState.me.MusicIsOn == 1;
        if (musicIsOn && !musicSource.isPlaying && musicSource.clip != null)
        {
            musicSource.Play();
        }
        else if (!musicIsOn && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
    }
}
