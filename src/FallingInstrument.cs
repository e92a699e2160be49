using System;
using Microsoft.Xna.Framework;

namespace LanriTro
{
    /// <summary>
    /// An instrument falling through the current measure, waiting to be caught by a dog.
    /// </summary>
    public class FallingInstrument
    {
        // Radius 10: a dog (box 20 wide, 55 tall) catches it within 20 units of its centre;
        // an instrument bounced back at height 70 stays out of reach of a standing dog
        // (55 + 10 < 70), so only a jump catches it; two overlapping spheres (20 apart at
        // most) clear each other after two pushes of 5 each.
        const float Radius = 10;

        public string instrumentName;
        public Vector3 position3D;
        public BoundingSphere boundingSphere;

        /// <summary>
        /// Negative while falling, positive after a bounce.
        /// </summary>
        public int verticalDirection = -1;

        /// <summary>
        /// Turn around the vertical axis, in radians.
        /// </summary>
        public float rotation;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FallingInstrument(string instrumentName)
        {
            this.instrumentName = instrumentName;
            boundingSphere = new BoundingSphere(position3D, Radius);
        }

        /// <summary>
        /// Horizontal place; moves the bounding sphere with it.
        /// </summary>
        public float X
        {
            get { return position3D.X; }
            set
            {
                position3D.X = value;
                boundingSphere.Center = position3D;
            }
        }

        /// <summary>
        /// Height; moves the bounding sphere with it.
        /// </summary>
        public float Y
        {
            get { return position3D.Y; }
            set
            {
                position3D.Y = value;
                boundingSphere.Center = position3D;
            }
        }
    }
}
