// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Graphics.Color: four bytes and the named colours
// the game uses; the console line names a colour whose red, green and blue equal one of them.
using System.Linq;
using System.Reflection;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
            : this()
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public byte A { get; private set; }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color Cyan { get { return new Color(0, 255, 255); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color DodgerBlue { get { return new Color(30, 144, 255); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }

        /// <summary>
        /// The name of the named colour with this one's red, green and blue, or null; alpha is
        /// left out, so a fading menu entry still shows as Yellow.
        /// </summary>
        internal static string NameOf(Color color)
        {
            PropertyInfo named = typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(p => SameHue((Color)p.GetValue(null), color));
            return named == null ? null : named.Name;
        }

        static bool SameHue(Color a, Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B;
        }
    }
}
