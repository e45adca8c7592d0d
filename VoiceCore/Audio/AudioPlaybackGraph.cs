using NAudio.Wave;
using VoiceCore.Effects;

namespace VoiceCore.Audio
{
    /// <summary>
    /// Plays a loaded .wav or .mp3 through an effect chain on the default output device. The
    /// device is opened by Play, so a clip loads on a machine without one.
    /// </summary>
    public class AudioPlaybackGraph
    {
        private readonly EffectChain effects;
        private string fileName;
        private AudioFileReader reader;
        private IWavePlayer player;

        /// <summary>
        /// What playback reads: the clip's format, every sample through the enabled effects.
        /// </summary>
        public EffectStream outStream;

        public AudioPlaybackGraph(EffectChain effects)
        {
            this.effects = effects;
        }

        public bool FileLoaded => fileName != null;

        /// <summary>
        /// Throws when the file can't be opened, and then keeps what was loaded before.
        /// </summary>
        public void LoadFile(string fileName)
        {
            var opened = new AudioFileReader(fileName);
            Stop();
            this.fileName = fileName;
            Open(opened);
        }

        private void Open(AudioFileReader opened)
        {
            reader = opened;
            effects.SampleRate = reader.WaveFormat.SampleRate;
            outStream = new EffectStream(effects, reader);
        }

        /// <summary>
        /// Starts the loaded clip from the beginning, unless it is already playing.
        /// </summary>
        public void Play()
        {
            if (fileName == null)
            {
                return;
            }
            if (player == null)
            {
                if (reader == null)
                {
                    Open(new AudioFileReader(fileName));
                }
                player = new WaveOutEvent();
                player.Init(outStream);
            }
            if (player.PlaybackState != PlaybackState.Playing)
            {
                reader.Position = 0;
                player.Play();
            }
        }

        /// <summary>
        /// Stops playback and closes the file, so that the save path can read and tag it; the clip
        /// stays loaded and Play opens it again.
        /// </summary>
        public void Stop()
        {
            player?.Dispose();
            player = null;
            reader?.Dispose();
            reader = null;
        }
    }
}
