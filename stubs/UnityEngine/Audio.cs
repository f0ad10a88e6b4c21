// Stand-in for Unity's audio: one microphone, which hears what the host hands it (a WAV file's samples) or
// silence; clips and sources played by the game clock; OnAudioFilterRead called buffer by buffer as it runs.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float[] data;
		public int frequency;

		public int samples { get { return data.Length; } }
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
		public bool loop, mute;
		bool playing;
		double playStart;

		public bool isPlaying { get { return playing && clip != null && (loop || (Engine.time - playStart) * clip.frequency < clip.samples); } }

		public void Play()
		{
			playing = true;
			playStart = Engine.time;
		}

		public void Stop() { playing = false; }

		public void PlayOneShot(AudioClip clip) { Engine.Report("plays " + clip.name + ", " + clip.samples / clip.frequency + " s"); }

		// The latest samples played, at the output rate, up to the game clock's now.
		public void GetOutputData(float[] samples, int channel)
		{
			bool on = isPlaying;
			for (int i = 0; i < samples.Length; i++)
			{
				long at = (long)Math.Floor((Engine.time - playStart - (samples.Length - 1 - i) / (double)AudioSettings.outputSampleRate) * (on ? clip.frequency : 0));
				samples[i] = on && at >= 0 && (loop || at < clip.samples) ? clip.data[at % clip.samples] : 0;
			}
		}
	}

	public static class AudioSettings
	{
		public static int outputSampleRate { get { return 44100; } }

		public static double dspTime { get { return Sound.dspSamples / (double)outputSampleRate; } }
	}

	public static class Microphone
	{
		public static string[] devices { get { return new[] { "Microphone" }; } }

		// Caps of 0 and 0: any frequency, as Unity says it.
		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = maxFreq = 0; }

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			Sound.recording = new AudioClip { name = deviceName, frequency = frequency, data = new float[lengthSec * frequency] };
			Sound.recordLoop = loop;
			Sound.recordStart = Engine.time;
			Sound.written = 0;
			Sound.Record();
			return Sound.recording;
		}

		public static int GetPosition(string deviceName) { return Sound.recording == null ? 0 : (int)(Sound.written % Sound.recording.samples); }

		public static void End(string deviceName) { Sound.recording = null; }
	}

	// The host's side of the audio: what the microphone hears, and the audio clock.
	public static class Sound
	{
		internal static AudioClip recording;
		internal static bool recordLoop;
		internal static double recordStart;
		internal static long written, dspSamples;
		static float[] heard;
		static int heardRate;
		static double heardFrom;
		const int Buffer = 1024;

		internal static void Reset()
		{
			recording = null;
			heard = null;
			dspSamples = 0;
		}

		// From now on the microphone hears these samples (mono), then silence; null for silence at once.
		public static void Hear(float[] samples, int rate)
		{
			heard = samples;
			heardRate = rate;
			heardFrom = Engine.time;
		}

		static float Heard(double time)
		{
			long at = (long)((time - heardFrom) * heardRate);
			return heard != null && at >= 0 && at < heard.Length ? heard[at] : 0;
		}

		// The microphone writes into its clip up to the clock's now; the first sample is there at its start.
		internal static void Record()
		{
			if (recording == null)
				return;
			for (long upTo = (long)((Engine.time - recordStart) * recording.frequency); written <= upTo; written++)
			{
				if (!recordLoop && written >= recording.samples)
				{
					recording = null;
					return;
				}
				recording.data[written % recording.samples] = Heard(recordStart + written / (double)recording.frequency);
			}
		}

		internal static void Run()
		{
			Record();
			var filters = Engine.Scene().Where(g => g.GetComponent<AudioSource>() != null).ToList();
			for (; dspSamples + Buffer <= Engine.time * AudioSettings.outputSampleRate; dspSamples += Buffer)
				foreach (var behaviour in Engine.Behaviours(filters))
					Engine.Call(behaviour, "OnAudioFilterRead", new float[Buffer * 2], 2);
		}
	}
}

namespace UnityEngine.Audio
{
	// Mixes nothing: the stand-in's audio is never heard, so a volume set has nothing to act on.
	public class AudioMixer : Object
	{
		public bool SetFloat(string name, float value) { return true; }
	}
}
