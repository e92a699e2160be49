// Stand-in for XNA 3.1's input: the keyboard plays a script of key chords (from standard input or
// a test), one chord a frame; gamepads are never connected.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        Tab = 9,
        Enter = 13,
        Escape = 27,
        Space = 32,
        Left = 37,
        Up,
        Right,
        Down,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 160,
        RightShift,
        LeftControl,
        RightControl,
        LeftAlt,
        RightAlt
    }

    public struct KeyboardState
    {
        Keys[] pressed;

        public KeyboardState(params Keys[] keys)
        {
            pressed = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return pressed != null && pressed.Contains(key);
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }
    }

    /// <summary>
    /// The keyboard of the console: a queue of frames fed one script line at a time. A line is key
    /// names joined by `+` and an optional frame count (default 6), e.g. `Right 40`, `LeftAlt+Enter`;
    /// its keys are held that many frames, then one frame has nothing pressed. A number alone waits
    /// that many frames. Static: tests run one at a time.
    /// </summary>
    public static class Keyboard
    {
        static readonly object sync = new object();
        static Queue<Keys[]> frames = new Queue<Keys[]>();
        static KeyboardState current;
        static bool ended;

        public static KeyboardState GetState()
        {
            return current;
        }

        public static KeyboardState GetState(PlayerIndex playerIndex)
        {
            return current;
        }

        /// <summary>Queues one script line; an unknown key name throws ArgumentException.</summary>
        public static void Feed(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            int count;
            if (words.Length == 1 && int.TryParse(words[0], out count))
            {
                Enqueue(new Keys[0], count);
                return;
            }
            Keys[] chord = words[0].Split('+').Select(ParseKey).ToArray();
            count = 6;
            if (words.Length > 1 && !int.TryParse(words[1], out count))
                throw new ArgumentException("Bad frame count: " + line);
            lock (sync)
            {
                Enqueue(chord, count);
                frames.Enqueue(new Keys[0]);
            }
        }

        static Keys ParseKey(string name)
        {
            if (!Enum.IsDefined(typeof(Keys), name))
                throw new ArgumentException("Unknown key: " + name);
            return (Keys)Enum.Parse(typeof(Keys), name);
        }

        static void Enqueue(Keys[] chord, int count)
        {
            lock (sync)
            {
                for (int i = 0; i < count; i++)
                    frames.Enqueue(chord);
            }
        }

        /// <summary>No more lines will come.</summary>
        public static void EndOfInput()
        {
            lock (sync)
                ended = true;
        }

        /// <summary>Input has ended and every queued frame has been played.</summary>
        public static bool IsFinished
        {
            get
            {
                lock (sync)
                    return ended && frames.Count == 0;
            }
        }

        /// <summary>Called at the start of each frame: the next queued chord, or nothing pressed.</summary>
        public static void NextFrame()
        {
            lock (sync)
                current = new KeyboardState(frames.Count > 0 ? frames.Dequeue() : new Keys[0]);
        }

        /// <summary>Clears the queue, the current chord and the end of input.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                frames.Clear();
                current = new KeyboardState();
                ended = false;
            }
        }
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public enum Buttons
    {
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        Start,
        Back,
        A,
        B,
        X,
        Y,
        LeftThumbstickUp,
        LeftThumbstickDown,
        LeftThumbstickLeft,
        LeftThumbstickRight
    }

    public struct GamePadButtons
    {
        public ButtonState A { get; }
        public ButtonState B { get; }
        public ButtonState X { get; }
        public ButtonState Y { get; }
        public ButtonState Back { get; }
        public ButtonState Start { get; }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get; }
        public ButtonState Down { get; }
        public ButtonState Left { get; }
        public ButtonState Right { get; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; }
        public Vector2 Right { get; }
    }

    /// <summary>A gamepad that is not connected: everything released, thumbsticks at zero.</summary>
    public struct GamePadState
    {
        public bool IsConnected { get { return false; } }
        public GamePadButtons Buttons { get; }
        public GamePadDPad DPad { get; }
        public GamePadThumbSticks ThumbSticks { get; }

        public bool IsButtonDown(Buttons button)
        {
            return false;
        }

        public bool IsButtonUp(Buttons button)
        {
            return true;
        }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }
    }
}
