/*
 * Plays background music through two audio sources that crossfade. PlayMusic picks a clip for the
 * requested track kind, starts it silently on whichever source is not active, and flips
 * activeSource. Each frame, Update raises the active source's volume and lowers the other one. It
 * also stops any source whose volume has reached zero, restarts looping clips that have ended and
 * copies the current save's volume settings to the mixer. StopMusic sets activeSource to -1 so
 * that Update fades both sources out.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
	public enum eTrack {
		Title,
		Failure,
		Success,
		Gameplay,
	}
	public AudioClip trackTitle;
	public AudioClip trackFailure;
	public AudioClip trackSuccess;
	public AudioClip[] tracksMisc;

	public AudioSource src0;
	public AudioSource src1;

	public AudioMixer mixer;
	/// <summary>
	/// 0 or 1 names the source being faded up; -1, set by StopMusic, fades both down.
	/// </summary>
	private int activeSource;
	private MenuManager menu;

	void Start()
	{
		src0.clip = trackTitle;
		src0.loop = true;
		src0.Play();
		src1.clip = trackTitle;
		src1.loop = true;
		menu = GameObject.Find("Menu").GetComponent<MenuManager>();
	}

    public void PlayMusic(eTrack trackType, bool loop = true)
	{
		AudioClip nextTrack = null;
		switch( trackType ) {
		case eTrack.Title:
			nextTrack = trackTitle;
			break;
		case eTrack.Failure:
			nextTrack = trackFailure;
			break;
		case eTrack.Success:
			nextTrack = trackSuccess;
			break;
		case eTrack.Gameplay:
			// Range with int bounds excludes the maximum, so pick runs from 0 to Length-1.
			int pick = UnityEngine.Random.Range( 0, tracksMisc.Length );
			nextTrack = tracksMisc[pick];
			break;
		default:
			break;
		}

		Debug.Log("Playing track: " + nextTrack.name);


		// Clamping turns the -1 left by StopMusic into 0, so after a stop the new clip goes to
		// src1 and src1 becomes the active source.
		activeSource = Mathf.Clamp(activeSource, 0, 1);
		if ( activeSource == 0 ) {
			src1.clip = nextTrack;
			src1.loop = loop;
			src1.volume = 0;
			src1.Play();
		}
		else {
			src0.clip = nextTrack;
			src0.loop = loop;
			src0.volume = 0;
			src0.Play();
		}
        // Flips 0 to 1 and 1 to 0, making the source just started the one Update fades in.
        activeSource = 1 - activeSource;
    }

    public void StopMusic( )
    {
        activeSource = -1;
    }

    void Update()
	{
		// crossfade
		if( activeSource == 0 ) {
            // Fade-in runs at 2 per second, reaching full volume in half a second, while fade-out
            // runs at 0.5 per second and takes two seconds, so the tracks overlap.
            src0.volume = Mathf.MoveTowards(src0.volume, 1f, Time.deltaTime * 2f);
            src1.volume = Mathf.MoveTowards(src1.volume, 0f, Time.deltaTime * 0.5f);
		}
		else if ( activeSource == 1 ) {
            src0.volume = Mathf.MoveTowards(src0.volume, 0f, Time.deltaTime * 0.5f);
            src1.volume = Mathf.MoveTowards(src1.volume, 1f, Time.deltaTime * 2f);
		}
        else {
            src0.volume = Mathf.MoveTowards(src0.volume, 0f, Time.deltaTime * 2f);
            src1.volume = Mathf.MoveTowards(src1.volume, 0f, Time.deltaTime * 2f);
        }

		// A source whose volume has reached exactly zero is stopped, so a stopped source restarts
		// its clip from the beginning next time. Only a looping track is restarted when it ends.
		if( src0.volume == 0) {
			src0.Stop();
		}
		else if( !src0.isPlaying && src0.loop) {
			src0.Play();
		}

		if( src1.volume == 0) {
			src1.Stop();
		}
		else if( !src1.isPlaying && src1.loop) {
			src1.Play();
		}

		if (menu.GetCurrentSave() != null) {
			// Saved volumes map linearly to decibels: 1 gives 0 dB, 0.5 gives -25 dB and 0 gives
			// -50 dB.
			mixer.SetFloat("SfxVol", (menu.GetCurrentSave().volumeSfx - 1f)*50f);
			mixer.SetFloat("MusicVol", (menu.GetCurrentSave().volumeMusic - 1f)*50f);
		}
	}
}
