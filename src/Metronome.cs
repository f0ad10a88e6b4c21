/*
 * Synthesises a metronome click on the audio thread. StartMetronom records the DSP clock as a
 * sample position and arms the filter. OnAudioFilterRead then mixes a decaying sine into each
 * buffer and schedules the ticks. Update shows the current beat on the main thread, using getNext
 * as a handoff flag. No sound is produced until StartMetronom has set running.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Metronome : MonoBehaviour
{

	public double bpm = 60.0F;
	public float gain = 0.5F;
	public int signatureHi = 4;
	public int signatureLo = 4;

	public UnityEngine.UI.Text note;

	private bool getNext = false;

	private int counter;
	private int maxCount;

	private double nextTick = 0.0F;
	private float amp = 0.0F;
	private float phase = 0.0F;
	private double sampleRate = 0.0F;
	private int accent;
	private bool running = false;

	public bool working = false;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

		if (working) {
			if (getNext) {
				getNext = false;
				note.text = "Tick: " + accent + "/" + signatureHi;
			}
		}
	}

	public void StartMetronom()
	{
		// Starting accent at signatureHi makes the first tick wrap to 1, so the first beat heard
		// is accented.
		accent = signatureHi;
		double startTick = AudioSettings.dspTime;
		sampleRate = AudioSettings.outputSampleRate;
		nextTick = startTick * sampleRate;
		running = true;

		maxCount = signatureHi*2;

		working = true;
	}

	public void StopMetronom() {
		working = false;
	}

	void OnAudioFilterRead(float[] data, int channels)
	{
		if (!running)
			return;

		// Samples between ticks, scaled by the note value in signatureLo: at 48000 Hz, 60 bpm and
		// signatureLo 4, this gives 48000; with signatureLo 8 it gives 24000.
		double samplesPerTick = sampleRate * 60.0F / bpm * 4.0F / signatureLo;
		double sample = AudioSettings.dspTime * sampleRate;

		int dataLen = data.Length / channels;

		int n = 0;
		while (n < dataLen)
		{
			float x = gain * amp * Mathf.Sin(phase);
			int i = 0;
			while (i < channels)
			{
				data[n * channels + i] += x;
				i++;
			}

			// A while rather than an if, so several ticks falling inside one buffer are all
			// scheduled.
			while (sample + n >= nextTick)
			{
				nextTick += samplesPerTick;
				amp = 1.0F;
				// On wrapping past the bar length, the beat counter resets and the click is
				// doubled in amplitude to mark the downbeat.
				if (++accent > signatureHi)
				{
					accent = 1;
					amp *= 2.0F;
				}

				getNext = true;

				Debug.Log("Tick: " + accent + "/" + signatureHi);
				counter++;
			}

			phase += amp* 0.3f;
			// Once more than maxCount ticks have fired, phase is held at zero, so the sine output
			// stays silent from then on.
			if (counter > maxCount) {
				phase = 0.0f;
			}

			// The envelope decays per sample, so each click fades within a few hundred samples.
			amp *= 0.993F;
			
			n++;
		}

	}
}
