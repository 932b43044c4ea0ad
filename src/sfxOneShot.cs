/*
 * Plays a sound on the attached AudioSource and destroys its game object as soon as playback
 * stops. A looping sound stays alive only while PlayLoop keeps being called. It fades in at 5
 * volume units per second up to the requested volume, then fades out at 2 per second once the
 * calls stop, and it stops at zero volume.
 */
using UnityEngine;

public class sfxOneShot : MonoBehaviour
{
    AudioSource src;
    int loopTicker;
    float volume;

    void Awake()
    {
        src = GetComponent<AudioSource>();
        
    }

    void Update()
    {
        if( src.isPlaying )
        {
            if(src.loop)
            {
                if(loopTicker >0)
                {
                    //gradual volume increase
                    src.volume += Time.deltaTime * 5.0f;
                    if( src.volume > volume)
                    {
                        src.volume = volume;
                    }
                }
                else
                {
                    //gradual volume decay
                    src.volume -= Time.deltaTime * 2.0f;
                    if(src.volume <0)
                    {
                        src.volume = 0;
                    }
                }
                //stop sound!
                if (src.volume == 0)
                    src.Stop();
            }
        }
        else
        {
            Object.Destroy(gameObject);
        }

        if(loopTicker > 0)
        {
            loopTicker--;
        }
    }

   

    public AudioClip GetClip()
    {
        return src.clip;
    }

    public void PlayLoop(ref AudioClip clip, float vol, float pitch)
    {
        src.loop = true;
        // Update fades in while the ticker is above zero and then decrements it. Calling this
        // every frame keeps the sound fading in, and a single missed frame still leaves it at 1.
        loopTicker = 2;

        volume = vol;
        // The clip is swapped only when nothing is playing, so a running loop keeps its current
        // clip.
        if (src.isActiveAndEnabled && src.isPlaying == false)
        {
            src.clip = clip;
            src.volume = 0;
            src.Play();

        }
        src.pitch = pitch;
    }

}
