/*
 * Echo effect in which each channel runs through its own circular delay line. SliderChanged sets
 * the line length from the delay time and sample rate. OnSample reads the oldest sample, writes
 * back the input plus feedback, and mixes dry and wet output. One position is shared by both
 * channels and advances once per stereo frame.
 */
namespace VoiceCore.Effects
{
    /// <summary>
    /// Echo with feedback. At 0 ms there is no echo and only the dry signal passes.
    /// </summary>
    public class Delay : Effect
    {
        private readonly Slider delayMs;
        private readonly Slider feedbackDb;
        private readonly Slider mixInDb;
        private readonly Slider wetOutDb;
        private readonly Slider dryOutDb;

        private float[][] buffers = { new float[0], new float[0] };
        private int position;
        private float feedback;
        private float mixIn;
        private float wetOut;
        private float dryOut;

        public Delay()
        {
            delayMs = AddSlider("Delay (ms)", 0);
            feedbackDb = AddSlider("Feedback (dB)", -5);
            mixInDb = AddSlider("Mix in (dB)", 0);
            wetOutDb = AddSlider("Output wet (dB)", -6);
            dryOutDb = AddSlider("Output dry (dB)", 0);
            SliderChanged();
        }

        public override void SliderChanged()
        {
            feedback = DbToGain(feedbackDb.Value);
            mixIn = DbToGain(mixInDb.Value);
            wetOut = DbToGain(wetOutDb.Value);
            dryOut = DbToGain(dryOutDb.Value);

            // Example: 250 ms at 44100 Hz gives 11025 samples per line, while 0 ms gives length 0,
            // which is the dry-only case in OnSample.
            int length = (int)(delayMs.Value * SampleRate / 1000);
            if (buffers[0].Length != length)
            {
                buffers = new[] { new float[length], new float[length] };
                position = 0;
            }
        }

        public override void OnSample(ref float left, ref float right)
        {
            // Reads the pair once so that both channels use the same lines even if SliderChanged
            // replaces them during this call; the wrap below keeps position inside a shorter line.
            var current = buffers;
            if (current[0].Length == 0)
            {
                left *= dryOut;
                right *= dryOut;
                return;
            }
            if (position >= current[0].Length)
            {
                position = 0;
            }
            left = Echo(current[0], left);
            right = Echo(current[1], right);
            position = (position + 1) % current[0].Length;
        }

        private float Echo(float[] buffer, float input)
        {
            float delayed = buffer[position];
            // With the default -5 dB feedback the gain is about 0.56, so each repeat is about 0.56
            // of the one before it.
            buffer[position] = input * mixIn + delayed * feedback;
            return input * dryOut + delayed * wetOut;
        }
    }
}
