using System;
using System.Text;

namespace Crestron.Logos.SplusObjects
{
	/// <summary>
	/// Positions taken and returned by these functions are 1-based, and 0 means "not found", except
	/// for IndexOf and Contains, which are 0-based and use -1.
	/// </summary>
	public static class CrestronStringExtentions
    {
		/// <summary>
		/// Returns a new string padded on the left with the specified character up to the specified length.
		/// </summary>
		/// <param name="CRString"></param>
		/// <param name="numchars"></param>
		/// <param name="c"></param>
		/// <returns></returns>
        public static CrestronString PadLeft(this CrestronString CRString, int numchars, char c)
        {
            return new CrestronString(CRString.Value.ToString().PadLeft(numchars, c), CRString.StringEncoding, 0, CRString.Owner);
        }
        
        public static CrestronString PadRight(this CrestronString CRString, int numchars, char c)
        {
            return new CrestronString(CRString.Value.ToString().PadRight(numchars, c), CRString.StringEncoding, 0, CRString.Owner);
        }
          
        /// <summary>
        /// Returns a bit set of warnings rather than throwing. A size below zero or above 65535 is
        /// rejected and leaves the capacity unchanged.
        /// </summary>
        public static int ResizeString(this CrestronString CRString, int NewSize)
        {
            int iRetVal = 0;
            if (NewSize < 0)
            {
                return (int)CrestronStringFunctionReturnValues.eReturnValueSizeIsNegative;
            }
            if (NewSize > UInt16.MaxValue)
            {
                return (int)CrestronStringFunctionReturnValues.eReturnValueExceedsMaxSize;
            }

            //if new size is smaller than the current size then data is lost.
            if (NewSize < CRString.MaxCapacity)
            {
                iRetVal |= (int)CrestronStringFunctionReturnValues.eReturnValueDataTruncated;
            }
            CRString.MaxCapacity = NewSize;

            return iRetVal;
        }
        public static int Find(this CrestronString CRString, string matchStr, int startPos)
        {
            // Turns the 1-based start into a 0-based index. For example, a start of 1 searches
            // from index 0.
            int searchFrom = startPos - 1;
            // An empty pattern matches only an empty string, and then reports position 1.
            if (matchStr.Length == 0)
            {
                if (CRString.Length() == 0)
                    return 1; 
                else return 0;
            }
            if (searchFrom < 0 || searchFrom > CRString.Length() - 1)
                return 0;

            // The match is searched in the tail only, so its offset is shifted back by searchFrom
            // and made 1-based. For example, from start 3 a tail offset of 2 gives 2 + 1 + 2 = 5.
            int iRetVal = CRString.Value.ToString(searchFrom, (CRString.Value.Length-searchFrom)).IndexOf(matchStr, StringComparison.Ordinal);
            if (iRetVal == -1)
                return 0;
            else
                return iRetVal + 1 + searchFrom;
        }
        public static int FindNoCase(this CrestronString CRString, string matchStr, int startPos)
        {
            int searchFrom = startPos - 1;
            if (searchFrom < 0 || searchFrom > CRString.Length() - 1)
                return 0;

            // A miss gives IndexOf -1, and adding 1 turns that into the 0 "not found" result.
            int iRetVal = CRString.Value.ToString().IndexOf(matchStr, searchFrom, StringComparison.OrdinalIgnoreCase);
            return iRetVal + 1;
        }
        public static CrestronString Lower(this CrestronString CRString)
        {
            return new CrestronString(CRString.Value.ToString().ToLower(), CRString.StringEncoding, 0, CRString.Owner);
        }
        public static CrestronString Upper(this CrestronString CRString)
        {
            return new CrestronString(CRString.Value.ToString().ToUpper(), CRString.StringEncoding, 0, CRString.Owner);
        }
        public static CrestronString Mid(this CrestronString CRString, int startIndex, int length)
        {
            // Converts the 1-based start to 0-based. A start of 0 becomes -1 and gives an empty
            // result.
            startIndex--;

            int strLen = CRString.Len();
            //if index is off of the end of the string
            if (startIndex > strLen || startIndex < 0)
            {
                return new CrestronString(string.Empty, CRString.Owner);
            }

            // A negative length is reported and then taken as "to the end of the string".
            if (length < 0)
            {
                CRString.Owner.Error("Mid() called with length of {0}. Using {1} instead.\r\n", length.ToString(), strLen.ToString());
                length = strLen - startIndex;
            }

            //limit the length to go to the end of the string if the requested index is shorter
            if (strLen < startIndex + length)
            {
                length = strLen - startIndex;
            }

            return CRString.Substring(startIndex, length);
        }
        public static CrestronString Remove(this CrestronString CRString, int length)
        {
            return CRString.Remove(length, true);
        }
        public static CrestronString Remove(this SocketString SocketString, int length)
        {
            return Remove((CrestronString)SocketString, length);
        }
        public static CrestronString Remove(this CrestronString CRString, string matchStr, int startPos)
        {
            int foundPos = CRString.Find(matchStr, startPos);
            if (foundPos == 0)
            {
                return new CrestronString(string.Empty, CRString.StringEncoding, 0, CRString.Owner);
            }
            else
            {
                //We want the index in the CrestronString's base, not ours!
                foundPos--;
                return CRString.Remove(foundPos + matchStr.Length);
            }
        }
        public static CrestronString Remove(this SocketString SocketString, string matchStr, int startPos)
        {
            return ((CrestronString)SocketString).Remove(matchStr, startPos);
        }
        internal static CrestronString Remove(this CrestronString CRString, string matchStr, int startPos, bool bGrabLock)
        {
            int foundPos = CRString.Find(matchStr, startPos);
            if (foundPos == 0)
            {
                return new CrestronString(string.Empty, CRString.StringEncoding, 0, CRString.Owner);
            }
            else
            {
                //We want the index in the CrestronString's base, not ours!
                foundPos--;
                return CRString.Remove(foundPos + matchStr.Length, bGrabLock);
            }
        }
        public static int ReverseFind(this CrestronString CRString, string matchStr)
        {
            return CRString.ReverseFind(matchStr, CRString.Value.Length);
        }
        public static int ReverseFind(this CrestronString CRString, string matchStr, int startPos)
        {
            int searchFrom = startPos - 1;
            if(searchFrom < 0 || searchFrom > CRString.Value.Length - 1)
                return 0;

            // LastIndexOf searches backwards from searchFrom, so only matches that start at or
            // before that index count.
            int iRetVal = CRString.Value.ToString().LastIndexOf(matchStr, searchFrom, StringComparison.Ordinal);
            return iRetVal + 1;
        }
        public static Int32 ReverseFindNoCase(this CrestronString CRString, string matchStr)
        {
            return CRString.ReverseFindNoCase(matchStr, CRString.Value.Length);
        }
        public static Int32 ReverseFindNoCase(this CrestronString CRString, string matchStr, int startPos)
        {
            int searchFrom = startPos - 1;
            if (searchFrom < 0 || searchFrom > CRString.Value.Length - 1)
                return 0;

            int iRetVal = CRString.Value.ToString().LastIndexOf(matchStr, searchFrom, StringComparison.OrdinalIgnoreCase);
            return iRetVal + 1;
        }
          
