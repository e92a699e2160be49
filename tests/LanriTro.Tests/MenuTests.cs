/*
 * Drives the game from launch through the main menu, the make-music screen and the pause menu,
 * checking the latest printed screen line, the sound cues and the game's components after scripted
 * keys. Each test builds its own Play, which resets the keyboard and console capture and restores
 * them on dispose. A key line runs seven frames, a count after the key runs that many plus one,
 * and a bare number only runs frames.
 */
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace LanriTro.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartShowsBackgroundAndMainMenu()
        {
            using (Play play = new Play())
            {
                // Screen reads only the last printed screen line, so forty frames simply give the
                // first menu time to draw.
                play.Frames(40);
                Assert.Equal("screen: Content/background White | \"Main Menu\" White | \"Musical Rain\" Yellow | "
                    + "\"Make Music\" White | \"Song: 1\" White | \"Exit\" White", play.Screen);
            }
        }

        [Fact]
        public void UpAndDownMoveAndWrapAndExitEnds()
        {
            using (Play play = new Play())
            {
                play.Keys("Down");
                Assert.Contains("\"Make Music\" Yellow", play.Screen);
                // From Make Music, one Up reaches Musical Rain and the second wraps from the top
                // entry to Exit, the last one.
                play.Keys("Up", "Up");
                Assert.Contains("\"Exit\" Yellow", play.Screen);
                // Down from Exit wraps back to the first entry.
                play.Keys("Down");
                Assert.Contains("\"Musical Rain\" Yellow", play.Screen);
                Assert.False(play.Game.ExitRequested);
                // Up from Musical Rain lands on Exit again, and Enter there is what requests the
                // exit.
                play.Keys("Up", "Enter");
                Assert.True(play.Game.ExitRequested);
            }
        }

        [Fact]
        public void EscapeOnTheMainMenuExits()
        {
            using (Play play = new Play())
            {
                play.Keys("Escape");
                Assert.True(play.Game.ExitRequested);
            }
        }

        [Fact]
        public void SongEntryStepsThroughFiveSongsAndWraps()
        {
            using (Play play = new Play())
            {
                // Two Downs reach the song entry, and four Enters step it from 1 to 5.
                play.Keys("Down", "Down", "Enter", "Enter", "Enter", "Enter");
                Assert.Contains("\"Song: 5\" Yellow", play.Screen);
                play.Keys("Enter");
                Assert.Contains("\"Song: 1\" Yellow", play.Screen);
            }
        }

        [Fact]
        public void MakeMusicLoopsTheToggledInstruments()
        {
            using (Play play = new Play())
            {
                // Song 2: 122 BPM, 16 measures; the selection starts on Sax, Right picks Synth.
                play.Keys("Down", "Down", "Enter", "Up", "Enter");
                // Keys are sent only after the menu has gone and the make-music screen is the one
                // left, so they cannot reach the menu.
                play.Until(() => play.Screens<MakeMusicScreen>().Length == 1 && play.Screens<MainMenuScreen>().Length == 0);
                play.Keys("Right", "Enter", "Left", "Left", "Space");
                // This evaluates to 960000 / 122 = 7868, then / 16 = 491, plus 1 gives 492 frames.
                // That is a little more than the 472 or 473 frames of one loop given below, so one
                // new loop's cues are printed.
                play.Frames(60000 * 16 / 122 / 16 + 1);
                Assert.Equal(new[] { "122_Synth_Loop", "122_Drums_Loop" }, play.Cues);

                // Clearing the capture makes the next Cues hold only what follows.
                play.Clear();
                // Starting where the Lefts left the selection, this turns Synth off again, which
                // the lone Drums cue confirms.
                play.Keys("Right", "Right", "Enter");
                play.Frames(60000 * 16 / 122 / 16 + 1);
                Assert.Equal(new[] { "122_Drums_Loop" }, play.Cues);

                // Loops follow each other a whole 7868 ms apart, 472 or 473 frames.
                play.Until(() => play.Cues.Length == 2);
                // Once the second loop cue appears, 471 more frames still show two cues, and two
                // more bring the third. This pins the spacing to 472 or 473 frames.
                play.Frames(471);
                Assert.Equal(2, play.Cues.Length);
                play.Frames(2);
                Assert.Equal(3, play.Cues.Length);
            }
        }

        [Fact]
        public void PauseMenuResumesAndQuitsToTheMainMenu()
        {
            using (Play play = new Play())
            {
                // Rain returns only after the fade-in, so the music clock is already running here.
                MusicalRainScreen rain = play.Rain();
                play.Keys("Escape");
                Assert.Contains("\"Resume Game\" Yellow", play.Screen);
                // The clock is read while the pause menu is up and must not move over thirty
                // frames.
                var paused = rain.virtualOrchestra.musicTimeSpan;
                play.Frames(30);
                Assert.Equal(paused, rain.virtualOrchestra.musicTimeSpan);

                // Enter picks Resume Game, and the bare number runs thirty frames so the clock can
                // advance.
                play.Keys("Enter", "30");
                Assert.DoesNotContain("Resume Game", play.Screen);
                Assert.True(rain.virtualOrchestra.musicTimeSpan > paused);

                // Down moves to the entry under Resume Game, Enter confirms it, and sixty frames
                // let the screens change.
                play.Keys("Escape", "Down", "Enter", "60");
                Assert.Empty(play.Screens<MusicalRainScreen>());
                Assert.Contains("\"Musical Rain\" Yellow", play.Screen);
                // After quitting, exactly these three components must remain, in this order.
                Assert.Equal(new[] { typeof(ScreenManager), typeof(MessageDisplayComponent), typeof(GamerServicesComponent) },
                    play.Game.Components.Select(c => c.GetType()).ToArray());
            }
        }
    }
}
