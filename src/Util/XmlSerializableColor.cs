/*
 * Holds a Color in public fields that XmlSerializer can write, with implicit conversions both
 * ways. A known color is rebuilt from KnownColor, so it comes back as the same named color. Any
 * other color is rebuilt from its stored alpha, red, green and blue bytes.
 */
using System.Drawing;
using System.Xml.Serialization;

namespace Util
{
    public class XmlSerializableColor
    {
        public XmlSerializableColor() {}

        public XmlSerializableColor(Color color)
        {
            this.IsKnownColor = color.IsKnownColor;
            
            if (this.IsKnownColor)
            {
                this.KnownColor = color.ToKnownColor();
            }
            else
            {
                // Black only gives the field a defined value; ToColor ignores KnownColor when
                // IsKnownColor is false.
                this.KnownColor = Color.Black.ToKnownColor();
            }
            
            this.Alpha = color.A;
            this.Red = color.R;
            this.Green = color.G;
            this.Blue = color.B;
        }

        public Color ToColor()
        {
            if (this.IsKnownColor)
            {
                return Color.FromKnownColor(this.KnownColor);
            }
            else
            {
                return Color.FromArgb(this.Alpha, this.Red, this.Green, this.Blue);
            }
        }

        /// <summary>
        /// A null instance throws NullReferenceException here.
        /// </summary>
        public static implicit operator Color(XmlSerializableColor color)
        {
            return color.ToColor();
        }

        public static implicit operator XmlSerializableColor(Color color)
        {
            return new XmlSerializableColor(color);
        }

        public bool IsKnownColor;
        public byte Alpha;
        public byte Red;
        public byte Green;
        public byte Blue;
        public KnownColor KnownColor;

        public override string ToString()
        {
            return this.ToColor().ToString();
        }
    }
}