        public static ushort GetC(this CrestronString CRString)
        {
            // On an empty string this returns 65535 as the "no character" result.
            if (CRString.Len() <= 0)
                return UInt16.MaxValue;

            char retVal = CRString.Value[0];

            // Resets where a later gather search starts once the first character is consumed.
            CRString.m_iWhereToStartFindInGather = 1;

            CRString.Value.Remove(0, 1);
            return (ushort)retVal;
        }
          
        //left(len)
        //returns a crestron string with chars from the left (start) of the string.
        public static CrestronString Left(this CrestronString CRString, int length)
        {
            if (length < 0)
                return new CrestronString(string.Empty, CRString.Owner);
            int strLen = CRString.Len();
            // Asking for more characters than exist gives the whole string.
            if (strLen < length)
                length = strLen;

            //create return string
            return new CrestronString(CRString.Value.ToString(0, length), CRString.StringEncoding, 0, CRString.Owner);
        }
          
        //right(num)
        public static CrestronString Right(this CrestronString CRString, int numChars)
        {
            if (numChars < 0)
                return new CrestronString(string.Empty, CRString.Owner);
            int strLen = CRString.Len();
            if (strLen < numChars)
                numChars = strLen;

            int startPos = strLen - numChars;

            return new CrestronString(CRString.Value.ToString(startPos, numChars), CRString.StringEncoding, 0, CRString.Owner);
        }

        //return the byte array of this string
        public static byte[] GetBytes(this CrestronString CRString)
        {
            if (CRString.StringEncoding == CrestronStringEncoding.eEncodingASCII)
                return Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetBytes(CRString.Value.ToString());
            else
                return Encoding.Unicode.GetBytes(CRString.Value.ToString());
        }

