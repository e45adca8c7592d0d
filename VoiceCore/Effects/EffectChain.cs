using System.Collections;
using System.Collections.Generic;

namespace VoiceCore.Effects
{
    /// <summary>
    /// The effects that a stream passes through, in order. An added effect takes the chain's
    /// sample rate, so it is ready whether it comes before or after a file is loaded. Adding
    /// replaces the list, so playback can enumerate it on its own thread.
    /// </summary>
    public class EffectChain : IEnumerable<Effect>
    {
        private Effect[] effects = new Effect[0];
        private int sampleRate = 44100;

        public int SampleRate
        {
            get => sampleRate;
            set
            {
                sampleRate = value;
                foreach (var effect in effects)
                {
                    effect.SampleRate = value;
                }
            }
        }

        public void Add(Effect effect)
        {
            effect.SampleRate = sampleRate;
            var added = new Effect[effects.Length + 1];
            effects.CopyTo(added, 0);
            added[effects.Length] = effect;
            effects = added;
        }

        public IEnumerator<Effect> GetEnumerator()
        {
            return ((IEnumerable<Effect>)effects).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
