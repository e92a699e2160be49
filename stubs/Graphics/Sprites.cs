// Stand-in for XNA 3.1's Texture2D, RenderTarget2D, SpriteFont and SpriteBatch: textures know only
// their size and asset name; SpriteBatch records what is drawn for the console line, renders nothing.
using System;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive
    }

    public enum SpriteSortMode
    {
        Deferred,
        Immediate
    }

    public enum SaveStateMode
    {
        None,
        SaveState
    }

    public enum SpriteEffects
    {
        None
    }

    public abstract class Texture
    {
        /// <summary>The asset name of a loaded texture ("Content/Sprites/Bass"); null otherwise.</summary>
        public string Name { get; internal set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class RenderTarget2D : IDisposable
    {
        Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(width, height);
        }

        public Texture2D GetTexture()
        {
            return texture;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A font whose metrics come from its size alone.</summary>
    public class SpriteFont
    {
        float size;
        float spacing;

        internal SpriteFont(float size, float spacing)
        {
            this.size = size;
            this.spacing = spacing;
            LineSpacing = (int)Math.Ceiling(size * 1.25);
        }

        public int LineSpacing { get; private set; }

        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            // Each character is size times 0.6 plus spacing wide, not a real glyph width: with
            // size 20 and spacing 0, "Hello" measures 60 wide and 25 high.
            return new Vector2(lines.Max(l => l.Length) * (size * 0.6f + spacing), lines.Length * LineSpacing);
        }
    }

    /// <summary>Records each texture and string drawn, in order, on its device for the frame's line.</summary>
    public class SpriteBatch
    {
        GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        /// <summary>
        /// Begin and End are not paired or checked, so drawing without Begin or calling Begin twice
        /// passes here, where XNA throws InvalidOperationException.
        /// </summary>
        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode)
        {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            DrawTexture(texture, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            DrawTexture(texture, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawTexture(texture, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            device.Record("\"" + text.Replace("\n", "\\n") + "\"", color);
        }

        void DrawTexture(Texture2D texture, Color color)
        {
            // A texture with no asset name, such as a render target's, leaves no trace in the
            // screen line, though XNA would draw it.
            if (texture.Name != null)
                device.Record(texture.Name, color);
        }
    }
}
