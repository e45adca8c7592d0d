using System.Linq;
using NAudio.Wave;
using VoiceCore.Effects;

namespace VoiceCore.Audio
{
    /// <summary>
    /// The loaded clip passed through the enabled effects of the chain, frame by frame. At the end
    /// of the clip it starts again from the beginning.
    /// </summary>
    public class EffectStream : ISampleProvider
    {
        private readonly EffectChain effects;
        private readonly AudioFileReader source;

        public EffectStream(EffectChain effects, AudioFileReader source)
        {
            this.effects = effects;
            this.source = source;
            WaveFormat = source.WaveFormat;
        }

        /// <summary>
        /// The clip's format; it stays readable after the clip is closed.
        /// </summary>
        public WaveFormat WaveFormat { get; }

        public int Read(float[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count)
            {
                int samples = source.Read(buffer, offset + read, count - read);
                if (samples == 0)
                {
                    if (source.Position == 0)
                    {
                        break;
                    }
                    source.Position = 0;
                }
                read += samples;
            }

            var enabled = effects.Where(e => e.Enabled).ToArray();
            foreach (var effect in enabled)
            {
                effect.Block(read);
            }

            int channels = WaveFormat.Channels;
            for (int i = offset; i + channels <= offset + read; i += channels)
            {
                float left = buffer[i];
                float right = channels > 1 ? buffer[i + 1] : left;
                foreach (var effect in enabled)
                {
                    effect.OnSample(ref left, ref right);
                }
                buffer[i] = left;
                if (channels > 1)
                {
                    buffer[i + 1] = right;
                }
            }
            return read;
        }
    }
}
