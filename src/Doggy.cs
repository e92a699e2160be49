/*
 * Controls one player's dog in a tempo-driven level: it loads and re-skins the dog model, turns
 * keyboard and gamepad input into velocity, moves the dog each frame, times power-ups against the
 * level's BPM, and blends skeletal animations. The input handlers write velocity3D and
 * nextAnimation. Update turns those into position, landing, flight limits and size changes, and it
 * ends timed effects. DetermineAnimationController then turns nextAnimation, velocity and height
 * into controller blends on every bone pose. Grow, Turbo, Fly and Dance all reset the single
 * actionStartTime, so starting one effect also restarts the timer of any other effect still
 * running.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xclna.Xna.Animation;

namespace LanriTro
{
    class Doggy
    {
        private MusicalRainScreen game;
        /// <summary>
        /// currentAnimation is the clip fully in control and nextAnimation is the target. While the
        /// two differ, DetermineAnimationController blends from current toward next on each call,
        /// then copies next into current once the blend is complete.
        /// </summary>
        public string currentAnimation;
        public string nextAnimation;
        public Model model;
        public int playerIndex;
        private Dictionary<string, AnimationController> animationList = new Dictionary<string, AnimationController>();
        /// <summary>
        /// Rebuilt by CalculateBoundingBox every time position3D, X or Y is assigned, so it
        /// reflects the scale in effect at the last position change.
        /// </summary>
        public BoundingBox boundingBox = new BoundingBox();

        ModelAnimator doggyAnimator;
        Effect myEffect;
        Texture2D doggyTexture;
        /// <summary>
        /// currentTime is the TotalGameTime from the latest Update. actionStartTime marks when the
        /// latest power-up or dance began, and all timed effects measure their length from it.
        /// </summary>
        TimeSpan currentTime, actionStartTime;
        /// <summary>
        /// speed multiplies movement (1 normal, 2 flying, 3 turbo). scale stays within 1 to 1.5 and
        /// also sizes the bounding box. scalevelocity is the change in scale per Update, and is 0
        /// when no resize is running.
        /// </summary>
        float speed, scale, scalevelocity;
        Vector3 pos;
        public Vector3 position3D
        {
            get { return pos; }
            set
            {
                pos = value;
                CalculateBoundingBox();
            }
        }
        public float X
        {
            get { return pos.X; }
            set
            {
                    // A new X is accepted only within ±160; outside that range X keeps its old
                    // value, but the bounding box is still recomputed.
                    if (Math.Abs(value) <= 160)
                    {
                        pos.X = (value);
                    }
                CalculateBoundingBox();
            }
        }
        public float Y
        {
            get { return pos.Y; }
            set
            {
                pos.Y = value;
                CalculateBoundingBox();
            }
        }
        private Dictionary<string, Keys> keyMap = new Dictionary<string, Keys>();
        ModelAnimator wingsAnimator;
        AnimationController wingsAnimationController;
        public Vector3 velocity3D = Vector3.Zero;
        /// <summary>
        /// Selects which handlers HandleInput runs and whether Update applies flight limits.
        /// </summary>
        public DoggyInputState doggyInputState;
        public enum DoggyInputState
        {
            Walking,
            Jumping,
            Flying,
            Dancing
        }

        public Doggy(MusicalRainScreen game, int playerIndex)
        {
            this.game = game;
            this.playerIndex = playerIndex;

            model = game.content.Load<Model>("Content/Models/doggymodel");
            // The texture name ends with the player index, so player 1 loads doggy01 and player 2
            // loads doggy02.
            doggyTexture = game.content.Load<Texture2D>("Content/Models/doggy0" + playerIndex);

            myEffect = game.skinFX;
            // Only player 1 replaces the model's effects with clones of the skinning effect.
            // ContentManager.Load returns its cached Model for the same asset name, so a dog built
            // later shares these replaced effects, and Draw sets each dog's own texture right
            // before drawing. The cast below expects the effects the model was loaded with.
            if (playerIndex == 1)
            {
                foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        BasicPaletteEffect oldEffect = (BasicPaletteEffect)part.Effect;

                        // Each part gets its own clone, so the parameters set on one part do not
                        // overwrite another part's texture.
                        Effect newEffect = myEffect.Clone(game.graphics.GraphicsDevice);
                        newEffect.Parameters["BasicTexture"].SetValue(oldEffect.Texture);
                        newEffect.Parameters["View"].SetValue(game.view);
                        newEffect.Parameters["Projection"].SetValue(game.projection);
                        part.Effect = newEffect;

                        // The replaced effect is no longer referenced by the part and is released
                        // here.
                        oldEffect.Dispose();
                    }
                }
            }

            // The two dogs start apart: player 1 at the origin and player 2 at (50, 0, 15).
            if (playerIndex == 1)
                pos = Vector3.Zero;
            else
                pos = new Vector3(50, 0, 15);
            speed = 1;
            scale = 1;
            scalevelocity = 0;

            // playerIndex must be 1 or 2. For any other value the map stays empty, and the
            // handlers' keyMap lookups throw KeyNotFoundException.
            if (playerIndex == 1)
            {
                keyMap.Add("left", Keys.Left);
                keyMap.Add("right", Keys.Right);
                keyMap.Add("A", Keys.Up);
                keyMap.Add("B", Keys.RightShift);
                keyMap.Add("X", Keys.Down);
                keyMap.Add("Y", Keys.Enter);
            }
            if (playerIndex == 2)
            {
                keyMap.Add("left", Keys.A);
                keyMap.Add("right", Keys.D);
                keyMap.Add("A", Keys.W);
                keyMap.Add("B", Keys.LeftShift);
                keyMap.Add("X", Keys.S);
                keyMap.Add("Y", Keys.Tab);
            }
            CalculateBoundingBox();
            doggyAnimator = new ModelAnimator(game.ScreenManager.Game, model);
            // Draw calls doggyAnimator.Draw itself after setting the per-dog matrices and texture.
            doggyAnimator.Visible = false;
            
            currentAnimation = "idle";
            nextAnimation = "idle";
            InitializeAnimationList();
            // Binds every bone to idle with no blend. InitializeAnimationList must run first,
            // because it needs doggyAnimator, which is created just above.
            RunController(animationList["idle"]);
            // Starting player 2's idle halfway through keeps the two dogs from moving in step.
            if (playerIndex == 2)
                animationList["idle"].ElapsedTime = animationList["idle"].Duration/2;
            wingsAnimator = new ModelAnimator(game.ScreenManager.Game, game.modelPowerUps["butterfly"]);
            wingsAnimator.Visible = false;
            // The wings stay bound to the one fly controller for the dog's whole life; they are
            // only drawn while flying.
            wingsAnimationController = new AnimationController(game.ScreenManager.Game, wingsAnimator.Animations["fly"]);
            foreach (BonePose pose in wingsAnimator.BonePoses)
            {
                pose.CurrentController = wingsAnimationController;
                pose.CurrentBlendController = null;
            }
        }
        /// <summary>
        /// Takes the animators and controllers this dog added out of the game's components.
        /// </summary>
        public void RemoveComponents()
        {
            game.Components.Remove(doggyAnimator);
            game.Components.Remove(wingsAnimator);
            game.Components.Remove(wingsAnimationController);
            foreach (AnimationController controller in animationList.Values)
                game.Components.Remove(controller);
        }
        /// <summary>
        /// Builds one controller per named clip. Each name must exist in the model's Animations, or
        /// the lookup throws; every later animationList lookup uses these same keys.
        /// </summary>
        private void InitializeAnimationList()
        {
            animationList.Add("idle", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["idle"]));
            animationList.Add("strafe left", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["strafe left"]));
            animationList.Add("strafe right", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["strafe right"]));
            animationList.Add("jump 360", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["jump 360"]));
            animationList.Add("flip", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["flip"]));
            animationList.Add("backflip", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["backflip"]));
            animationList.Add("kick-01", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["kick-01"]));
            animationList.Add("dance", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["dance"]));
            animationList.Add("walk", new AnimationController(game.ScreenManager.Game, doggyAnimator.Animations["walk"]));
        }


        public void Update(GameTime gameTime)
        {
            // The input handlers also call DetermineAnimationController, so they work with the
            // time from the most recent Update.
            currentTime = gameTime.TotalGameTime;
            // Dancing lasts only while the level is won; otherwise the dog drops back to Walking
            // on the next frame.
            if (doggyInputState.Equals(DoggyInputState.Dancing) && !game.currentLevel.hasWon)
                doggyInputState = DoggyInputState.Walking;

            // Movement is velocity × (elapsed ms / 20) × scale × speed. At 60 fps (about 16.67 ms)
            // with velocity 1, scale 1 and speed 1, X moves about 0.83 units; under Turbo (speed
            // 3) it moves about 2.5.
            X = (X + (velocity3D.X * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 20) * scale*speed));
             // Implements Jumping
            Y = (Y + (velocity3D.Y * (float)(gameTime.ElapsedGameTime.TotalMilliseconds / 20) * scale*speed));
            // Landing: a falling dog at or below ground is snapped to Y 0, stopped, and returned
            // to Walking unless the level is won.
            if (Y <= 0 && velocity3D.Y == -1)
            {
                velocity3D.Y = 0;
                Y = 0;
                velocity3D.X = 0;
                if (!game.currentLevel.hasWon)
                    doggyInputState = DoggyInputState.Walking;
                
            }
            // A flying dog is held between heights 10 and 100, so the landing check above cannot
            // fire while flying.
            if (doggyInputState.Equals(DoggyInputState.Flying))
                Y = MathHelper.Clamp(Y, 10, 100);
            else
            {
                // The jump peak grows with size and speed. At scale 1.5 and speed 1 the dog starts
                // falling once Y passes 52.5.
                if (Y > 35 * scale * speed && velocity3D.Y >= 1)
                    velocity3D.Y = -1;
            }
            //Scale
            if (scalevelocity != 0)
            {
                // Growth is clamped to 1..1.5. Reaching 1 while shrinking ends the resize. Growing
                // at 0.003 per Update reaches 1.5 in about 167 updates and stays there until the
                // effect's time runs out.
                scale = MathHelper.Clamp(scale + scalevelocity, 1, 1.5f);
                if (scale == 1)
                {
                    scalevelocity = 0;
                }
                else
                if (currentTime.Subtract(actionStartTime) >= TimeSpan.FromMilliseconds(60000 * game.currentLevel.numMeasures * 3 / game.currentLevel.BPM))
                {
                    // When the effect's time has passed, the dog shrinks at 0.005 per Update,
                    // which takes about 100 updates from 1.5 back to 1.
                    scalevelocity = -0.005f;
                }
            }
            // Flying
            if (doggyInputState.Equals(DoggyInputState.Flying))
            {
                // Effect length in ms is 60000 × numMeasures × 3 / BPM, i.e. 3 × numMeasures
                // beats. With 4 measures at 120 BPM that gives 6000 ms. When it ends, the dog
                // falls, normal speed and post-processing return, and it counts as Jumping until
                // it lands.
                if (currentTime.Subtract(actionStartTime) >= TimeSpan.FromMilliseconds(60000 * game.currentLevel.numMeasures * 3 / game.currentLevel.BPM))
                {
                    velocity3D.Y = -1;
                    speed = 1;
                    game.PostProcessingEffectSettingsIndex = 0;
                    doggyInputState = DoggyInputState.Jumping;
                }
                else
                {                    
                        // Adds a bob of up to one unit per Update that follows a sine with a
                        // one-second period, taken from the milliseconds part of the elapsed time.
                        // It is applied after the clamp above, so Y can sit slightly outside
                        // 10..100 until the next Update.
                        Y = Y + (float)Math.Sin(2 * (float)Math.PI * currentTime.Subtract(actionStartTime).Milliseconds / 1000);
                }
            }
            //Speed
            if (speed > 1 && currentTime.Subtract(actionStartTime) >= TimeSpan.FromMilliseconds(60000 * game.currentLevel.numMeasures * 3 / game.currentLevel.BPM))
            {
                // Turbo (or flight speed) ends after the same beat-based length, and
                // post-processing goes back to setting 0.
                speed = 1;
                game.PostProcessingEffectSettingsIndex = 0;
            }


        }

        public void Draw(GameTime gameTime)
        {
            if (doggyInputState.Equals(DoggyInputState.Flying))
            {
                // The wings are 1.5 times the dog's current size. They are turned half a turn in
                // yaw and pitched 3π/4, and placed 20 units above and 12 units ahead in Z of the
                // dog.
                Matrix w = Matrix.CreateScale(1.5f*scale) *
                        Matrix.CreateFromYawPitchRoll(MathHelper.Pi, 3 * MathHelper.PiOver4, 0) *
                        Matrix.CreateTranslation(new Vector3(position3D.X, position3D.Y + 20, position3D.Z + 12));

                foreach (ModelMesh mesh in game.modelPowerUps["butterfly"].Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // The world matrix is folded into the effect's View parameter; the same
                        // pattern is used for the dog below.
                        part.Effect.Parameters["View"].SetValue(w * game.view);
                        part.Effect.Parameters["Projection"].SetValue(game.projection);
                    }
                }

                wingsAnimator.Draw(gameTime);
            }

            Matrix translation = Matrix.CreateTranslation(position3D);
            

            foreach (ModelMesh mesh in model.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        // Setting 2 is the one Turbo selects, and it switches the dog to the
                        // black-and-white technique.
                        if (game.PostProcessingEffectSettingsIndex == 2)
                        {
                            part.Effect.CurrentTechnique = part.Effect.Techniques["BlackAndWhiteTechnique"];
                        }
                        else

                        {
                            part.Effect.CurrentTechnique = part.Effect.Techniques["TransformTechnique"];
                        }

                        // The dog is scaled about its own origin before being moved to position3D,
                        // so growth happens in place.
                        part.Effect.Parameters["View"].SetValue(Matrix.CreateScale(scale) * translation * game.view);
                        part.Effect.Parameters["Projection"].SetValue(game.projection);
                        // The texture is set on every draw because both dogs can share these
                        // effect instances.
                        part.Effect.Parameters["BasicTexture"].SetValue(doggyTexture);
                        
                    }
                }
            doggyAnimator.Draw(gameTime);

        }

        /// <summary>
        /// Single-handler input scheme. If the level is won or the dog is hovering (no vertical
        /// velocity above height 3), it allows only left/right drift and, within the effect's time,
        /// height changes. Otherwise, on the ground it starts tricks or strafes, and in the air it
        /// relaxes tricks toward idle. It then clamps velocities, applies peak and landing rules,
        /// and updates the animation.
        /// </summary>
        public void HandleInput_Original(GamePadState gamePadState, KeyboardState keyState)
        {
            if (game.currentLevel.hasWon || (velocity3D.Y == 0 && Y > 3))
            {
                if (keyState.IsKeyDown(keyMap["left"]) || gamePadState.ThumbSticks.Right.X < 0 || gamePadState.ThumbSticks.Left.X < 0)
                    velocity3D.X = velocity3D.X - 0.1f;
                else if (keyState.IsKeyDown(keyMap["right"]) || gamePadState.ThumbSticks.Right.X > 0 || gamePadState.ThumbSticks.Left.X > 0)
                    velocity3D.X = velocity3D.X + 0.1f;
                else
                {
                    // Friction with no input: X velocity moves 0.1 toward zero on each call and
                    // snaps to 0 once within 0.1, e.g. 0.35 → 0.25 → 0.15 → 0.05 → 0.
                    if (Math.Abs(velocity3D.X) <= .1)
                        velocity3D.X = 0;
                    else
                        velocity3D.X = velocity3D.X - ((velocity3D.X < 0) ? -.1f : .1f);
                }

                // While hovering, down/up keys or sticks move the dog one unit per call, and only
                // while it stays inside 10..30.
                if (velocity3D.Y == 0 && Y > 3 && (currentTime.Subtract(actionStartTime) < TimeSpan.FromMilliseconds(60000 * game.currentLevel.numMeasures * 3 / game.currentLevel.BPM)))
                {
                    if (keyState.IsKeyDown(keyMap["X"]) || gamePadState.ThumbSticks.Right.Y < 0 || gamePadState.ThumbSticks.Left.Y < 0)
                    {
                        if (Y > 10)
                            Y -= 1;
                    }
                    else if (keyState.IsKeyDown(keyMap["A"]) || gamePadState.ThumbSticks.Right.Y > 0 || gamePadState.ThumbSticks.Left.Y > 0)
                    {
                        if (Y < 30)
                            Y += 1;
                    }
                }
            }
            else
            {
                // Only a dog standing still on the ground takes new actions. The order sets
                // priority: A, X (or Space for player 1), B, Y, then left, then right. Only the
                // first match acts on each call.
                if (velocity3D.Y == 0 && Y == 0)
                {
                    if (keyState.IsKeyDown(keyMap["A"]) || gamePadState.Buttons.A == ButtonState.Pressed)
                    {
                        velocity3D.Y = 1;
                        nextAnimation = "jump 360";
                        animationList[nextAnimation].ElapsedTime = 0;
                        game.soundBank.PlayCue("DogBark");
                    }
                    else if (keyState.IsKeyDown(keyMap["X"]) || gamePadState.Buttons.X == ButtonState.Pressed || (playerIndex == 1 && keyState.IsKeyDown(Keys.Space)))
                    {
                        velocity3D.Y = 1;
                        nextAnimation = "flip";
                        animationList[nextAnimation].ElapsedTime = 0;
                        game.soundBank.PlayCue("DogBark");
                    }
                    else if (keyState.IsKeyDown(keyMap["B"]) || gamePadState.Buttons.B == ButtonState.Pressed)
                    {
                        velocity3D.Y = 1;
                        nextAnimation = "backflip";
                        animationList[nextAnimation].ElapsedTime = 0;
                        game.soundBank.PlayCue("DogBark");
                    }
                    else if (keyState.IsKeyDown(keyMap["Y"]) || gamePadState.Buttons.Y == ButtonState.Pressed)
                    {
                        velocity3D.Y = 1;
                        nextAnimation = "kick-01";
                        animationList[nextAnimation].ElapsedTime = 0;
                        game.soundBank.PlayCue("DogBark");
                    }
                    else if (keyState.IsKeyDown(keyMap["left"]) || gamePadState.ThumbSticks.Right.X < 0 || gamePadState.ThumbSticks.Left.X < 0)
                    {
                        // Moving left plays the clip named "strafe right", and moving right plays
                        // "strafe left".
                        velocity3D.X = velocity3D.X - .1f;
                        nextAnimation = "strafe right";
                    }
                    else if (keyState.IsKeyDown(keyMap["right"]) || gamePadState.ThumbSticks.Right.X > 0 || gamePadState.ThumbSticks.Left.X > 0)
                    {
                        velocity3D.X = velocity3D.X + .1f;
                        nextAnimation = "strafe left";
                    }
                    else
                    {
                        if (Math.Abs(velocity3D.X) <= .1)
                            velocity3D.X = 0;
                        else
                            velocity3D.X = velocity3D.X - ((velocity3D.X < 0) ? -.1f : .1f);
                        // When input stops, the strafe clip becomes the current one, so the next
                        // blend runs from it back to idle.
                        if (!nextAnimation.Equals("idle"))
                            currentAnimation = nextAnimation;
                        nextAnimation = "idle";
                    }
                }
                else if (nextAnimation.Equals("jump 360") || nextAnimation.Equals("flip") || nextAnimation.Equals("backflip") || nextAnimation.Equals("kick-01"))
                {
                    // A trick hands back to idle once the dog is falling below height 10, so the
                    // landing blends smoothly.
                    if (velocity3D.Y == -1 && Y < 10 && Y > 0)
                    {
                        nextAnimation = "idle";
                    }
                }
            }

            // A won level caps horizontal speed at ±0.5; otherwise the cap is ±1.
            if (game.currentLevel.hasWon)
            {
                if (velocity3D.X > 0.5)
                {
                    velocity3D.X = .5f;
                }
                if (velocity3D.X < -0.5)
                {
                    velocity3D.X = -.5f;
                }
            }
            else
            {

                if (velocity3D.X > 1)
                {
                    velocity3D.X = 1f;
                }
                if (velocity3D.X < -1)
                {
                    velocity3D.X = -1f;
                }
            }
            if (velocity3D.Y > 1)
            {
                velocity3D.Y = 1f;
            }
            if (velocity3D.Y < -1)
            {
                velocity3D.Y = -1f;
            }

            // The peak here is a fixed 35. With the walk clip (set by Fly) the dog hovers at the
            // peak instead of falling.
            if (Y > 35 && velocity3D.Y >= 1)
            {
                if (nextAnimation.Equals("walk"))
                {
                    velocity3D.Y = 0;
                }
                else
                    velocity3D.Y = -1;

            }
            // Landing again after the clamps, so a dog pushed below ground in this call is stopped
            // before the animation is chosen.
            if (Y <= 0 && velocity3D.Y == -1)
            {
                velocity3D.Y = 0;
                Y = 0;
                velocity3D.X = 0;
            }

            DetermineAnimationController();
        }

        /// <summary>
        /// Builds an axis-aligned box from the dog's feet upward. X spans half the radius on each
        /// side, Z spans the full radius, and height is 55 × scale.
        /// </summary>
        private void CalculateBoundingBox()
        {
           
            float radius = 20 * scale, height = 55 * scale;
            Vector3[] vectors = new Vector3[2];

            // At scale 1 at the origin the box runs from (-10, 0, -20) to (10, 55, 20).
            vectors[0] = new Vector3(pos.X - radius/2, pos.Y, pos.Z - radius);
            vectors[1] = new Vector3(pos.X + radius/2, pos.Y + height, pos.Z + radius);
            boundingBox = BoundingBox.CreateFromPoints(vectors);
           
               
        }

        /// <summary>
        /// State-based input. Walking allows strafing and jumps, Flying allows drift plus up/down,
        /// and Dancing allows drift only. Jumping reads no input, but the animation is still
        /// updated.
        /// </summary>
        public void HandleInput(GamePadState gamePadState, KeyboardState keyState)
        {

            switch (doggyInputState)
            {
                case DoggyInputState.Walking:

                    HandleStrafeLeftRight(gamePadState, keyState);
                    HandleJump(gamePadState, keyState);
                    break;

                case DoggyInputState.Flying:
                    HandleSimpleLeftRight(gamePadState, keyState);
                    HandleUpDown(gamePadState, keyState);
                    break;
                case DoggyInputState.Dancing:
                    HandleSimpleLeftRight(gamePadState, keyState);
                    break;
            }
            DetermineAnimationController();
        }

        /// <summary>
        /// Sets vertical velocity directly with no ramp: down gives -1, up gives +1, and no input
        /// gives 0.
        /// </summary>
        private void HandleUpDown(GamePadState gamePadState, KeyboardState keyState)
        {
            // keyboard controls
            if (keyState.IsKeyDown(keyMap["X"]) || gamePadState.ThumbSticks.Right.Y < 0 || gamePadState.ThumbSticks.Left.Y < 0)
            {
                velocity3D.Y = -1;
            }
            else if (keyState.IsKeyDown(keyMap["A"]) || gamePadState.ThumbSticks.Right.Y > 0 || gamePadState.ThumbSticks.Left.Y > 0)
            {
                velocity3D.Y = 1;
            }
            else
            {
                velocity3D.Y = 0;
            }
        }

        /// <summary>
        /// Same ramp and friction as strafing, but the animation is left alone. Ten presses in one
        /// direction reach full speed, which is held at ±1 by the clamp.
        /// </summary>
        private void HandleSimpleLeftRight(GamePadState gamePadState, KeyboardState keyState)
        {
            if ((keyState.IsKeyDown(keyMap["left"]) || gamePadState.ThumbSticks.Right.X < 0 || gamePadState.ThumbSticks.Left.X < 0))
                velocity3D.X = velocity3D.X - 0.1f;
            else if ((keyState.IsKeyDown(keyMap["right"]) || gamePadState.ThumbSticks.Right.X > 0 || gamePadState.ThumbSticks.Left.X > 0))
                velocity3D.X = velocity3D.X + 0.1f;
            else
            {
                if (Math.Abs(velocity3D.X) <= .1)
                    velocity3D.X = 0;
                else
                    velocity3D.X = velocity3D.X - ((velocity3D.X < 0) ? -.1f : .1f);
            }

            // Clamp X velocity
            velocity3D.X = MathHelper.Clamp(velocity3D.X, -1, 1);
        }


        /// <summary>
        /// Left/right ramps X velocity by 0.1 per call and picks the strafe clip. Because of the
        /// clamp, |velocity| eventually equals exactly 1, which is the point where
        /// DetermineAnimationController switches fully to the strafe clip.
        /// </summary>
        private void HandleStrafeLeftRight(GamePadState gamePadState, KeyboardState keyState)
        {
            if ((keyState.IsKeyDown(keyMap["left"]) || gamePadState.ThumbSticks.Right.X < 0 || gamePadState.ThumbSticks.Left.X < 0))
            {
                velocity3D.X = velocity3D.X - 0.1f;
                nextAnimation = "strafe right";
            }
            else if ((keyState.IsKeyDown(keyMap["right"]) || gamePadState.ThumbSticks.Right.X > 0 || gamePadState.ThumbSticks.Left.X > 0))
            {
                velocity3D.X = velocity3D.X + 0.1f;
                nextAnimation = "strafe left";
            }
            else
            {
                if (Math.Abs(velocity3D.X) <= .1)
                    velocity3D.X = 0;
                else
                    velocity3D.X = velocity3D.X - ((velocity3D.X < 0) ? -.1f : .1f);
                // Releasing the stick commits the strafe clip as current, so the following blend
                // runs from it back toward idle.
                if (!nextAnimation.Equals("idle"))
                    currentAnimation = nextAnimation;
                nextAnimation = "idle";
            }


            // Clamp X velocity
            
                velocity3D.X = MathHelper.Clamp(velocity3D.X, -1, 1);
            
        }

        /// <summary>
        /// Only one jump starts per call, with priority A, X (or Space for player 1), B, then Y.
        /// </summary>
        private void HandleJump(GamePadState gamePadState, KeyboardState keyState)
        {
            if (keyState.IsKeyDown(keyMap["A"]) || gamePadState.Buttons.A == ButtonState.Pressed)
            {
                Jump("jump 360");
            }
            else if (keyState.IsKeyDown(keyMap["X"]) || gamePadState.Buttons.X == ButtonState.Pressed || (playerIndex == 1 && keyState.IsKeyDown(Keys.Space)))
            {
                Jump("flip");
            }
            else if (keyState.IsKeyDown(keyMap["B"]) || gamePadState.Buttons.B == ButtonState.Pressed)
            {
                Jump("backflip");
            }
            else if (keyState.IsKeyDown(keyMap["Y"]) || gamePadState.Buttons.Y == ButtonState.Pressed)
            {
                Jump("kick-01");
            }
        }

        /// <summary>
        /// Puts every bone on a single controller and clears any blend.
        /// </summary>
        private void RunController(AnimationController controller)
        {

            foreach (BonePose pose in doggyAnimator.BonePoses)
            {
                pose.CurrentController = controller;
                pose.CurrentBlendController = null;
            }
        }
        /// <summary>
        /// Puts every bone on a blend of two controllers. Callers raise blendFactor toward 1 as the
        /// switch to the second controller nears completion.
        /// </summary>
        private void RunController(AnimationController controller, AnimationController blend, float blendFactor)
        {
            foreach (BonePose pose in doggyAnimator.BonePoses)
            {
                pose.CurrentController = controller;
                pose.CurrentBlendController = blend;
                pose.BlendFactor = blendFactor;
            }
        }

        /// <summary>
        /// Turns nextAnimation, velocity and height into bone controllers. Most branches compute a
        /// blend factor from time, speed or height, and commit nextAnimation as current once that
        /// factor reaches its end.
        /// </summary>
        private void DetermineAnimationController()
        {
            // Status: Dancing
            if (game.currentLevel.hasWon && !nextAnimation.Equals("dance"))
            {
                // Winning forces the dance and restarts actionStartTime, which times the dance
                // blend.
                nextAnimation = "dance";
                actionStartTime = currentTime;
            }

            // Same hand-back from a trick to idle as in HandleInput_Original, applied here for the
            // state-based handlers.
            if (nextAnimation.Equals("jump 360") || nextAnimation.Equals("flip") || nextAnimation.Equals("backflip") || nextAnimation.Equals("kick-01"))
            {
                if (velocity3D.Y == -1 && Y < 10 && Y > 0)
                {
                    nextAnimation = "idle";
                }
            }

            if (!currentAnimation.Equals(nextAnimation)) //if animation needs to change
            {
                // Status: Dancing
                if (nextAnimation.Equals("dance"))
                {
                    // The dance fades in over 500 ms; at 250 ms the blend factor is 0.5.
                    TimeSpan time = currentTime.Subtract(actionStartTime);
                    if (time.TotalMilliseconds < 500)
                    {
                        RunController(animationList[currentAnimation], animationList[nextAnimation],
                            (float)currentTime.Subtract(actionStartTime).TotalMilliseconds / 500);
                    }
                    else
                    {
                        currentAnimation = nextAnimation;
                        RunController(animationList[nextAnimation]);
                    }
                }
                // Status: Walking
                else if (nextAnimation.Equals("walk"))
                {
                    // The walk clip fades in over 1000 ms measured from Fly, and is committed
                    // after that.
                    TimeSpan time = currentTime.Subtract(actionStartTime);
                    if (time.TotalMilliseconds > 1000)
                    {
                        currentAnimation = nextAnimation;
                        RunController(animationList[nextAnimation]);
                    }
                    else
                    {
                        RunController(animationList[currentAnimation], animationList[nextAnimation],
                            (float)currentTime.Subtract(actionStartTime).TotalMilliseconds / 1000);
                    }
                }
                // Status: Strafing
                else if (nextAnimation.Equals("strafe left") || nextAnimation.Equals("strafe right"))
                {
                    // The blend follows speed. At X velocity 0.4 the strafe clip has weight 0.4,
                    // and it takes over fully at 1.
                    if (Math.Abs(velocity3D.X) == 1)
                    {
                        currentAnimation = nextAnimation;
                        RunController(animationList[nextAnimation]);
                    }
                    else
                    {
                        RunController(animationList[currentAnimation], animationList[nextAnimation],
                            Math.Abs(velocity3D.X));
                    }
                }
                // Status: Idle
                else if (nextAnimation.Equals("idle"))
                {
                    // While falling, idle is blended by height: at Y 5 the factor is 0.5, at Y 10
                    // or above it is 0 or less, and idle is committed at ground level.
                    if (velocity3D.Y == -1)
                    {
                        if (Y > 0)
                        {
                            RunController(animationList[currentAnimation], animationList[nextAnimation], 1 - (Y / 10));
                        }
                        else
                        {
                            currentAnimation = nextAnimation;
                            RunController(animationList[nextAnimation]);
                        }
                    }
                    else
                    {
                        // On the ground, idle takes over as the dog slows: at X velocity 0.3 the
                        // factor is 0.7, and it commits when velocity reaches 0.
                        if (velocity3D.X == 0)
                        {
                            currentAnimation = nextAnimation;
                            RunController(animationList[nextAnimation]);
                        }
                        else
                        {
                            RunController(animationList[currentAnimation], animationList[nextAnimation],
                            1 - (Math.Abs(velocity3D.X)));
                        }
                    }
                }
                // Status: Jumping
                else if (!nextAnimation.Equals("idle") && (velocity3D.Y == 1))
                {
                    // A rising jump blends in by height (factor Y / 10) and is committed once the
                    // dog is above 10. In all other cases the controllers are left unchanged.
                    if (Y > 10)
                    {
                        currentAnimation = nextAnimation;
                        RunController(animationList[nextAnimation]);
                    }
                    else
                    {
                        RunController(animationList[currentAnimation], animationList[nextAnimation], (Y / 10));
                    }
                }
            }
        }

        /// <summary>
        /// Starts the dance from its first frame and drops the dog to the ground. The Dancing state
        /// persists only if the level is won; otherwise Update resets it to Walking.
        /// </summary>
        public void Dance()
        {
            nextAnimation = "dance";
            animationList[nextAnimation].ElapsedTime = 0;
            actionStartTime = currentTime;
            velocity3D.Y = -1;
            doggyInputState = DoggyInputState.Dancing;
        }

        /// <summary>
        /// Starts growth at 0.003 per Update. Update clamps it at 1.5 and shrinks the dog back once
        /// the beat-based time has passed.
        /// </summary>
        public void Grow()
        {
            actionStartTime = currentTime;
            scalevelocity = 0.003f;
        }

        /// <summary>
        /// Triples movement speed and selects post-processing setting 2, under which Draw uses the
        /// black-and-white technique. Update restores both once the beat-based time has passed.
        /// </summary>
        public void Turbo()
        {
            game.PostProcessingEffectSettingsIndex = 2;
            actionStartTime = currentTime;
            speed = 3;
        }

        /// <summary>
        /// Lifts off at double speed with the walk clip restarted, and selects post-processing
        /// setting 4. Update keeps the dog between heights 10 and 100 until the beat-based time
        /// ends, then lets it fall.
        /// </summary>
        public void Fly()
        {
            game.PostProcessingEffectSettingsIndex = 4;
            actionStartTime = currentTime;
            velocity3D.Y = 1;
            speed = 2;
            nextAnimation = "walk";
            animationList[nextAnimation].ElapsedTime = 0;
            doggyInputState = DoggyInputState.Flying;
        }

        /// <summary>
        /// Starts an upward jump with the named clip from its first frame and plays the bark cue.
        /// animationName must be a key in animationList.
        /// </summary>
        public void Jump(string animationName)
        {
            velocity3D.Y = 1;
            nextAnimation = animationName;
            animationList[nextAnimation].ElapsedTime = 0;
            game.soundBank.PlayCue("DogBark");
            doggyInputState = DoggyInputState.Jumping;
        }
    }
}
