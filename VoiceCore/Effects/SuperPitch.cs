/*
 * Shifts pitch by writing each channel into a circular buffer about one window long and reading it
 * back through two interpolated heads whose delay changes every sample. SliderChanged turns the
 * sliders into a ratio, a window length, a crossfade width and gains. OnSample shifts both
 * channels of a frame, then advances the write position and the phase once, so the channels stay
 * in step.
 */
using System;

namespace VoiceCore.Effects
{
    /// <summary>
    /// Pitch shifter: two read heads move through a delay line of one window at the pitch ratio,
    /// half a window apart, and each fades out over the overlap before it jumps back, so the
    /// shifted voice keeps its length.
    /// </summary>
    public class SuperPitch : Effect
    {
        private readonly Slider cents;
        private readonly Slider semitones;
        private readonly Slider octaves;
        private readonly Slider windowMs;
        private readonly Slider overlapMs;
        private readonly Slider wetDb;
        private readonly Slider dryDb;
        private readonly Slider filter;

        private float[][] buffers = { new float[0], new float[0] };
        private readonly float[] lastWet = new float[2];
        private int writePosition;
        private double phase;
        private double phaseStep;
        private double windowSamples;
        private double crossfade;
        private float wet;
        private float dry;
        private bool filterOn;

        public SuperPitch()
        {
            cents = AddSlider("Pitch adjust (cents)", 0);
            semitones = AddSlider("Pitch adjust (semitones)", 0);
            octaves = AddSlider("Pitch adjust (octaves)", 0);
            windowMs = AddSlider("Window size (ms)", 50);
            overlapMs = AddSlider("Overlap size (ms)", 20);
            wetDb = AddSlider("Wet mix (dB)", 0);
            dryDb = AddSlider("Dry mix (dB)", -120);
            filter = AddSlider("Low-pass filter (on/off)", 1);
            SliderChanged();
        }

        public override void SliderChanged()
        {
            // Total shift in semitones: one octave up gives 12, and -700 cents gives -7.
            double shift = cents.Value / 100.0 + semitones.Value + octaves.Value * 12.0;
            // Frequency ratio from the shift: 12 semitones gives 2, and -7 gives about 0.67.
            double ratio = Math.Pow(2, shift / 12.0);
            windowSamples = Math.Max(4, windowMs.Value * SampleRate / 1000.0);
            // This is the fraction of the window over which a head fades, held between one sample
            // and half a window; the defaults give 20/50 = 0.4.
            crossfade = Math.Min(0.5, Math.Max(1 / windowSamples, overlapMs.Value / (double)windowMs.Value));
            // At ratio 2 and a 2205-sample window (50 ms at 44100 Hz) the step is -1/2205, so a
            // head's delay shrinks by one sample per frame and it reads two samples for each one
            // written.
            phaseStep = (1 - ratio) / windowSamples;
            wet = DbToGain(wetDb.Value);
            dry = DbToGain(dryDb.Value);
            filterOn = filter.Value >= 0.5f;

            // A head's delay stays below windowSamples; the extra slots leave room for it plus the
            // interpolation's next sample.
            int length = (int)windowSamples + 3;
            if (buffers[0].Length != length)
            {
                buffers = new[] { new float[length], new float[length] };
                writePosition = 0;
            }
        }

        public override void OnSample(ref float left, ref float right)
        {
            var current = buffers;
            if (writePosition >= current[0].Length)
            {
                writePosition = 0;
            }
            left = Shift(current[0], 0, left);
            right = Shift(current[1], 1, right);

            writePosition = (writePosition + 1) % current[0].Length;
            phase += phaseStep;
            // Keeps phase in [0, 1) both when phaseStep is negative (pitch up) and when it is
            // positive (pitch down).
            phase -= Math.Floor(phase);
        }

        private float Shift(float[] buffer, int channel, float input)
        {
            buffer[writePosition] = input;
            double shifted = Tap(buffer, phase) + Tap(buffer, (phase + 0.5) % 1.0);
            float output = (float)shifted;
            if (filterOn)
            {
                // Averages with this channel's previous raw head sum, a two-point low-pass;
                // lastWet keeps the unaveraged value.
                output = (output + lastWet[channel]) / 2;
                lastWet[channel] = (float)shifted;
            }
            // The default dry level of -120 dB maps to gain 0, so only the shifted signal is
            // heard.
            return input * dry + output * wet;
        }

        /// <summary>
        /// The head at this phase of the window, read between samples and weighted so that the
        /// two heads always add up to one.
        /// </summary>
        private double Tap(float[] buffer, double tapPhase)
        {
            // With crossfade 0.4, a head at phase 0.1 gets 0.125 and the other, at 0.6, gets
            // 0.875; gain is full from 0.45 to 0.55 and zero below 0.05 or above 0.95.
            double gain = tapPhase < 0.5
                ? (tapPhase - 0.25) / crossfade + 0.5
                : (0.75 - tapPhase) / crossfade + 0.5;
            gain = Math.Max(0, Math.Min(1, gain));
            if (gain == 0)
            {
                return 0;
            }

            // The head sits phase times the window length in samples behind the write position,
            // wrapped into the buffer.
            double position = writePosition - tapPhase * windowSamples;
            if (position < 0)
            {
                position += buffer.Length;
            }
            int index = (int)position;
            double fraction = position - index;
            float first = buffer[index % buffer.Length];
            float second = buffer[(index + 1) % buffer.Length];
            return gain * (first + (second - first) * fraction);
        }
    }
}
