/*
 * Static helpers convert between strings, byte arrays, hex text, whole-second Unix timestamps and
 * dotted IPv4 text. The hex parsers check the text with CommonResources.isAHexNumber and strip
 * dots and a "0x" prefix. They return 0 or null for rejected or unparsable text instead of
 * throwing. Text-to-byte conversions use ASCII when VersionInfo.ToolType is SCM or AMM and
 * Encoding.Default otherwise, so the same input can give different bytes. ToolType is evaluated
 * again on every call. Timestamps are seconds since the Unix epoch, derived from FILETIME ticks
 * (100 ns units).
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CommonData
{
    public class Converter
    {
        /// <summary>
        /// Reverses UTF-16 code units one by one; a null string throws on ToCharArray.
        /// </summary>
        public static string StringReverse(string s)
        {
            Char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Makes two passes. The first sums the lengths of every byte[] item and counts every
        /// single byte item; the second copies them in list order into one array. Items of any
        /// other type, including null (which fails both type tests), are skipped. Example: {
        /// byte[]{1,2}, (byte)3, "x" } gives {1,2,3}.
        /// </summary>
        public static byte[] ConcateByteArrays(System.Collections.ArrayList byteStream)
        {
            int actualStreamSize = 0;
            foreach (object item in byteStream)
            {
                if (item is byte[])
                {
                    byte[] bytes = (byte[])item;
                    if (bytes != null)
                        actualStreamSize += bytes.Length;
                    else
                        return null;
                }
                else if (item is byte)
                {
                    actualStreamSize++;
                }
            }

            byte[] concatenated = new byte[actualStreamSize];
            // The size counter is reused as the write index for the copy pass.
            actualStreamSize = 0;

            foreach (object item in byteStream)
            {
                if (item is byte[])
                {
                    byte[] bytes = (byte[])item;
                    for (int i = 0; i < bytes.Length; i++)
                        concatenated[actualStreamSize++] = bytes[i];

                }
                else if (item is byte)
                {
                    concatenated[actualStreamSize++] = (byte)item;
                }
            }
            return concatenated;
        }

        /// <summary>
        /// Accepts a relative form "&lt;n&gt;min", which adds n minutes (n may be negative) to the
        /// local current time. Any other text goes through DateTime.Parse after lowercasing.
        /// Example: "15MIN" becomes now plus 15 minutes, then the DateTime overload converts it.
        /// Any exception gives 0.
        /// </summary>
        public static uint DateTimeUintUTC( string longtime)
        {
            try
            {
				DateTime dt;
				string s = longtime.ToLower();
				int pos = s.IndexOf("min");
				if (pos >= 0)
				{
					string filter = s.Substring(0, pos);
					int minsToEnd = Convert.ToInt32(filter);
					dt = DateTime.Now;
					dt = dt.AddMinutes(minsToEnd);

				}
				else
				{
					dt = DateTime.Parse(s);
				}


				return DateTimeUintUTC(dt);
            }
            catch { }
            return 0;

        }

        /// <summary>
        /// ToFileTimeUtc converts a Local value to UTC and takes Unspecified as already UTC.
        /// Subtracting the FILETIME value of the Unix epoch and dividing by 10^7 ticks per second
        /// truncates to whole seconds: the epoch plus 90.5 s gives 90. A time outside the FILETIME
        /// range throws inside ToFileTimeUtc and ends as 0.
        /// </summary>
        public static uint DateTimeUintUTC(DateTime dateTime)
        {
           
            try
            {
				long win32filetime = dateTime.ToFileTimeUtc();
				long utcVal = (win32filetime - 116444736000000000) / 10000000L;

				return (uint)utcVal;
            }
            catch { }
            return 0;

        }
        /// <summary>
        /// Differs from the overload above only for DateTimeKind.Unspecified. ToUniversalTime
        /// treats that kind as local time and shifts it by the local UTC offset before the same
        /// conversion.
        /// </summary>
        public static uint DateTimeUintUTC_DaylightSaving(DateTime dateTime)
        {
            try
            {
                DateTime dt = dateTime.ToUniversalTime();
                long win32filetime = dt.ToFileTimeUtc();
                long utcVal = (win32filetime - 116444736000000000) / 10000000L;

                return (uint)utcVal;
            }
            catch { }
            return 0;

        }

        /// <summary>
        /// Inverse of DateTimeUintUTC and returns a Utc-kind DateTime. The multiplication is done
        /// in long, so the whole uint range fits without overflow.
        /// </summary>
        public static DateTime UintUTCToDateTime(uint time_t)
        {

            //11644473600L: the difference (in seconds) between 
            //the two epochs (1601 and 1970).
            Int64 fileTime = (time_t * 10000000L) + 116444736000000000L;


            return DateTime.FromFileTimeUtc(fileTime);
        }

		/// <summary>
		/// The time stays UTC and is not shifted to local; it is formatted with the current
		/// culture's default pattern.
		/// </summary>
		public static string UintUTCToTimeString(uint time_t)
		{

			//11644473600L: the difference (in seconds) between 
			//the two epochs (1601 and 1970).
			Int64 fileTime = (time_t * 10000000L) + 116444736000000000L;


			DateTime dt = DateTime.FromFileTimeUtc(fileTime);

			return dt.ToString();
		}


		/// <summary>
		/// Returns 0 both for rejected or unparsable text and for a real zero. Dots are removed, so
		/// "1A.2B" gives 0x1A2B. More than eight significant digits overflow uint.Parse, and only
		/// FormatException is caught here, so the OverflowException reaches the caller.
		/// </summary>
		public static uint HexStringToUInt(string str)
        {
            uint val = 0;

            if (CommonResources.isAHexNumber(str))
            {

                try
                {
					str = str.Replace(".", "");
					str = str.Replace("0x", "");
                    val = uint.Parse(str, NumberStyles.HexNumber);
                }
                catch (FormatException) { }
            }
            return val;
        }

		/// <summary>
		/// Pads odd-length text with one leading zero, then converts each two-character group with
		/// HexStringToUInt. Example: "0xABC" becomes "ABC", then "0ABC", then {0x0A, 0xBC}. Returns
		/// null when isAHexNumber rejects the text or any step throws.
		/// </summary>
		public static byte[] HexStringToByteArray(string str)
		{
			if (CommonResources.isAHexNumber(str) == false) return null;

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			byte[] strBytes = null;
			System.Text.Encoding encoding;
			if (VersionInfo.ToolType == eToolType.SCM || VersionInfo.ToolType == eToolType.AMM)
			{
				encoding = new System.Text.ASCIIEncoding();
			}
			else
			{
				encoding = System.Text.Encoding.Default;
			}

			System.Collections.ArrayList byteList = new System.Collections.ArrayList();

			try
			{
				str = str.Replace(".", "");
				str = str.Replace("0x", "");

				// Pad with leading 0 if length is odd
				if (str.Length % 2 != 0) str = "0" + str;

				for (int i = 0; i < str.Length; i++)
				{
					sb.Append(str[i]);

					if (sb.Length == 2)
					{
						byteList.Add((byte)HexStringToUInt(sb.ToString()));
						sb = new System.Text.StringBuilder();
					}
				}


				strBytes = new byte[byteList.Count];
				int j = 0;
				foreach (byte cc in byteList)
				{
					strBytes[j++] = cc;
				}
			}
			catch
			{
				strBytes = null;
			}
			
			return strBytes;
		}

        // ByteString : Alle chars sind ein byte
        // HexByteString : ein byte ist ein hex-Paar
        public static byte[] StringToByteArray(string str)
        {
            // Passing null lets the overload choose the encoding from the tool type.
            return StringToByteArray(str, null);
        }

		/// <summary>
		/// Text beginning with "0x" or "0X" is decoded as hex by HexStringToByteArray and may come
		/// back null. Any other text is encoded character by character. Example: "0x41" gives
		/// {0x41}, while "41" gives {0x34, 0x31}. Null input returns null.
		/// </summary>
		public static byte[] StringToByteArray(string str, System.Text.Encoding encoder)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (str == null) return null;
			if (str.Length >= 2)
			{
				if (str[0] == '0')
				{
					if (str[1] == 'x' || str[1] == 'X')
					{
						sb.Append(str.Substring(2));
						return HexStringToByteArray(str.Substring(2));
					}
				}
			}


			System.Text.Encoding encoding;
			// A supplied encoder overrides the tool-type choice. ASCIIEncoding turns characters
			// above 127 into '?'.
			if (encoder == null)
			{
				if (VersionInfo.ToolType == eToolType.SCM || VersionInfo.ToolType == eToolType.AMM)
				{
					encoding = new System.Text.ASCIIEncoding();
				}
				else
				{
					encoding = System.Text.Encoding.Default;
				}
			}
			else
			{
				encoding = encoder;
			}
			
			return encoding.GetBytes(str);
		}

        /// <summary>
        /// Uses the same tool-type encoding choice as StringToByteArray, so bytes from that method
        /// decode back to the text. A null array throws in GetString.
        /// </summary>
        public static string ByteArrayToString(byte[] arr)
        {
            System.Text.Encoding encoding;
			if (VersionInfo.ToolType == eToolType.SCM || VersionInfo.ToolType == eToolType.AMM)
			{
                encoding = new System.Text.ASCIIEncoding();
            }
            else
            {
                encoding = System.Text.Encoding.Default;
            }
            return encoding.GetString(arr);
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte with no separators; PadLeft keeps bytes below
        /// 0x10 two digits wide. Example: {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string UnsignedByteArrayToHexString(byte[] arr)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                sb.Append(arr[i].ToString("X").PadLeft(2, '0'));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The first byte is the most significant: {0x01, 0x02} gives 258. More than eight bytes
        /// overflow ulong, and HexStringToULong's catch turns that into 0.
        /// </summary>
        public static UInt64 UnsignedByteArrayToToULong(byte[] arr)
        {
            return HexStringToULong(UnsignedByteArrayToHexString(arr));
        }


        /// <summary>
        /// Unlike the uint and int variants, this catches every exception, so an overflow also
        /// yields 0.
        /// </summary>
        public static UInt64 HexStringToULong(string str)
        {
            UInt64 val = 0;

            if (CommonResources.isAHexNumber(str))
            {
                try
                {
					str = str.Replace(".", "");
					str = str.Replace("0x", "");
					val = ulong.Parse(str, NumberStyles.HexNumber);
                }
                catch { }
            }
            return val;
        }

        /// <summary>
        /// Uppercase hex with no leading zeros: 255 gives "FF".
        /// </summary>
        public static string ULongToHexString(UInt64 value)
        {
            string str = null;
            try
            {
                str = value.ToString("X");
            }
            catch { }
            return str;
        }


        /// <summary>
        /// Negative values print as their 64-bit two's-complement pattern: -1 gives sixteen F
        /// digits.
        /// </summary>
        public static string SLongToHexString(Int64 value)
        {
            string str = null;
            try
            {
                str = value.ToString("X");
            }
            catch { }
            return str;
        }

        /// <summary>
        /// HexNumber reads the digits as a raw 32-bit pattern, so "FFFFFFFF" gives -1 and
        /// "80000000" gives int.MinValue. Overflow is not caught here.
        /// </summary>
        public static int HexStringToSInt(string str)
        {
            int val = 0;

            if (CommonResources.isAHexNumber(str))
            {
                try
                {
					str = str.Replace(".", "");
					str = str.Replace("0x", "");
					val = int.Parse(str, NumberStyles.HexNumber);
                }

                catch (FormatException) { }
            }
            return val;
        }

        /// <summary>
        /// The same reading for 64 bits: sixteen F digits give -1.
        /// </summary>
        public static Int64 HexStringToSLong(string str)
        {
            Int64 val = 0;

            if (CommonResources.isAHexNumber(str))
            {
                try
                {

					str = str.Replace(".", "");
					str = str.Replace("0x", "");
					val = long.Parse(str, NumberStyles.HexNumber);
                }
                catch (FormatException) { }
            }
            return val;
        }

        /// <summary>
        /// Turns hex pairs into bytes, then into text with the tool-type encoding: "414243" gives
        /// "ABC". There is no odd-length padding, so a trailing single digit is dropped: "4142A"
        /// gives "AB".
        /// </summary>
        public static string HexStr2OctetStr(string str)
        {
            if (CommonResources.isAHexNumber(str) == false) 
                return null;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Text.StringBuilder sbPair = new System.Text.StringBuilder();

            System.Text.Encoding encoding;
            if (VersionInfo.ToolType == eToolType.SCM || VersionInfo.ToolType == eToolType.AMM)
            {
                encoding = System.Text.Encoding.ASCII;
            }
            else
            {
                encoding = System.Text.Encoding.Default;
            }

            System.Collections.ArrayList byteList = new System.Collections.ArrayList();

            try
            {
				str = str.Replace(".", "");
				str = str.Replace("0x", "");

				for (int i = 0; i < str.Length; i++)
                {
                    sbPair.Append(str[i]);

                    if (sbPair.Length == 2)
                    {
                        byteList.Add((byte)HexStringToUInt(sbPair.ToString()));
                        sbPair = new System.Text.StringBuilder();
                    }

                }


                byte[] strBytes = new byte[byteList.Count];
                int j = 0;
                foreach (byte cc in byteList)
                {
                    strBytes[j++] = cc;
                }
                sb.Append(encoding.GetString(strBytes));

            }
            catch
            {
                return null;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends each character's code in hex without padding, so codes below 0x10 take one
        /// digit: "A\n" gives "41A". Convert.ToByte throws for codes above 255, and the catch then
        /// returns null. A null string also ends as null.
        /// </summary>
        public static string OctetStr2HexStr(string str)
        {

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            try
            {
                for (int i = 0; i < str.Length; i++)
                {
                    sb.Append(Convert.ToByte(str[i]).ToString("X"));
                }
            }
            catch 
            {
                sb = null;
            }
            return sb != null ? sb.ToString() : null;
        }

        #region IP Calculations

		/// <summary>
		/// Reverses the order of the byte pairs. Example: "C0A80001" becomes "C0.A8.00.01", then
		/// "01.00.A8.C0".
		/// </summary>
		public static string msbToLsbDotNotation(string hexValue)
        {

            //hex value is BIG ENDIAN 
            //  convert it to LITTLE ENDIAN then do calculation
            string orgHexStr;
            string[] orgHexStrArr;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();




            // Get hex value
            orgHexStr = HexStringToHexStringDotNotation(hexValue);

            orgHexStrArr = orgHexStr.Split('.');

            // convert it little endian
            for (int i = orgHexStrArr.Length - 1; i >= 0; i--)
            {
                if (i < orgHexStrArr.Length - 1)
                    sb.Append(".");

                // Each group has two characters because HexStringToHexStringDotNotation padded
                // odd-length input with a leading zero.
                sb.Append(orgHexStrArr[i][0]);
                sb.Append(orgHexStrArr[i][1]);

            }

			return sb.ToString();
		}//msbToLsbDotNotation

        public static string HexStrDotNotationToUlongStrIPAdress(string hexStrDotNotation)
        {
            string littleEndianHexStr = msbToLsbDotNotation(hexStrDotNotation);
            return HexStringToULong(littleEndianHexStr).ToString();
        }

		/// <summary>
		/// Removes existing dots, pads odd lengths with one leading zero and puts a dot between
		/// character pairs. Example: "A.BC" becomes "ABC", then "0ABC", then "0A.BC".
		/// </summary>
		public static string HexStringToHexStringDotNotation(string str)
		{
			string tmp = String.Empty;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			System.Text.StringBuilder hexStringDotNotation = new System.Text.StringBuilder();

			try
			{
				tmp = str.Replace(".", "");

				/* Pad with leading 0 if length is odd */
				if (tmp.Length % 2 != 0) sb.Append("0");

				sb.Append(tmp);


				for (int i = 0; i < sb.Length; i++)
				{

					if (i > 0) hexStringDotNotation.Append(".");
					hexStringDotNotation.Append(sb[i]);
					// Consumes the pair's second character by advancing i inside the loop body.
					if (i + 1 < sb.Length) hexStringDotNotation.Append(sb[++i]);

				}
			}
			catch (FormatException)
			{
			}
			return hexStringDotNotation.ToString();
		}

        #endregion IP Calculations
        #region Search in byte array

        /// <summary>
        /// Tries each start from begin up to the last position where the whole pattern still fits
        /// and returns the first full match, or -1. Example: searching {1,2,3,2,3} for {2,3} from
        /// index 2 checks index 2, fails, and matches at 3. An empty pattern matches at begin.
        /// </summary>
        public static int IndexOf(byte[] arrayToSearchThrough, byte[] patternToFind, int begin)
        {
            if (patternToFind.Length > arrayToSearchThrough.Length)
                return -1;
            for (int i = begin; i <= arrayToSearchThrough.Length - patternToFind.Length; i++)
            {
                bool found = true;
                for (int j = 0; j < patternToFind.Length; j++)
                {
                    if (arrayToSearchThrough[i + j] != patternToFind[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion


		public static string MACAddress(string IP)
		{
			return CommonResources.MACAddress(IP, true);
		}
		
		public static uint IpStringToUint(string IP)
		{
			string[] ipParts = IP.Split('.');
			if (ipParts.Length == 4)
			{
				uint ip0 = uint.Parse(ipParts[0]);
				uint ip1 = uint.Parse(ipParts[1]);
				uint ip2 = uint.Parse(ipParts[2]);
				uint ip3 = uint.Parse(ipParts[3]);
				return (ip3 * 256 * 256 * 256) + (ip2 * 256 * 256) + (ip1 * 256) + ip0;
			}
			return 0;
		}
    }






}
