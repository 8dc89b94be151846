/*
 * A fixed-capacity character buffer that appends text without ever growing. The constructor
 * allocates the array once, and Length reports how many characters are in use. Append overloads
 * for other types turn the value into a string and forward to Append(string), which, like
 * Append(char[]), writes at the current end. Clear resets the length to zero and keeps the array,
 * so one buffer can be reused across many builds. WriteToDisk writes the used length followed by
 * only the used characters, so spare capacity never reaches the stream. Callers of the string and
 * array overloads need enough free capacity for the text they add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace DarkQuestSilverlight
{
    public sealed class CustomStringBuilder
    {
        /// <summary>
        /// Backing store whose length is fixed by the constructor; only the first m_ChunkLength
        /// entries hold text.
        /// </summary>
        internal char[] m_ChunkChars = null;
        /// <summary>
        /// Count of characters in use, which is also the index where the next character is written.
        /// </summary>
        internal int m_ChunkLength = 0;
        /// <summary>
        /// Reports the used part only, not the capacity of m_ChunkChars.
        /// </summary>
        public int Length { get { return m_ChunkLength; } }

        /// <summary>
        /// capacity is the most characters this buffer will ever hold, since nothing here replaces
        /// the array.
        /// </summary>
        public CustomStringBuilder(int capacity)
        {
            m_ChunkChars = new char[capacity];
        }
        
        /// <summary>
        /// Writes a length-prefixed record: the Int32 count first, then that many chars;
        /// BinaryWriter encodes the chars with its own encoding, so the byte length can differ from
        /// the char count.
        /// </summary>
        public void WriteToDisk (BinaryWriter writer)
        {
            writer.Write(m_ChunkLength);
            writer.Write(m_ChunkChars, 0, m_ChunkLength);
        }

        public CustomStringBuilder Append(bool value)
        {
            // bool goes through ToString, giving True or False, with no culture argument.
            return this.Append(value.ToString());
        }

        public CustomStringBuilder Append(byte value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(char value)
        {
            //check if free space is avaible in the default memory allocation
            if (m_ChunkLength < m_ChunkChars.Length)
            {
                //append the char
                m_ChunkChars[m_ChunkLength++] = value;
            }
            else
            {
               // When the buffer is full, nothing is written and m_ChunkLength stays unchanged.
               throw new Exception("no more space");
            }
            return this;
        }

        public CustomStringBuilder Append(decimal value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(double value)
        {
            // Numbers are formatted with the current culture, so separators such as a decimal
            // comma depend on the thread's culture settings.
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(short value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(char[] value)
        {
            //some important arguments check
            if (value == null || value.Length <= 0)
            {
              // Null or empty input returns the builder unchanged.
              return this;
            }
            // Arrays of one or two chars are stored element by element rather than through
            // Array.Copy.
            if (value.Length <= 2)
            {
                if (value.Length > 0)
                {
                    m_ChunkChars[m_ChunkLength] = value[0];
                }
                if (value.Length > 1)
                {
                    m_ChunkChars[m_ChunkLength + 1] = value[1];
                }
                m_ChunkLength += value.Length;
                return this;
            }
            // Longer arrays are block-copied at the current end; for example, with length 5, a
            // 4-char array fills indexes 5 to 8 and the length becomes 9.
            Array.Copy(value, 0, m_ChunkChars, m_ChunkLength, value.Length);
            m_ChunkLength += value.Length;
            return this;
        }

        public CustomStringBuilder Append(int value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(long value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(object value)
        {
            // A null object appends nothing, just like a null or empty array.
            if (value == null)
            {
                return this;
            }
            return this.Append(value.ToString());
        }

        public CustomStringBuilder Append(sbyte value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(float value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(string value)
        {
            //some important arguments check
            if (value != null)
            {
              // Same one-or-two character path as the array overload; an empty string passes
              // neither check and adds zero to the length.
              if (value.Length <= 2)
              {
                if (value.Length > 0)
                {
                    m_ChunkChars[m_ChunkLength] = value[0];
                }
                if (value.Length > 1)
                {
                    m_ChunkChars[m_ChunkLength + 1] = value[1];
                }
                m_ChunkLength += value.Length;
                return this;
              }
              // String.CopyTo copies the whole string into the buffer, starting at the current
              // end.
              value.CopyTo(0, this.m_ChunkChars, this.m_ChunkLength, value.Length);
              this.m_ChunkLength += value.Length;
            }
            return this;
        }

        public CustomStringBuilder Append(ushort value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(uint value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder Append(ulong value)
        {
            return this.Append(value.ToString((IFormatProvider)CultureInfo.CurrentCulture));
        }

        public CustomStringBuilder AppendLine()
        {
            // Environment.NewLine is one or two characters depending on the platform, so it goes
            // through the short path.
            return this.Append(Environment.NewLine);
        }

        public CustomStringBuilder AppendLine(string value)
        {
            this.Append(value);
            return this.Append(Environment.NewLine);
        }

        public CustomStringBuilder Clear()
        {
            // Only the length resets; old characters stay in the array until later appends
            // overwrite them.
            m_ChunkLength = 0;
            return this;
        }
    }

}
