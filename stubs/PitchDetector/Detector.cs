// Stand-in for the pitch detector the game uses: hands each detection on to NWaves' Yin
// (NWaves.Features.Pitch.FromYin) and keeps the MIDI notes found, 0 where no pitch was found.
using System;
using System.Collections.Generic;
using NWaves.Features;

namespace PitchDetector
{
	public class Detector
	{
		const int Slice = 2048;
		int sampleRate = 44100;
		readonly List<int> midiNotes = new List<int>();

		public void setSampleRate(int rate) { sampleRate = rate; }

		// Yin over the latest slice of the samples, within a harmonica's range (A3 to C7 and its bends).
		public void DetectPitch(float[] samples)
		{
			float pitch = Pitch.FromYin(samples, sampleRate, Math.Max(0, samples.Length - Slice), samples.Length, 200, 2200);
			midiNotes.Add(pitch > 0 ? (int)Math.Round(69 + 12 * Math.Log2(pitch / 440)) : 0);
		}

		// The MIDI note of the detection that many back from the last; 0 when there is none.
		public int lastMidiNote(int back) { return back < midiNotes.Count ? midiNotes[midiNotes.Count - 1 - back] : 0; }
	}
}
