using System;
using System.Collections.Generic;

namespace VoiceCore.Effects
{
    /// <summary>
    /// An effect that changes a stream one stereo frame at a time. Its parameters are Sliders, in
    /// order; SliderChanged reads them again. The chain sets SampleRate before the first sample.
    /// </summary>
    public abstract class Effect
    {
        private int sampleRate = 44100;

        public bool Enabled { get; set; } = true;

        public List<Slider> Sliders { get; } = new List<Slider>();

        /// <summary>
        /// Setting it makes the effect read its parameters again for the new rate.
        /// </summary>
        public int SampleRate
        {
            get => sampleRate;
            set
            {
                sampleRate = value;
                SliderChanged();
            }
        }

        protected Slider AddSlider(string description, float value)
        {
            var slider = new Slider(description, value);
            Sliders.Add(slider);
            return slider;
        }

        /// <summary>
        /// Called once before each block of samples.
        /// </summary>
        public virtual void Block(int count)
        {
        }

        public abstract void OnSample(ref float left, ref float right);

        public abstract void SliderChanged();

        /// <summary>
        /// -120 dB and below is silence.
        /// </summary>
        protected static float DbToGain(float db)
        {
            return db <= -120 ? 0 : (float)Math.Pow(10, db / 20);
        }
    }
}