        public static CrestronString ToASCII(this CrestronString CRString)
        {
            if (CRString.StringEncoding != CrestronStringEncoding.eEncodingASCII)
            {
                //Convert the stringbuilder to an UTF-16 byte array.
                byte[] byteVal = Encoding.Unicode.GetBytes(CRString.ToString());

                //Now cast everything back to ASCII.
                CRString.UpdateValue(Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetString(byteVal, 0, byteVal.Length));
            }
            // The encoding flag is set even when no conversion took place, and the same object is
            // returned, not a copy.
            CRString.m_uiEncoding = CrestronStringEncoding.eEncodingASCII;
            return CRString;
        }

        public static CrestronString ToUTF16(this CrestronString CRString)
        {
            if (CRString.StringEncoding != CrestronStringEncoding.eEncodingUTF16)
            {
                //Convert the StringBuilder to an ASCII byte array, to be safe.
                byte[] byteVal = Encoding.GetEncoding(SplusInterfaceConstants.CODE_PAGE_TO_USE).GetBytes(CRString.ToString());

                //Now cast everything back to UTF16.
                CRString.UpdateValue(Encoding.Unicode.GetString(byteVal, 0, byteVal.Length));
            }
            CRString.m_uiEncoding = CrestronStringEncoding.eEncodingUTF16;
            return CRString;
        }

        public static bool Contains(this CrestronString CRString, string matchStr)
        {
            // IndexOf is 0-based, so only -1 means absent.
            return !(CRString.IndexOf(matchStr, 0) == -1);
        }
		/// <summary>
		/// Gets the index of the first occurance of mathStr in this CrestronString instance
		/// </summary>
		/// <param name="CRString"></param>
		/// <param name="matchStr"></param>
		/// <returns></returns>
		public static int IndexOf(this CrestronString CRString, string matchStr)
		{
			return CRString.IndexOf(matchStr, 0);
		}

		/// <summary>
		/// Gets the index of the first occurance of matchStr in this CrestronString instance, starting from index startpos
		/// </summary>
		/// <param name="CRString"></param>
		/// <param name="matchStr"></param>
		/// <param name="startpos"></param>
		/// <returns></returns>
		public static int IndexOf(this CrestronString CRString, string matchStr, int startpos)
		{
			#region Argument Contract
			StringBuilder text = CRString.Value;
			string sought = matchStr;

			if (text == null || sought == null)
				throw new ArgumentNullException();
			#endregion

			// Edge condition.
			if (sought.Length == 0) return 0;

			if (sought.Length == 1)
			{
				// We can actually be a little faster for very small strings.
				char c = sought[0];

				// The loop stops on equality, so startpos must lie between 0 and the length.
				for (int k = startpos; k != text.Length; ++k)
					if (text[k] == c)
						return k;

				return -1;
			}

			// Gather a list of "partial match" offsets.
			int m = startpos, i = 0;
			// Knuth-Morris-Pratt search: on a mismatch the window jumps ahead using the table, so
			// text characters are not compared again.
			int[] kmpTable = KMPTable(sought);

			// Follow the table along until we either make it to the end of text or sought.
			while (m + i < text.Length)
				if (sought[i] == text[m + i])
				{
					if (i == sought.Length - 1)
						return m;

					i++;
				}
				else
				{
					// Moves the window forward by i minus the length of the longest border. With
					// table[0] = -1 this moves it by one.
					m = m + i - kmpTable[i];
					i = kmpTable[i] > -1 ? kmpTable[i] : 0;
				}

			return -1; // word not matched at all...
		}

		/// <summary>
		/// Creates a partial-match table.
		/// Way more efficient than just iterating through the possibilities blindly when dealing with sufficiently large words.
		/// </summary>
		/// <param name="sought"></param>
		/// <returns></returns>
		private static int[] KMPTable(string sought)
		{
			int table_len = sought.Length;
			int[] kmpTable = new int[table_len];

			// The table must have at least two slots, because entries 0 and 1 are set without
			// checking. Single-character patterns are dealt with before this is called.
			int i = 2, j = 0;
			kmpTable[0] = -1; kmpTable[1] = 0;

			while (i < table_len)
				if (sought[i - 1] == sought[j])
					kmpTable[i++] = ++j;
				else if (j > 0)
					j = kmpTable[j];
				else
					kmpTable[i++] = 0;


			return kmpTable;
		}
	}

}
