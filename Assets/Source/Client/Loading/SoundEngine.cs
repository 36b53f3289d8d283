/*
 * Plays one streamed MP3 per tile through a single AudioSource, with fades between clips.
 * PlaySound uses the tile's sound layer to decide whether to stop, skip or start
 * StreamPlayAndDownloadClip. That coroutine streams from the disk cache or the web, hands the
 * loaded clip to StartClip, and writes web downloads to the tile's local path. The soundID counter
 * cancels superseded streams and fadeID cancels superseded fades. isSwitchingSound and
 * isFadingSound make a new stream wait until the current switch and fade are over.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Resources;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

[RequireComponent(typeof(AudioSource))]
public class SoundEngine : MonoBehaviour {

	public enum SoundLayer
	{
		Object,
		VrContent,
		VrVideo,
		None
	}

	private static SoundEngine soundEngine;

	[SerializeField]
	private AudioSource audioPlayer;

	[SerializeField]
	private float volume = 1;

	[SerializeField]
	private float fadeTime = 2.3f;
	private AnimationCurve fadeCurve;

	private SoundEngine.SoundLayer previousLayer = SoundEngine.SoundLayer.None;

	private bool isSwitchingSound;
	private bool isFadingSound;
	[SerializeField]
	private bool DebugSoundEngine;

	private int soundID;
	private bool isStoppingClip;
	private static int fadeID;

	/// <summary>
	/// Only the first instance becomes Instance; later ones remove this component and leave their
	/// GameObject in place.
	/// </summary>
	public void Awake() {
		if (soundEngine == null) {
			soundEngine = this;
			this.audioPlayer = base.GetComponent<AudioSource>();
			this.fadeCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
		} else {
			Destroy(this);
		}
	}

	/// <summary>
	/// Object tiles keep the current sound when the previous tile was also Object, and VrContent
	/// always starts a new stream. VrVideo and None stop the clip and bump soundID so any running
	/// stream gives up.
	/// </summary>
	public void PlaySound(Tile tile) {
		switch (tile.SoundLayer) {
		case SoundEngine.SoundLayer.Object:
			if(this.previousLayer == SoundEngine.SoundLayer.Object)
				return;
			break;
		case SoundEngine.SoundLayer.VrVideo:
			this.StopClip();
			soundID++;
			// Resetting to None lets the next Object tile start its sound again.
			previousLayer = SoundEngine.SoundLayer.None;
			return;
		case SoundEngine.SoundLayer.None:
			if(Debug.isDebugBuild && DebugSoundEngine) {
				Debug.Log("No sound available for this tile");
			}
			this.StopClip();
			soundID++;
			previousLayer = tile.SoundLayer;
			return;
		}
		
		this.StartCoroutine(StreamPlayAndDownloadClip(tile));	
		previousLayer = tile.SoundLayer;
	}

	private IEnumerator StreamPlayAndDownloadClip(Tile tile) {
		// Each call takes a new ID; any later PlaySound or stop changes soundID, and this
		// coroutine then ends at its next check.
		soundID++;
		int usingSoundID = soundID;

		//Wacht tot het audiospeler niet aan het overschakelen is.
		while (isSwitchingSound || isFadingSound) {
			if(usingSoundID != soundID) {
				if(Debug.isDebugBuild && DebugSoundEngine) {
					Debug.Log("<color=red>SoundID changed so breaking.</color>");
				}
				yield break;
			}
			yield return null;
		}

		//Haal nu de relevanter informatie op om mee te kunnen downloaden.
		string url = string.Empty;
		bool local = false;
		if(Manager<Cache>.Instance.IsAvailableFromDisk(tile.LocalSoundURL)) {
			url = "file:///" + tile.LocalSoundURL;
			local = true;
		} else {
			url = tile.WebSoundURL;
		}

		//Start met downloaden als er een url is.
		if(!string.IsNullOrEmpty(url)) {
			using(WWW clipWWW = new WWW(url)) {

				// One 120-second budget is shared by the streaming wait and the full download
				// below. If loading the stream took 5 seconds, 115 remain for the rest of the
				// file.
				float timeout = SoundEngine.downloadTimeout;

				AudioClip audioClip = null;
				try {
					// Requests a streaming 2D MPEG clip, so it can start playing before the whole
					// file has arrived.
					audioClip = clipWWW.GetAudioClip(false, true, AudioType.MPEG);
				} catch (Exception e) {
					Debug.Log(e.Message);
					yield break;
				}
				if(audioClip == null) {
					throw new NullReferenceException("clipWWW.GetAudioClip returned null.");
				}

				while(audioClip.loadState != AudioDataLoadState.Loaded) {

					timeout = timeout - Time.deltaTime;
					if(timeout <= 0) {
						throw new TimeoutException("Timed out downloading the audio file.");
					}
					if(audioClip.loadState == AudioDataLoadState.Failed) {
						throw new Exception("Audio data failed to load.");
					}

					//Foutcheck terwijl hij aan het downloaden is.
					if(!string.IsNullOrEmpty(clipWWW.error)) {
						throw new Exception(clipWWW.error);
					}

					//Check of de ID niet veranderd is.
					if(usingSoundID != soundID) {
						if(Debug.isDebugBuild && DebugSoundEngine) {
							Debug.Log("<color=red>SoundID changed so destroying clip and breaking.</color>");
						}
						Destroy(audioClip);
						yield break;
					}
					
					yield return null;
				}
				audioClip.name = Path.GetFileName(url);

				// Playback starts without waiting for StartClip, while this coroutine keeps the
				// same WWW alive to finish the download.
				StartCoroutine(StartClip(audioClip));

				//Als het lokaal is dan hoeven wij niks te verwijderen want hij zit al in de cache.
				//Maar als het een download is dan moeten wij het opslaan.
				if(!local) {
					if(Debug.isDebugBuild && DebugSoundEngine) {
						Debug.Log("<color=red>Going to download the mp3</color>");
					}

					while(!clipWWW.isDone) {
						timeout = timeout - Time.deltaTime;
						if(timeout <= 0) {
							Debug.Log("Timed out downloading the audio");
							yield break;
						}

						//Foutcheck.
						if(!string.IsNullOrEmpty(clipWWW.error)) {
							throw new Exception(clipWWW.error);
						}

						yield return null;
					}
				
					//Als het gelukt is dan slaan wij het op.
					if(clipWWW.isDone) {
						try {
							File.WriteAllBytes(tile.LocalSoundURL, clipWWW.bytes);

							if(Debug.isDebugBuild && DebugSoundEngine) {
								Debug.Log("<color=green>Writing mp3 to disk</color>");
							}
						} catch (Exception e) {
							throw e;
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// isSwitchingSound blocks new streams while the old clip fades out. The fade-in started at the
	/// end is not awaited, but it still holds isFadingSound, so queued streams also wait for it.
	/// </summary>
	private IEnumerator StartClip(AudioClip clip) {
		if (clip == null) {
			throw new ArgumentNullException("clip");
		}

		if (Debug.isDebugBuild && DebugSoundEngine) {
			Debug.Log("<color=green>Starting clip</color>");
		}


		isSwitchingSound = true;
		if (this.audioPlayer.isPlaying) {
			if (Debug.isDebugBuild && DebugSoundEngine) {
				Debug.Log("<color=red>stopping currently playing clip first</color>");
			}
			yield return this.StartCoroutine(FadeSound(0.0f));
			this.audioPlayer.Stop();
			Destroy(this.audioPlayer.clip);
			this.audioPlayer.clip = clip;
			this.audioPlayer.Play();
			isSwitchingSound = false;

			if (Debug.isDebugBuild && DebugSoundEngine) {
				Debug.Log("<color=blue>starting fade in of the new clip</color>");
			}
			this.StartCoroutine(FadeSound(this.volume));
		} else {
			if (this.audioPlayer.clip != null) {
				Destroy(this.audioPlayer.clip);
			}
			// Volume starts at 0 so the clip fades in from silence.
			this.audioPlayer.volume = 0;
			this.audioPlayer.clip = clip;
			this.audioPlayer.Play();
			isSwitchingSound = false;

			if (Debug.isDebugBuild && DebugSoundEngine) {
				Debug.Log("<color=green>Starting new clip, it wasn't playing.</color>");
			}
			this.StartCoroutine(FadeSound(this.volume));
		}
	}

	public void StopClip() {
		if (audioPlayer.isPlaying || audioPlayer.clip != null) {
			StartCoroutine(StopAndDestroyClip());
		}
	}

	private IEnumerator StopAndDestroyClip() {
		// While a stop is already fading out, later calls return at once instead of starting a
		// second fade.
		if (isStoppingClip) {
			yield break;
		}
		if (Debug.isDebugBuild && DebugSoundEngine) {
			Debug.Log("<color=red>Going to stop and destroy the clip.</color>");
		}

		isStoppingClip = true;
		yield return StartCoroutine(FadeSound(0.0f));
		audioPlayer.Stop();
		Destroy(audioPlayer.clip);

		if (Debug.isDebugBuild && DebugSoundEngine) {
			Debug.Log("<color=Green>Destroyed the clip.</color>");
		}

		isStoppingClip = false;
	}

	private IEnumerator FadeSound(float endvalue) {
		// A newer FadeSound call raises fadeID, so this loop exits on its next frame and leaves
		// the volume where it was.
		fadeID++;
		int currentID = fadeID;

		if (Debug.isDebugBuild && DebugSoundEngine) {
			Debug.Log("<color=red>Trying to fade sound to: </color>"+endvalue);
		}

		float currentVolume = audioPlayer.volume;
		float currentTime = 0;

		while(currentTime <= fadeTime) {
			if(currentID != fadeID) {
				isFadingSound = false;
				yield break;
			}

			if(!isFadingSound) {
				isFadingSound = true;
			}
			// With the linear curve, fading from 1 to 0 over 2.3 seconds gives a volume of 0.5 at
			// 1.15 seconds. After the loop the target is set exactly.
			float percentage = fadeCurve.Evaluate(currentTime/fadeTime);
			float newVolume = Mathf.Lerp(currentVolume, endvalue, percentage);
			this.audioPlayer.volume = newVolume;
			currentTime += Time.deltaTime;
			yield return null;
		}
		this.audioPlayer.volume = endvalue;

		isFadingSound = false;

		if (Debug.isDebugBuild && DebugSoundEngine) {
			Debug.Log("<color=green>Done fading sound to: </color>"+endvalue);
		}
		yield break;
	}

	//Note that this class is a proper singleton.
	public static SoundEngine Instance {
		get {
			return soundEngine;
		}
	}

	/// <summary>
	/// Seconds allowed per clip for streaming and downloading together.
	/// </summary>
	private static float downloadTimeout = 120f;

	/// <summary>
	/// Lets the next Object tile start its sound even if the previous tile was also Object.
	/// </summary>
	public void ClearPrevious() {
		this.previousLayer = SoundEngine.SoundLayer.None;
	}
}
