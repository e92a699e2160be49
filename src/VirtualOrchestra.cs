using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LanriTro
{
    public class VirtualOrchestra
    {
        MusicalRainScreen game;

        public bool isNewMeasure;
        public int BPM = 90;
        public int numMeasures = 8;

        public TimeSpan musicTimeSpan = TimeSpan.Zero;
        public TimeSpan lastMusicTimeSpan = TimeSpan.Zero;
        
        public VirtualOrchestra(MusicalRainScreen game)
        {
            this.game = game;
        }

        public void Update(GameTime gameTime)
        {
            musicTimeSpan += gameTime.ElapsedGameTime;
            // Same integer loop length as the free-play screen, but cues fire 30 ms early;
            // isNewMeasure is true for exactly one update per loop. Taking off one loop length
            // keeps the lead and the frame overshoot, so loops stay as long as the audio loop.
            if (musicTimeSpan.Add(TimeSpan.FromMilliseconds(StimatedPlayCueDelay())) > TimeSpan.FromMilliseconds(60000 * numMeasures / BPM))
            {
                isNewMeasure = true;
                lastMusicTimeSpan = musicTimeSpan;
                musicTimeSpan -= TimeSpan.FromMilliseconds(60000 * numMeasures / BPM);
            }
            else
            {
                isNewMeasure = false;
            }
        }

        /// <summary>
        /// Meant to run when isNewMeasure is set. Falling instruments already active play their
        /// "_End" cue, others their "_Start" cue; active ones not falling play "_Loop".
        /// </summary>
        public void PlayNextMeasure()
        {
            //play the start and end cue for falling clips
            foreach (string instrument in game.fallingInstruments.Keys)
            {
                if (game.activeInstruments.Contains(instrument))
                {
                    game.soundBank.PlayCue(BPM.ToString() + "_" + instrument + "_End");
                }
                else
                {
                    game.soundBank.PlayCue(BPM.ToString() + "_" + instrument + "_Start");
                }

            }

            //play the loop cue for active instruments that are not falling
            foreach (string instrument in game.activeInstruments)
            {
                if (!game.fallingInstruments.ContainsKey(instrument))
                {
                    game.soundBank.PlayCue(BPM.ToString() + "_" + instrument + "_Loop");
                }
            }
        }
        public float PlayedPercent
        {
            get
            {
                // Fraction of the current loop played, from just under 0 (the cue's lead) to
                // about 1.
                return (float)(musicTimeSpan.TotalMilliseconds / (60000 * numMeasures / BPM));
            }
        }
        /// <summary>
        /// Calculate the StimatedPlayCueDelay 
        /// </summary>
        private double StimatedPlayCueDelay()
        {
            return 30f;
        }
    }
}
