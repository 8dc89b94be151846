/*
 * Represents an ARGB color whose four channels are floats holding 0–255 values, built from bytes
 * or from a hex string and convertible to the XNAClient color type.
 */
using System.Collections.Generic;
using System.Globalization;
using XNAClient;

namespace System.Windows.Controls
{
	public struct Color {
        public float R;
        public float G;
        public float B;
        public float A;

        /// <summary>
        /// Each byte widens to a float, so channels hold whole numbers from 0 to 255 rather than
        /// 0–1 fractions.
        /// </summary>
        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color() {A = a, R = r, G = g, B = b};
        }

        /// <summary>
        /// A null string throws NullReferenceException at StartsWith; an empty or non-hex string
        /// throws from UInt32.Parse before the length is checked.
        /// </summary>
        public static Color FromHexString(string hexString)
        {
            if (hexString.StartsWith("#")) hexString = hexString.Remove(0, 1);
            // More than eight hex digits overflow UInt32 and throw OverflowException here, before
            // the length test is reached.
            var numericValue = UInt32.Parse(hexString, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // Starts opaque white so the six-digit branch keeps alpha at 255, since it never
            // assigns A.
            var outputColor = FromArgb(255,255,255,255);

            // Example: "#80FF0000" has eight digits and gives A=128, R=255, G=0, B=0; "FF0000"
            // gives the same red with A=255.
            if (hexString.Length == 8)
            {
                // With alpha
                outputColor.A = (byte)((numericValue & 0xFF000000) >> 24);
                outputColor.R = (byte)((numericValue & 0x00FF0000) >> 16);
                outputColor.G = (byte)((numericValue & 0x0000FF00) >> 8);
                outputColor.B = (byte)((numericValue & 0x000000FF));
            }
            else if (hexString.Length == 6)
            {
                // Without alpha
                outputColor.R = (byte)((numericValue & 0xFF0000) >> 16);
                outputColor.G = (byte)((numericValue & 0x00FF00) >> 8);
                outputColor.B = (byte)((numericValue & 0x0000FF));
            }
            else
            {
                // Three-digit shorthand such as "#F00" and any length other than 6 or 8 end up
                // here.
                throw new InvalidOperationException("Invald hex representation of an ARGB or RGB color value.");
            }

            return outputColor;
        }

		/// <summary>
		/// Passes the four float channels to the XNAClient.Color constructor in A, R, G, B order.
		/// </summary>
		public static XNAClient.Color ToXnaColor(Color color)
		{
			return new XNAClient.Color(color.A, color.R, color.G, color.B);
		}
	}
}
