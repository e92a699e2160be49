using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

// The stand-in keyboard and the console are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanriTro.Tests
{
    /// <summary>
    /// Runs LanriTroGame as Program starts it, one frame at a time, with keys fed to the stand-in
    /// keyboard and the console captured.
    /// </summary>
    sealed class Play : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter output = new StringWriter();
        public readonly LanriTroGame Game;

        public Play()
        {
            Keyboard.Reset();
            Guide.SimulateTrialMode = true;
            Console.SetOut(output);
            Game = new LanriTroGame();
            Frames(1);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.Tick();
        }

        /// <summary>Plays script lines as standard input would, each to its end.</summary>
        public void Keys(params string[] lines)
        {
            foreach (string line in lines)
            {
                Keyboard.Feed(line);
                string[] words = line.Split(' ');
                int count;
                if (words.Length == 1 && int.TryParse(words[0], out count))
                    Frames(count);
                else
                    Frames(words.Length > 1 ? int.Parse(words[1]) + 1 : 7);
            }
        }

        /// <summary>Runs frames until the condition holds; fails past the limit.</summary>
        public void Until(Func<bool> condition, int limit = 2000)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < limit, "condition not reached in " + limit + " frames");
                Frames(1);
            }
        }

        public string[] Lines
        {
            get { return output.ToString().Split(Environment.NewLine); }
        }

        /// <summary>The last printed screen line.</summary>
        public string Screen
        {
            get { return Lines.Last(l => l.StartsWith("screen:")); }
        }

        public string[] Cues
        {
            get { return Lines.Where(l => l.StartsWith("cue: ")).Select(l => l.Substring(5)).ToArray(); }
        }

        /// <summary>Forgets what was printed so far.</summary>
        public void Clear()
        {
            output.GetStringBuilder().Clear();
        }

        public T[] Screens<T>()
        {
            return Game.Components.OfType<ScreenManager>().Single().GetScreens().OfType<T>().ToArray();
        }

        /// <summary>Picks Musical Rain on the main menu and plays until the fade in is over.</summary>
        public MusicalRainScreen Rain()
        {
            Keys("Enter");
            Until(() => Screens<MusicalRainScreen>().Length == 1 && Screens<MusicalRainScreen>()[0].virtualOrchestra != null
                && Screens<MusicalRainScreen>()[0].virtualOrchestra.musicTimeSpan > TimeSpan.Zero);
            Frames(51);
            return Screens<MusicalRainScreen>()[0];
        }

        /// <summary>Runs frames until the next measure has started.</summary>
        public void NextMeasure(MusicalRainScreen rain)
        {
            Frames(1);
            Until(() => rain.virtualOrchestra.isNewMeasure);
        }

        public static Doggy Dog(MusicalRainScreen rain, int player)
        {
            FieldInfo field = typeof(MusicalRainScreen).GetField("doggy0" + player, BindingFlags.NonPublic | BindingFlags.Instance);
            return (Doggy)field.GetValue(rain);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Keyboard.Reset();
            Guide.SimulateTrialMode = true;
            Game.Dispose();
        }
    }
}
