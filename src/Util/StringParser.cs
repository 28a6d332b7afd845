/*
 * Static helpers that turn text into numbers, colors, sizes, rectangles, points and name(argument)
 * specifications. The numeric parsers trim the text and use the current culture. The structured
 * parsers strip a bracket pair with StripParen, split on commas, and read each "Key=value" part
 * with ReadComponents or ReadComponentsF, which check the keys in a fixed order. These forms match
 * the text that Color, Size, RectangleF and PointF produce from ToString. Malformed input ends in
 * an exception rather than a default value.
 */
using System.Drawing;

using System;

namespace Util
{
    public class StringParser
    {
        public static bool ParseBool(string str)
        {
            // Boolean.Parse accepts "true" or "false" in any letter case; other text throws
            // FormatException.
            return Boolean.Parse(str.Trim());
        }

        public static int ParseInt(string str) 
        {
            return Int32.Parse(str.Trim());
        }

        public static Int64 ParseLong(string str)
        {
            return Int64.Parse(str.Trim());
        }

        public static float ParseFloat(String str)
        {
            return float.Parse(str.Trim());
        }

        public static double ParseDouble(String str)
        {
            return double.Parse(str.Trim());
        }

        public static int[] ParseInts(string str, char separator, int count)
        {
            string[] tokens = str.Split(separator);
            // A count of 0 accepts any number of values; otherwise the token count must match
            // exactly. "1, 2,3" with count 3 gives {1, 2, 3}, since ParseInt trims each token.
            if (0 != count && count != tokens.Length)
                throw new ArgumentException(String.Format("ParseInts: Incorrect number of ints; expected {0}, got {1}", count, tokens.Length));

            int[] values = new int[tokens.Length];
            for (int i = 0; i < tokens.Length; ++i)
                values[i] = ParseInt(tokens[i]);

            return values;
        }

        public static Color ParseColor(String str)
        {
            // Handles the bracketed form from Color.ToString. "Color [A=255, R=10, G=20, B=30]" is
            // stripped to the inner text and read as A, R, G, B in that order, while "Color [Red]"
            // has no comma and is looked up as a KnownColor name.
            if (str.IndexOf('[') >= 0)
            {
                str = StripParen(str, '[', ']');

                if (str.IndexOf(',') >= 0)
                {
                    int[] argb = GetComponents(str, new string[] { "A", "R", "G", "B" });
                    return Color.FromArgb(argb[0], argb[1], argb[2], argb[3]);
                }

                return Color.FromKnownColor((KnownColor)Enum.Parse(typeof(KnownColor), str.Trim(), true));
            }

            // In the plain comma form, three values are R, G, B with full alpha and four are A, R,
            // G, B; any other count throws.
            if (str.IndexOf(',') >= 0)
            {
                int[] values = ParseInts(str, ',', 0);
                if (3 == values.Length)
                    return Color.FromArgb(values[0], values[1], values[2]);
                else if (4 == values.Length)
                    return Color.FromArgb(values[0], values[1], values[2], values[3]);

                throw new ArgumentException("Cannot parse Color argument " + str);
            }
            // A bare name such as "red" is matched to KnownColor ignoring case; an unknown name
            // makes Enum.Parse throw ArgumentException.
            return Color.FromKnownColor((KnownColor)Enum.Parse(typeof(KnownColor), str.Trim(), true));
        }

        public static TimeSpan ParseTimeSpan(string str)
        {
            return TimeSpan.Parse(str);
        }

        public static Size ParseSize(String str)
        {
            try
            {
                // First tries the "{Width=640, Height=480}" form. If any step throws, the catch
                // falls back to the plain "640,480" form, which must have exactly two values.
                str = StripParen(str, '{', '}');

                int[] values = GetComponents(str, new string[] { "Width", "Height" });

                return new Size(values[0], values[1]);
            }
            catch
            {
                int[] values = ParseInts(str, ',', 2);

                return new Size(values[0], values[1]);
            }
        }

