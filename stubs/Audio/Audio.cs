// Stand-in for XNA 3.1's XACT audio (AudioEngine, WaveBank, SoundBank, AudioCategory): reads the
// placeholder text files; playing a cue prints `cue: NAME`, a volume change `volume: CATEGORY V`.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>Reads the engine's categories, one `category NAME` line each.</summary>
    public class AudioEngine : IDisposable
    {
        string[] categories;

        public AudioEngine(string settingsFile)
        {
            categories = ReadLines(settingsFile).Where(l => l.StartsWith("category "))
                .Select(l => l.Substring("category ".Length).Trim()).ToArray();
        }

        public AudioCategory GetCategory(string name)
        {
            if (!categories.Contains(name))
                throw new ArgumentException("Unknown audio category: " + name);
            return new AudioCategory(name);
        }

        /// <summary>Holds nothing to release here.</summary>
        public void Dispose()
        {
        }

        /// <summary>The file's lines, less blank and `//` ones; the path is under the program's folder.</summary>
        internal static string[] ReadLines(string path)
        {
            return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, path.Replace('\\', '/')))
                .Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("//")).ToArray();
        }
    }

    public struct AudioCategory
    {
        internal AudioCategory(string name)
            : this()
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void SetVolume(float volume)
        {
            Console.WriteLine("volume: " + Name + " " + volume.ToString("0.###", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The wave bank file only has to exist.</summary>
    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            AudioEngine.ReadLines(nonStreamingWaveBankFilename);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Plays only the cues its file lists, one name a line.</summary>
    public class SoundBank : IDisposable
    {
        string[] cues;

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            cues = AudioEngine.ReadLines(filename);
        }

        public void PlayCue(string cueName)
        {
            if (!cues.Contains(cueName))
                throw new ArgumentException("Unknown cue: " + cueName);
            Console.WriteLine("cue: " + cueName);
        }

        public void Dispose()
        {
        }
    }
}
