// Stand-in for the Unity engine (UnityEngine): audio that keeps state (AudioClip, AudioSource, AudioListener, AudioSettings).
using System;

namespace UnityEngine {
	public enum AudioSpeakerMode { Stereo = 2 }

	public static class AudioSettings {
		public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;
	}

	public sealed class AudioClip : Object {
		int mSamples, mChannels, mFrequency;
		public float length { get { return mFrequency > 0 ? mSamples / (float)mFrequency : 0f; } }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { mName = name, mSamples = lengthSamples, mChannels = channels, mFrequency = frequency };
		}
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
		public static bool pause;
		internal static void Reset() { volume = 1f; pause = false; }
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public int priority = 128;
		public bool ignoreListenerVolume;
		[NonSerialized] bool mPlaying;
		[NonSerialized] double mStartedAt;

		[field: NonSerialized] public AudioClip lastOneShot { get; private set; }

		float Elapsed { get { return (float)(Time.sUnscaledTime - mStartedAt) * Math.Abs(pitch); } }

		public bool isPlaying {
			get {
				if (!mPlaying || clip == null) return false;
				if (!loop && Elapsed >= clip.length) mPlaying = false;
				return mPlaying;
			}
		}
		public void Play() {
			if (clip == null) return;
			mPlaying = true;
			mStartedAt = Time.sUnscaledTime;
		}
		public void Stop() { mPlaying = false; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		/// <summary>
		/// Only records the clip in lastOneShot; volumeScale is ignored and nothing plays, unlike
		/// Unity, which plays the clip through this source.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) {
			lastOneShot = clip;
		}
	}
}
