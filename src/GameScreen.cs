#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace LanriTro
{
    /// <summary>
    /// Where a screen is in its transition.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// A layer of the game (a menu, the gameplay, a popup) kept by the ScreenManager.
    /// Screens fade on when added and off when they exit or another screen covers them.
    /// </summary>
    public abstract class GameScreen
    {
        float transitionPosition = 1;
        bool otherScreenHasFocus;

        /// <summary>
        /// A popup leaves the screens under it showing.
        /// </summary>
        public bool IsPopup { get; protected set; }

        /// <summary>
        /// How long the screen takes to come on.
        /// </summary>
        public TimeSpan TransitionOnTime { get; protected set; }

        /// <summary>
        /// How long the screen takes to go off.
        /// </summary>
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }

        /// <summary>
        /// 255 when fully on, 0 when fully off.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - TransitionPosition * 255); }
        }

        public ScreenState ScreenState { get; private set; }

        /// <summary>
        /// True once ExitScreen was called: the screen goes off and is then removed.
        /// </summary>
        public bool IsExiting { get; private set; }

        /// <summary>
        /// True while the screen is coming on or on and no other screen has the focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                    (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        /// <summary>
        /// The manager that holds this screen; set by ScreenManager.AddScreen.
        /// </summary>
        public ScreenManager ScreenManager { get; internal set; }

        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }

        /// <summary>
        /// Moves the transition. Called every frame, whether the screen is active, covered or exiting.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!MoveTransition(gameTime, TransitionOffTime, 1))
                    ScreenManager.RemoveScreen(this);
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = MoveTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = MoveTransition(gameTime, TransitionOnTime, 0) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Steps TransitionPosition toward target (0 on, 1 off) so a whole transition lasts time.
        /// Returns true while it has not arrived.
        /// </summary>
        bool MoveTransition(GameTime gameTime, TimeSpan time, float target)
        {
            float step = 1;
            if (time != TimeSpan.Zero)
                step = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            if (transitionPosition < target)
                transitionPosition = Math.Min(target, transitionPosition + step);
            else
                transitionPosition = Math.Max(target, transitionPosition - step);

            return transitionPosition != target;
        }

        /// <summary>
        /// Input for the screen; only the top active screen gets it.
        /// </summary>
        public virtual void HandleInput(InputState input) { }

        public virtual void Draw(GameTime gameTime) { }

        /// <summary>
        /// Removes the screen at once when it has no off transition, otherwise lets it go off first.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
                ScreenManager.RemoveScreen(this);
            else
                IsExiting = true;
        }
    }
}
