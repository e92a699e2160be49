#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace LanriTro
{
    /// <summary>
    /// Keyboard and gamepad states of the four players for this frame and the last one,
    /// with the menu and pause actions read from them.
    /// </summary>
    public class InputState
    {
        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public readonly KeyboardState[] LastKeyboardStates = new KeyboardState[MaxInputs];
        public readonly GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        public bool MenuUp
        {
            get { return IsNewKeyPress(Keys.Up) || IsNewButtonPress(Buttons.DPadUp) || IsNewButtonPress(Buttons.LeftThumbstickUp); }
        }

        public bool MenuDown
        {
            get { return IsNewKeyPress(Keys.Down) || IsNewButtonPress(Buttons.DPadDown) || IsNewButtonPress(Buttons.LeftThumbstickDown); }
        }

        public bool MenuSelect
        {
            get { return IsNewKeyPress(Keys.Enter) || IsNewKeyPress(Keys.Space) || IsNewButtonPress(Buttons.A) || IsNewButtonPress(Buttons.Start); }
        }

        public bool MenuCancel
        {
            get { return IsNewKeyPress(Keys.Escape) || IsNewButtonPress(Buttons.B) || IsNewButtonPress(Buttons.Back); }
        }

        /// <summary>
        /// Escape, Back or Start.
        /// </summary>
        public bool PauseGame
        {
            get { return IsNewKeyPress(Keys.Escape) || IsNewButtonPress(Buttons.Back) || IsNewButtonPress(Buttons.Start); }
        }

        /// <summary>
        /// Reads the devices; this frame's states become last frame's.
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// True when any player pressed the key this frame (down now, up last frame).
        /// </summary>
        public bool IsNewKeyPress(Keys key)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when any player pressed the button this frame.
        /// </summary>
        public bool IsNewButtonPress(Buttons button)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button))
                    return true;
            }
            return false;
        }
    }
}
