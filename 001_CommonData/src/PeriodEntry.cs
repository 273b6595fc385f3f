/*
 * Represents one measured value as an integer mantissa and a decimal exponent, both kept as
 * strings, plus a unit code that a static table turns into a symbol. The constructors split a
 * decimal or text number into those parts, and getDecimalValue joins them back, so the number is
 * Value times ten to the power Scaler. ProfileRow groups such entries in lists keyed by string,
 * and ProfileListResponses collects rows together with a note string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace CommonData
{
	public class LocalTimeStamp
	{
		public uint Type;
		public uint Value;
		public int LocOffset;
		public int SeaOffset;
	}

	public class PeriodEntry
	{

		/// <summary>
		/// Shared by all instances and filled once by the static constructor; keys are decimal code
		/// strings, so a lookup must use "30", not "030".
		/// </summary>
		public static Dictionary<string, string> UnitVal_PlainText = new Dictionary<string, string>();

		static PeriodEntry()
		{
			// unit codes according to IEC 62056-6-2
			UnitVal_PlainText.Add("1", "a");
			UnitVal_PlainText.Add("2", "mo");
			UnitVal_PlainText.Add("3", "wk");
			UnitVal_PlainText.Add("4", "d");
			UnitVal_PlainText.Add("5", "h");
			UnitVal_PlainText.Add("6", "min.");
			UnitVal_PlainText.Add("7", "s");
			UnitVal_PlainText.Add("8", "°");
			UnitVal_PlainText.Add("9", "°C");
			UnitVal_PlainText.Add("10", "currency");
			UnitVal_PlainText.Add("11", "m");
			UnitVal_PlainText.Add("12", "m/s");
			UnitVal_PlainText.Add("13", "m³");
			UnitVal_PlainText.Add("14", "m³");
			UnitVal_PlainText.Add("15", "m³/h");
			UnitVal_PlainText.Add("16", "m³/h");
			UnitVal_PlainText.Add("17", "m³/d");
			UnitVal_PlainText.Add("18", "m³/d");
			UnitVal_PlainText.Add("19", "l");
			UnitVal_PlainText.Add("20", "kg");
			UnitVal_PlainText.Add("21", "N");
			UnitVal_PlainText.Add("22", "Nm");
			UnitVal_PlainText.Add("23", "Pa");
			UnitVal_PlainText.Add("24", "bar");
			UnitVal_PlainText.Add("25", "J");
			UnitVal_PlainText.Add("26", "J/h");
			UnitVal_PlainText.Add("27", "W");
			UnitVal_PlainText.Add("28", "VA");
			UnitVal_PlainText.Add("29", "var");
			UnitVal_PlainText.Add("30", "Wh");
			UnitVal_PlainText.Add("31", "VAh");
			UnitVal_PlainText.Add("32", "varh");
			UnitVal_PlainText.Add("33", "A");
			UnitVal_PlainText.Add("34", "C");
			UnitVal_PlainText.Add("35", "V");
			UnitVal_PlainText.Add("36", "V/m");
			UnitVal_PlainText.Add("37", "F");
            UnitVal_PlainText.Add("38", "Ω");
			UnitVal_PlainText.Add("39", "Ωm²/m");
			UnitVal_PlainText.Add("40", "Wb");
			UnitVal_PlainText.Add("41", "T");
			UnitVal_PlainText.Add("42", "A/m");
			UnitVal_PlainText.Add("43", "H");
			UnitVal_PlainText.Add("44", "Hz");
			UnitVal_PlainText.Add("45", "1/(Wh)");
			UnitVal_PlainText.Add("46", "1/(varh)");
			UnitVal_PlainText.Add("47", "1/(VAh)");
			UnitVal_PlainText.Add("48", "V²h");
			UnitVal_PlainText.Add("49", "A²h");
			UnitVal_PlainText.Add("50", "kg/s");
			UnitVal_PlainText.Add("51", "S, mho");
			UnitVal_PlainText.Add("52", "K");
			UnitVal_PlainText.Add("53", "1/(V²h)");
			UnitVal_PlainText.Add("54", "1/(A²h)");
			UnitVal_PlainText.Add("55", "1/m³");
			UnitVal_PlainText.Add("56", "%");
			UnitVal_PlainText.Add("57", "Ah");
			UnitVal_PlainText.Add("60", "Wh/m³");
			UnitVal_PlainText.Add("61", "J/m³");
			UnitVal_PlainText.Add("62", "Mol %");
			UnitVal_PlainText.Add("63", "g/m³");
			UnitVal_PlainText.Add("64", "Pa s");

			// Every code from 65 to 253 maps to the same text; 58 and 59 are never added, so
			// UnitVal returns them unchanged.
			for (int i = 65; i <= 253; i++)
			{
				UnitVal_PlainText.Add(i.ToString(), "reserved");
			}

			UnitVal_PlainText.Add("254", "other");
			UnitVal_PlainText.Add("255", "count");
		}

		public LocalTimeStamp LocTimeStamp = null;

		public string ObjName = "";
		
		string unitVal = "";
		/// <summary>
		/// Reading maps the stored code through UnitVal_PlainText and falls back to the raw text
		/// when it is not a key, e.g. "30" reads as "Wh" while "abc" stays "abc"; writing stores
		/// the raw code.
		/// </summary>
		public string UnitVal
		{
			get{ 
				if (unitVal == null)
					unitVal = "";
				string rc;
				if (UnitVal_PlainText.TryGetValue(unitVal, out rc))
					return rc;
				else
					return unitVal;
			}
			set { unitVal = value; }
		}
		/// <summary>
		/// Gives the stored code untranslated, so after UnitVal = "30" this returns "30"; null
		/// becomes an empty string first.
		/// </summary>
		public string UnitAsNumber
		{
			get
			{
				if (unitVal == null)
					unitVal = "";
				return unitVal;
			}
		}
		
		public string Scaler = "";
		public string Value = "";
		
		public string ValueType = "";

		public string status = "";

		public string valueSignature = "";

        public PeriodEntry()
        { }

		/// <summary>
		/// The decimal becomes text with the current culture's separator, which init accepts either
		/// way; trailing zeros survive, so 1.50m yields Scaler "-2" and Value "150".
		/// </summary>
		public PeriodEntry(decimal value, string objName, string unitVal, string valueType)
        {
			init(value.ToString(), objName, unitVal, valueType);
		}

		public PeriodEntry(string value, string objName, string unitVal, string valueType)
		{
			init(value, objName, unitVal, valueType);
		}

		/// <summary>
		/// Normalises both '.' and ',' to ',' and counts the fraction digits to get a negative
		/// scaler, e.g. "12.345" gives Scaler "-3" and Value "12345", while "7" gives Scaler "0"
		/// and Value "7". Only an input with exactly one separator gets a non-zero scaler.
		/// </summary>
		private void init(string value, string objName, string unitVal, string valueType)
		{
			string locval = value.Replace(".",",");
			string[] parts = locval.Split(new char[] { ',' });
			int iScaler = 0; 
			if (parts.Length == 2)
			{
				iScaler = -parts[1].Length;
			}

			// A private format with ',' as separator makes the parse independent of the current
			// culture, matching the normalisation above.
			System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
			nfi.NumberDecimalSeparator = ",";

			decimal dval = Convert.ToDecimal(locval,nfi);
			// Shifts to an integer, e.g. 12.345 becomes 12345; the cast truncates.
			long ival = (long)(dval * (decimal)Math.Pow(10, -iScaler));

			this.ObjName = objName;
			this.Scaler = iScaler.ToString();
			this.UnitVal = unitVal;
			this.Value = ival.ToString();
			this.ValueType = valueType;
		}

		/// <summary>
		/// Reverses init, e.g. Value "12345" with Scaler "-3" gives 12.345. An empty Scaler or
		/// Value yields 0, and a parse error is swallowed, also leaving 0.
		/// </summary>
		public decimal getDecimalValue()
		{
			int scalerVal = 0;
			decimal tval = 0;
			try
			{
				if (this.Scaler != null && this.Scaler.Length > 0)
				{
					scalerVal = Convert.ToInt32(this.Scaler);
					if (this.Value != null && this.Value.Length > 0)
					{
						tval = Convert.ToDecimal(this.Value);
						tval = tval * (decimal)Math.Pow(10.0, scalerVal);
					}
				}
			}
			catch
			{}
			return tval;
		}

	}

	public class ProfileRow
	{
		public string ListSignature = "";
		public string listName = "";

		public string serverId = "";
		public string actSubType = "";
		public string actTime = "";
		public string regPeriod = "";
		public string path_Entry = "";
		public string valSubType = "";
		public string valTime = "";
		public string status = "";
		public string clientId = "";

		public string actSensSubType = "";
		public string actSensorTime = "";
		public string actGatewSubType = "";
		public string actGatewayTime = "";

		public Dictionary<string, List<PeriodEntry>> period_List = new Dictionary<string, List<PeriodEntry>>();
	}

	public class ProfileListResponses : List<ProfileRow>
	{
		public String Attention = "";
	}
}