        public static RectangleF ParseRectangleF(string str)
        {
            str = StripParen(str, '{', '}');

            float[] values = GetComponentsF(str, new string[] { "X", "Y", "Width", "Height" });

            return new RectangleF(values[0], values[1], values[2], values[3]);
        }

        public static PointF ParsePointF(string str)
        {
            str = StripParen(str, '{', '}');

            float[] values = GetComponentsF(str, new string[] { "X", "Y" });

            return new PointF(values[0], values[1]);
        }

        public static string[] ParseSpecificationWithParen(string str)
        {
            int openIndex;

            // Splits "Fade(1, 2)" into {"Fade", "1", "2"}. "Fade()" gives {"Fade"}, and text
            // lacking '(' or ')' returns null. Only the first '(' and the first ')' are used, so
            // anything after that ')' is ignored.
            openIndex = str.IndexOf('(');
            if (openIndex < 0)
                return null;

            int closeIndex = str.IndexOf(')');
            if (closeIndex < 0)
                return null;

            string[] parameters = str.Substring(openIndex + 1, closeIndex - openIndex - 1).Trim().Length == 0 ? new string[0] : SplitAndTrim(str.Substring(openIndex + 1, closeIndex - openIndex - 1), new char[] { ',' });

            string[] names = new string[parameters.Length + 1];
            names[0] = str.Substring(0, openIndex).Trim();
            for (int i = 0; i < parameters.Length; ++i)
                names[i + 1] = parameters[i];

            return names;
        }

        public static string[] SplitAndTrim(string stringToSplit, params char[] separator)
        {
            string[] split = stringToSplit.Split(separator);
            for (int i = 0; i < split.Length; ++i)
                split[i] = split[i].Trim();
            return split;
        }

        private static int ReadComponents(string key, string str)
        {
            // Splits on every '=', so each part must contain exactly one. The key must equal the
            // expected name after trimming, compared case-sensitively.
            string[] values = str.Split(new char[] { '=' });

            if (2 != values.Length)
                throw new ArgumentException("Incorrect value specification: " + str);

            if (String.Compare(values[0].Trim(), key) != 0)
                throw new ArgumentException("Incorrect key specification: " + str);

            return Convert.ToInt32(values[1]);
        }

        private static float ReadComponentsF(string key, string str)
        {
            string[] values = str.Split(new char[] { '=' });

            if (2 != values.Length)
                throw new ArgumentException("Incorrect value specification: " + str);

            if (String.Compare(values[0].Trim(), key) != 0)
                throw new ArgumentException("Incorrect key specification: " + str);

            return (float)Convert.ToDouble(values[1]);
        }

        private static string StripParen(string str, char open, char close)
        {
            int openIndex = str.IndexOf(open);
            int closeIndex = str.IndexOf(close);

            // Uses the first occurrence of each bracket, so "{a}" yields "a". A missing bracket,
            // or a close bracket before the open one, throws.
            if (openIndex < 0 || closeIndex < 0 || closeIndex < openIndex)
                throw new ArgumentException("Missing or incorrect parens: " + str);

            return str.Substring(openIndex + 1, closeIndex - openIndex - 1);
        }

        private static int[] GetComponents(string str, string[] keys)
        {
            string[] args = str.Split(new char[] { ',' });

            // The number of comma-separated parts must equal the number of keys, and each value is
            // read against the key at the same position.
            if (keys.Length != args.Length)
                throw new ArgumentException("Incorrect number of arguments: " + str);

            int[] values = new int[keys.Length];
            for (int i = 0; i < keys.Length; ++i)
            {
                values[i] = ReadComponents(keys[i], args[i]);
            }

            return values;
        }

        private static float[] GetComponentsF(string str, string[] keys)
        {
            string[] args = str.Split(new char[] { ',' });

            if (keys.Length != args.Length)
                throw new ArgumentException("Incorrect number of arguments: " + str);

            float[] values = new float[keys.Length];
            for (int i = 0; i < keys.Length; ++i)
            {
                values[i] = ReadComponentsF(keys[i], args[i]);
            }

            return values;
        }
    }
}
