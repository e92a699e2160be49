/*
 * Plays the Musical Rain screen through Play and checks how falling instruments, the dogbone
 * power-up, both dogs, level changes and the trial buy screen show up in the cues, the screen line
 * and the screen's fields. The tests steer outcomes by writing public fields directly. Setting a
 * falling object's X under a dog forces a catch, adding names to activeInstruments fakes earlier
 * catches, and setting hasWon with countdown fakes a finished level. NextMeasure runs one frame
 * and then waits for isNewMeasure, so most assertions read the state just after a measure
 * boundary.
 */
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace LanriTro.Tests
{
    public class MusicalRainTests
    {
        [Fact]
        public void TheDogCatchesAFallingInstrumentIntoTheSong()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                // The first measure after the fade-in drops a single instrument. Its Start cue is
                // the last one printed, and its sprite is drawn gray while it falls.
                play.NextMeasure(rain);
                FallingInstrument falling = rain.fallingInstruments.Values.Single();
                Assert.Equal("90_" + falling.instrumentName + "_Start", play.Cues.Last());
                Assert.Contains("Content/Sprites/" + falling.instrumentName + " Gray", play.Screen);

                // With the instrument at X 40, walking right for 51 frames brings the dog under
                // it.
                falling.X = 40;
                play.Keys("Right 50");
                play.Until(() => play.Cues.Contains("Catch"));
                // A catch adds the name to the song, draws the sprite white and shows note
                // particles.
                Assert.Contains(falling.instrumentName, rain.activeInstruments);
                Assert.Contains("Content/Sprites/" + falling.instrumentName + " White", play.Screen);
                Assert.Contains("Content/Particles/note", play.Screen);

                play.Clear();
                play.NextMeasure(rain);
                // The next measure's cue depends on whether the caught instrument is falling
                // again. A falling instrument that is also in the song gets End, as the rule tests
                // show, and otherwise it loops.
                Assert.Contains("90_" + falling.instrumentName + (rain.fallingInstruments.ContainsKey(falling.instrumentName) ? "_End" : "_Loop"), play.Cues);
                // After 150 more frames the note particles are gone.
                play.Frames(150);
                Assert.DoesNotContain("Content/Particles/note", play.Screen);
            }
        }

        [Fact]
        public void AnInstrumentNotCaughtInItsMeasureLeavesTheSong()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                play.NextMeasure(rain);
                FallingInstrument falling = rain.fallingInstruments.Values.Single();
                // The name is added by hand as if already in the song. X 150 keeps the instrument
                // out of reach, so the measure passes without a catch and the instrument is
                // dropped from the song.
                rain.activeInstruments.Add(falling.instrumentName);
                falling.X = 150;
                play.NextMeasure(rain);
                Assert.DoesNotContain(falling.instrumentName, rain.activeInstruments);
            }
        }

        [Fact]
        public void AtThreeInstrumentsADogbonePowerUpFallsAndGrowsTheDog()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                play.NextMeasure(rain);
                FallingInstrument falling = rain.fallingInstruments.Values.Single();
                // Two instruments other than the falling one are faked into the song. The catch at
                // X 0 then makes three, which is the count that brings the dogbone down on the
                // next measure.
                rain.activeInstruments.AddRange(rain.currentLevel.availableInstruments.Where(i => i != falling.instrumentName).Take(2));
                falling.X = 0;
                play.Until(() => rain.caughtInstruments.Count == 1);
                play.NextMeasure(rain);

                // The level offers only the dogbone, and it falls keyed by its name.
                PowerUp powerUp = rain.fallingPowerUps["dogbone"];
                Assert.Equal(new[] { "dogbone" }, rain.currentLevel.availablePowerUps.ToArray());
                powerUp.position3D.X = 0;
                // The Abduction cue marks the pickup: the power-up leaves the falling set and
                // becomes active.
                play.Until(() => play.Cues.Contains("Abduction"));
                Assert.Equal(new[] { "dogbone" }, rain.activePowerUps.ToArray());
                Assert.Empty(rain.fallingPowerUps);
                // Two hundred frames later, player one's dog has grown to a bounding box 30 units
                // wide.
                play.Frames(200);
                Doggy dog = Play.Dog(rain, 1);
                Assert.Equal(30f, dog.boundingBox.Max.X - dog.boundingBox.Min.X, 3);
            }
        }

        [Fact]
        public void WinningDancesFadesTheVolumeAndStartsTheNextLevel()
        {
            using (Play play = new Play())
            {
                // Play turns trial mode on, so turning it off here lets a won level go straight on
                // without the buy screen. The empty BuyScreen list below checks this.
                Guide.SimulateTrialMode = false;
                MusicalRainScreen rain = play.Rain();
                // With every available instrument already in the song, the next measure drops only
                // Final.
                rain.activeInstruments.AddRange(rain.currentLevel.availableInstruments);
                play.NextMeasure(rain);
                Assert.Equal(new[] { "Final" }, rain.fallingInstruments.Keys.ToArray());

                // The final instrument bounces its count of times before it can be caught.
                for (int bounce = 4; bounce > 0; bounce--)
                {
                    // Each time Final sits at X 0, its finalInstrumentMaxCount drops by one
                    // instead of it being caught. On the pass with bounce 4 the test waits for 3,
                    // and so on down to 0.
                    rain.fallingInstruments["Final"].X = 0;
                    play.Until(() => rain.currentLevel.finalInstrumentMaxCount == bounce - 1);
                    Assert.Empty(rain.caughtInstruments);
                    play.NextMeasure(rain);
                }
                // With the count at zero, the next touch is a catch that wins the level and sets
                // the dog dancing.
                rain.fallingInstruments["Final"].X = 0;
                play.Until(() => rain.currentLevel.hasWon);
                Assert.Equal(Doggy.DoggyInputState.Dancing, Play.Dog(rain, 1).doggyInputState);

                play.Clear();
                // The capture was cleared first, so only this fade's volume lines are gathered.
                // Within 1320 frames the Default volume steps down by quarters and returns to 1 as
                // level 2 starts, at 122 BPM with an empty song.
                play.Until(() => rain.currentLevel.levelNumber == 2, 4 * 330);
                Assert.Equal(new[] { "volume: Default 0.75", "volume: Default 0.5", "volume: Default 0.25", "volume: Default 1" },
                    play.Lines.Where(l => l.StartsWith("volume:")).ToArray());
                Assert.Equal(122, rain.virtualOrchestra.BPM);
                Assert.Empty(rain.activeInstruments);
                Assert.Empty(play.Screens<BuyScreen>());
                // Sixty frames let the Level 2 title draw.
                play.Frames(60);
                Assert.Contains("\"Level 2\" White", play.Screen);
            }
        }

        [Fact]
        public void InTrialModeTheBuyScreenComesUpAndNoThanksGoesOn()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                // Trial mode stays on from Play. A won level with countdown 1 ends at the next
                // measure, and in trial that brings up the buy screen.
                rain.currentLevel.hasWon = true;
                rain.currentLevel.countdown = 1;
                play.NextMeasure(rain);
                play.Frames(40);
                Assert.Contains("\"Buy Game and Help\" Yellow", play.Screen);
                // The music clock is read while the buy screen covers the game. Choosing Buy Game
                // prints a marketplace request for player One but leaves both the screen and the
                // clock where they were.
                var covered = rain.virtualOrchestra.musicTimeSpan;

                play.Keys("Enter");
                Assert.Contains("marketplace: One", play.Lines);
                Assert.Single(play.Screens<BuyScreen>());
                Assert.Equal(covered, rain.virtualOrchestra.musicTimeSpan);

                // Down and Enter choose the other entry, which closes the buy screen. Sixty frames
                // later the music has moved on and level 2 is showing.
                play.Keys("Down", "Enter", "60");
                Assert.Empty(play.Screens<BuyScreen>());
                Assert.True(rain.virtualOrchestra.musicTimeSpan > covered);
                Assert.Contains("\"Level 2\" White", play.Screen);
            }
        }

        [Fact]
        public void KeyD2BringsInPlayerTwoWhoCatchesToo()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                // Before player two joins, W prints no bark. After D2 brings in the second dog,
                // the same key makes it bark.
                play.Keys("W");
                Assert.DoesNotContain("DogBark", play.Cues);
                play.Keys("D2", "W");
                Assert.Contains("DogBark", play.Cues);

                play.NextMeasure(rain);
                FallingInstrument falling = rain.fallingInstruments.Values.Single();
                // Putting the instrument at the second dog's X shows that its catches also join
                // the song.
                falling.X = Play.Dog(rain, 2).X;
                play.Until(() => play.Cues.Contains("Catch"));
                Assert.Contains(falling.instrumentName, rain.activeInstruments);
            }
        }

        [Fact]
        public void ViewKeysToggleFullScreenAndMoveTheLevel()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                // The two Alt+Enter presses switch between 1024/768 with the camera at Z 230 and
                // 853/480 with the camera at Z 175.
                play.Keys("LeftAlt+Enter");
                Assert.Equal(1024f / 768f, rain.aspectRatio);
                Assert.Equal(230, rain.cameraPosition.Z);
                play.Keys("RightAlt+Enter");
                Assert.Equal(853f / 480f, rain.aspectRatio);
                Assert.Equal(175, rain.cameraPosition.Z);

                var position = rain.currentLevel.position3D;
                float rotation = rain.currentLevel.modelRotation;
                // Each line runs eleven frames, yet between them H, J and N move Z and X by
                // exactly 10 and the rotation by 0.01.
                play.Keys("H+J 10", "N 10");
                Assert.Equal(position.Z + 10, rain.currentLevel.position3D.Z);
                Assert.Equal(position.X + 10, rain.currentLevel.position3D.X);
                Assert.Equal(rotation + 0.01f, rain.currentLevel.modelRotation, 4);
            }
        }
    }
}
