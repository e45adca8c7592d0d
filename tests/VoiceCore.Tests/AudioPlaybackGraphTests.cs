/*
 * Checks that an AudioPlaybackGraph plays a generated WAV file through its EffectChain and exposes
 * the result on outStream. Each test writes a mono 16-bit clip into its own temporary folder and
 * loads it. Some tests then add effects with bound sliders. Each test reads samples or checks file
 * state to confirm pitch shifting, delay echoes, bypass of disabled effects, release of the file
 * on Stop, and failure on a missing file. xUnit makes a new instance per test, so every test gets
 * a fresh folder that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using VoiceCore.Audio;
using VoiceCore.Effects;
using Xunit;

namespace VoiceCore.Tests
{
    public class AudioPlaybackGraphTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance keeps concurrently running tests from sharing a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public AudioPlaybackGraphTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WriteWav(int sampleRate, float[] samples)
        {
            string path = Path.Combine(folder, Guid.NewGuid() + ".wav");
            using (var writer = new WaveFileWriter(path, new WaveFormat(sampleRate, 16, 1)))
            {
                // The 16-bit format turns the floats into PCM on write, so read-back values are
                // quantised rather than exact copies of the input.
                writer.WriteSamples(samples, 0, samples.Length);
            }
            return path;
        }

        private static float[] Sine(int sampleRate, double frequency, double seconds)
        {
            // The length is truncated, so 0.5 seconds at 44100 Hz gives 22050 samples.
            var samples = new float[(int)(sampleRate * seconds)];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (float)(0.5 * Math.Sin(2 * Math.PI * frequency * i / sampleRate));
            }
            return samples;
        }

        /// <summary>
        /// Adds the effects and binds their sliders the way the voice screen does on its first
        /// preset: pitch sliders first, delay sliders after, each change read by both effects.
        /// </summary>
        private static List<EffectSlider> AddPresetEffects(EffectChain effects, params Effect[] added)
        {
            var sliders = new List<EffectSlider>();
            foreach (var effect in added)
            {
                effects.Add(effect);
                foreach (var item in effect.Sliders)
                {
                    var effectSlider = new EffectSlider();
                    effectSlider.Initialize(item);
                    // Every slider change calls SliderChanged on all effects in this call, not
                    // only on the slider's own effect.
                    effectSlider.ValueChanged += () => Array.ForEach(added, e => e.SliderChanged());
                    sliders.Add(effectSlider);
                }
            }
            return sliders;
        }

        private static float[] ReadOut(AudioPlaybackGraph graph, int count)
        {
            var output = new float[count];
            // Checking the returned count makes a short read fail here instead of passing with
            // trailing zeros.
            Assert.Equal(count, graph.outStream.Read(output, 0, count));
            return output;
        }

        [Fact]
        public void PresetTwelveSemitonesUpTurnsA440HzClipInto880Hz()
        {
            var effects = new EffectChain();
            var graph = new AudioPlaybackGraph(effects);
            graph.LoadFile(WriteWav(44100, Sine(44100, 440, 2)));
            var sliders = AddPresetEffects(effects, new SuperPitch(), new Delay());
            float[] preset = { 12, 50, 20, 0, -120, 0, -5, 0, -6, 0 };
            // Each preset value goes to the slider at the same position in this array, so slider
            // indices 0, 2 and 7 keep their initial values.
            int[] indices = { 1, 3, 4, 5, 6, 8, 9, 10, 11, 12 };
            for (int i = 0; i < indices.Length; i++)
            {
                sliders[indices[i]].SliderValue = preset[i];
            }

            float[] output = ReadOut(graph, 44100 + 4410);
            int crossings = 0;
            // Starting at 4411 leaves the first 4410 samples (0.1 s) out of the count. The
            // remaining 44100 samples are one second, so a tone at 880 Hz gives about 880 upward
            // zero crossings.
            for (int i = 4411; i < output.Length; i++)
            {
                if (output[i - 1] < 0 && output[i] >= 0)
                {
                    crossings++;
                }
            }
            Assert.InRange(crossings, 850, 910);
        }

        [Fact]
        public void DelayAddedAfterLoadEchoesAtTheClipRateWithItsGainsAndFeedback()
        {
            var impulse = new float[8000];
            impulse[0] = 0.5f;
            var effects = new EffectChain();
            var graph = new AudioPlaybackGraph(effects);
            graph.LoadFile(WriteWav(8000, impulse));
            var sliders = AddPresetEffects(effects, new Delay());
            sliders[0].SliderValue = 100;
            sliders[1].SliderValue = -6;
            // Sliders 1 and 3 set feedback and wet gain in dB, as the expectations below use them.
            // Slider 0 at 100 must give echoes every 800 samples at 8000 Hz.
            sliders[3].SliderValue = -12;

            float[] output = ReadOut(graph, 2500);
            // dB to linear: -6 dB gives about 0.501 and -12 dB about 0.251, so the echo at 800
            // should be about 0.1256 and the one at 1600 about 0.0630.
            float feedback = (float)Math.Pow(10, -6 / 20.0);
            float wet = (float)Math.Pow(10, -12 / 20.0);
            Assert.Equal(0.5f, output[0], 4);
            Assert.Equal(0.5f * wet, output[800], 4);
            Assert.Equal(0.5f * feedback * wet, output[1600], 4);
            Assert.Equal(0.5f * feedback * feedback * wet, output[2400], 4);
            // Apart from the dry impulse and its echoes, every sample must be exactly zero.
            for (int i = 1; i < output.Length; i++)
            {
                if (i % 800 != 0)
                {
                    Assert.Equal(0f, output[i]);
                }
            }
        }

        [Fact]
        public void DisabledEffectsLeaveTheSamplesAsTheyWere()
        {
            string path = WriteWav(44100, Sine(44100, 440, 0.5));
            var effects = new EffectChain();
            var graph = new AudioPlaybackGraph(effects);
            graph.LoadFile(path);
            var pitch = new SuperPitch { Enabled = false };
            var delay = new Delay { Enabled = false };
            var sliders = AddPresetEffects(effects, pitch, delay);
            sliders[1].SliderValue = 7;
            // Slider changes still reach the disabled effects through SliderChanged, but the
            // output must match the decoded file sample for sample.
            sliders[8].SliderValue = 10;

            float[] output = ReadOut(graph, 10000);
            var original = new float[10000];
            using (var reader = new AudioFileReader(path))
            {
                reader.Read(original, 0, original.Length);
            }
            Assert.Equal(original, output);
        }

        [Fact]
        public void StopClosesTheFileForTheSavePathAndKeepsTheClipLoaded()
        {
            string path = WriteWav(8000, new float[800]);
            var graph = new AudioPlaybackGraph(new EffectChain());
            graph.LoadFile(path);
            // An exclusive open fails while the loaded graph still holds the file.
            Assert.Throws<IOException>(() => File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());

            graph.Stop();
            // After Stop the same open succeeds, yet the clip and its format stay available.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            Assert.True(graph.FileLoaded);
            Assert.Equal(8000, graph.outStream.WaveFormat.SampleRate);
        }

        [Fact]
        public void LoadingAMissingFileThrowsAndLeavesNothingLoaded()
        {
            var graph = new AudioPlaybackGraph(new EffectChain());
            // ThrowsAny accepts any exception type, because only the failure and the unloaded
            // state are checked.
            Assert.ThrowsAny<Exception>(() => graph.LoadFile(Path.Combine(folder, "missing.wav")));
            Assert.False(graph.FileLoaded);
        }
    }
}
