/*
 * Checks single game rules: the cues VirtualOrchestra picks for a measure and when it starts a new
 * one, how the next falling instrument is chosen, how the dog walks, jumps, flies and takes turbo,
 * and how an effect is cloned onto a model. Some tests build a MusicalRainScreen or
 * VirtualOrchestra directly and feed them handmade GameTime values. Others run the whole game
 * through Play, and FirstPick replaces the screen's random source to make its choice fixed.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace LanriTro.Tests
{
    public class RuleTests
    {
        /// <summary>Always picks the first choice.</summary>
        class FirstPick : Random
        {
            /// <summary>
            /// Only the Next(int) overload is overridden, so calls through it always return 0, the
            /// first choice.
            /// </summary>
            public override int Next(int maxValue)
            {
                return 0;
            }
        }

        static GameTime Elapsed(int milliseconds)
        {
            // The same span fills all four GameTime values, so an update sees exactly these
            // milliseconds whichever value it reads.
            TimeSpan span = TimeSpan.FromMilliseconds(milliseconds);
            return new GameTime(span, span, span, span);
        }

        [Fact]
        public void EachMeasureFallingInstrumentsStartOrEndAndTheRestLoop()
        {
            // Play is created only so the console is captured; the screen under test is built on
            // its own and not added to the game.
            using (Play play = new Play())
            {
                MusicalRainScreen rain = new MusicalRainScreen(1, null);
                rain.soundBank = new SoundBank(new AudioEngine(@"Content\Audio\RalviVel - Musical Rain.xgs"), @"Content\Audio\Sound Bank.xsb");
                rain.fallingInstruments.Add("Bass", new FallingInstrument("Bass"));
                rain.fallingInstruments.Add("Drums", new FallingInstrument("Drums"));
                rain.activeInstruments.AddRange(new[] { "Bass", "Piano" });

                // The three cases give three cues. Bass is falling and in the song, so it ends;
                // Drums is falling only, so it starts; Piano is in the song only, so it loops.
                new VirtualOrchestra(rain).PlayNextMeasure();
                Assert.Equal(new[] { "90_Bass_End", "90_Drums_Start", "90_Piano_Loop" }, play.Cues);
            }
        }

        [Fact]
        public void ANewMeasureComesOncePerLoopThirtyMillisecondsEarly()
        {
            // 90 BPM and 8 measures: 60000 * 8 / 90 = 5333 ms a loop.
            VirtualOrchestra orchestra = new VirtualOrchestra(new MusicalRainScreen(1, null));
            // 5303 ms is 30 ms short of the 5333 ms loop, so no new measure is flagged yet, and
            // PlayedPercent is 5303 / 5333, about 0.9944.
            orchestra.Update(Elapsed(5303));
            Assert.False(orchestra.isNewMeasure);
            Assert.Equal(5303 / 5333f, orchestra.PlayedPercent, 4);
            // One more millisecond reaches the 30 ms lead, so the measure is flagged. The clock is
            // pulled back a whole loop, 5304 - 5333 = -29 ms.
            orchestra.Update(Elapsed(1));
            Assert.True(orchestra.isNewMeasure);
            Assert.Equal(TimeSpan.FromMilliseconds(-29), orchestra.musicTimeSpan);
            // The flag holds for a single update.
            orchestra.Update(Elapsed(1));
            Assert.False(orchestra.isNewMeasure);

            // The next loop keeps the lead and the overshoot: it is a whole 5333 ms long.
            orchestra.Update(Elapsed(5331));
            // From -29 ms, adding 1 and then 5331 gives 5303, still short. The next 1 ms reaches
            // 5304 and flags again, 5333 ms after the previous flag.
            Assert.False(orchestra.isNewMeasure);
            orchestra.Update(Elapsed(1));
            Assert.True(orchestra.isNewMeasure);
        }

        [Fact]
        public void APickThatRepeatsTheLastDroppedGivesWayToTheFirstNotInTheSong()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                // With every pick set to the first choice, Bass falls first. Once Bass is caught,
                // the same pick would repeat it, so Drums, the first instrument not in the song,
                // falls instead.
                rain.r = new FirstPick();
                play.NextMeasure(rain);
                Assert.Equal(new[] { "Bass" }, rain.fallingInstruments.Keys.ToArray());
                rain.fallingInstruments["Bass"].X = 0;
                // X 0 puts Bass where the dog catches it, so it is in the song before the next
                // pick.
                play.Until(() => rain.caughtInstruments.Contains("Bass"));

                play.NextMeasure(rain);
                Assert.Equal(new[] { "Drums" }, rain.fallingInstruments.Keys.ToArray());
            }
        }

        [Fact]
        public void TheDogStopsAtTheEdgeAndLandsFromAJump()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                Doggy dog = Play.Dog(rain, 1);
                // Holding Right for 301 frames leaves the dog stopped at the right edge, between
                // 159 and 160.
                play.Keys("Right 300");
                Assert.InRange(dog.X, 159f, 160f);

                // Up held for two frames starts a jump. The dog must rise above 30 and then land
                // back at exactly Y 0 with zero velocity.
                play.Keys("Up 1");
                Assert.Equal(Doggy.DoggyInputState.Jumping, dog.doggyInputState);
                play.Until(() => dog.Y > 30);
                play.Until(() => dog.doggyInputState == Doggy.DoggyInputState.Walking);
                Assert.Equal(0, dog.Y);
                Assert.Equal(Vector3.Zero, dog.velocity3D);
            }
        }

        [Fact]
        public void FlyAndTurboLastThreeLoops()
        {
            using (Play play = new Play())
            {
                MusicalRainScreen rain = play.Rain();
                Doggy dog = Play.Dog(rain, 1);
                // Turbo selects post-processing setting 2 and puts the dog's mesh on the
                // black-and-white technique.
                dog.Turbo();
                play.Frames(2);
                Assert.Equal(2, rain.PostProcessingEffectSettingsIndex);
                Assert.Equal("BlackAndWhiteTechnique", dog.model.Meshes[0].MeshParts[0].Effect.CurrentTechnique.Name);
                // This converts three 5333 ms loops to frames at 60 a second, 959, plus 2. Turbo
                // must end within that, resetting the setting to 0.
                play.Until(() => rain.PostProcessingEffectSettingsIndex == 0, 3 * 5333 * 60 / 1000 + 2);

                // Fly selects setting 4 and the Flying state, and keeps the dog between 9 and 101
                // high. Within 959 frames it must be walking again with the setting back at 0.
                dog.Fly();
                play.Frames(120);
                Assert.Equal(4, rain.PostProcessingEffectSettingsIndex);
                Assert.Equal(Doggy.DoggyInputState.Flying, dog.doggyInputState);
                Assert.InRange(dog.Y, 9f, 101f);
                play.Until(() => dog.doggyInputState == Doggy.DoggyInputState.Walking, 3 * 5333 * 60 / 1000);
                Assert.Equal(0, rain.PostProcessingEffectSettingsIndex);
            }
        }

        [Fact]
        public void EachMeshPartGetsItsOwnCloneOfTheEffectKeepingItsTexture()
        {
            using (Play play = new Play())
            {
                ContentManager content = new ContentManager(play.Game.Services);
                // A known texture is set on the first part's BasicEffect so it can be followed
                // through the swap.
                Model model = content.Load<Model>(@"Content\Levels\level-01");
                Effect cartoon = content.Load<Effect>(@"PostProcessingEffects\CartoonEffect");
                Texture2D texture = content.Load<Texture2D>("Content/blank");
                ((BasicEffect)model.Meshes[0].MeshParts[0].Effect).Texture = texture;

                // The swap runs twice to show it also holds when the parts already carry swapped
                // effects. Every part must get its own effect, none may be the loaded cartoon
                // effect itself, and the first part must keep the texture.
                for (int i = 0; i < 2; i++)
                {
                    PostProcessingEffect.ChangeEffectUsedByModel(model, cartoon);
                    Effect[] effects = model.Meshes.SelectMany(m => m.MeshParts).Select(p => p.Effect).ToArray();
                    Assert.Equal(effects.Length, effects.Distinct().Count());
                    Assert.DoesNotContain(cartoon, effects);
                    Assert.Same(texture, effects[0].Parameters["Texture"].GetValueTexture2D());
                }
            }
        }
    }
}
