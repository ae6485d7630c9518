/*
 * Holds a horizontal position, a width and a Polymorphism together, fixed at construction and
 * exposed read-only.
 */
using Telvonix.SequenceFramework.Sequence;

namespace Telvonix.Gui.Controls
{
    /// <summary>
    /// Summary description for PolymorphicPosition.
    /// </summary>
    public class PolymorphicPosition
    {
            private float x;
            private float width;
            private Polymorphism poly; 

            public PolymorphicPosition(float x, float width, Polymorphism poly)
            {
                this.x = x;
                this.width = width;
                this.poly = poly;
            }

            public float X
            {
                get { return x; }
            }

            public float Width
            {
                get { return width; }
            }

            public Polymorphism Polymorphism
            {
                get { return poly; }
            }
    }
}
