using Crestron.Logos.SplusObjects;

namespace Crestron.Logos.SplusLibrary
{
    /// <summary>
    /// The S+ function library that generated user modules call. Positions are 1-based and 0 means
    /// not found, as in the CrestronString extensions these hand on to.
    /// </summary>
    public static class Functions
    {
        public static bool TestForTrue(int value)
        {
            return value != 0;
        }

        public static CrestronString Chr(int code)
        {
            return new CrestronString((char)(code & 0xFF), null);
        }

        public static int Find(string toFind, CrestronString source)
        {
            return source.Find(toFind, 1);
        }

        public static int FindNoCase(string toFind, CrestronString source)
        {
            return source.FindNoCase(toFind, 1);
        }

        public static CrestronString Left(CrestronString source, int count)
        {
            return source.Left(count);
        }

        /// <summary>
        /// Removes and returns the first count characters of source.
        /// </summary>
        public static CrestronString Remove(int count, CrestronString source)
        {
            return source.Remove(count);
        }

        /// <summary>
        /// Removes and returns everything up to and including the first delimiter in source.
        /// </summary>
        public static CrestronString Remove(string delimiter, CrestronString source)
        {
            return source.Remove(delimiter, 1);
        }

        /// <summary>
        /// The value of the first run of digits in source, 0 when there is none.
        /// </summary>
        public static int Atoi(CrestronString source)
        {
            string text = source.ToString();
            int i = 0, value = 0;
            while (i < text.Length && (text[i] < '0' || text[i] > '9'))
                i++;
            for (; i < text.Length && text[i] >= '0' && text[i] <= '9'; i++)
                value = unchecked(value * 10 + (text[i] - '0'));
            return value;
        }

        public static void ClearBuffer(CrestronString buffer)
        {
            buffer.ClearBuffer();
        }
    }
}
