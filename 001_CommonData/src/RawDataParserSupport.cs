/*
 * Loads two kinds of configuration input. DeliverySheet.ReadFile reads a CSV file line by line,
 * takes column positions from a header row when one names the server column, and appends one
 * DeliverysheetData per data line to Rows. MethodDictionary.readGenerationMethods parses an XML
 * map in the program folder into GenerationMethod entries keyed by method name, with flags set
 * from the product tags of each. UserMethodData is a value holder with copy helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CommonData;
using Parser;

namespace CommonData
{
	public class DeliverysheetData
	{
		public string ServerId = "";
		public string User = "";
		public string Password = "";
		public string CallingId = "";
        public string Comment = "";
	}

	public class DeliverySheet
	{
		/// <summary>
		/// Header texts ReadFile looks for; "Server_ID" is also accepted for the server column.
		/// </summary>
		public const string ServerID = "Server-ID";
		public const string UserName = "User_Name";
		public const string UserPasswort = "User_Passwort";
		public const string CallingID = "Calling-ID";
        public const string Comment = "Comment";


		public bool ReadFile(string FilePathAndName)
		{
			StreamReader sr = null;
			string[] Parts;
			int RowCount = 0;
			string CSVLine;
			bool result = true;

			//Define columns
			int iServerId = 14;
			// Positions used when the first line has no recognised server header; -1 leaves
			// calling ID and comment empty in that case.
			int iUserName = 20;
			int iUserPasswort = 21;
			int iCallingID = -1;
            int iComment = -1;

			try
			{
				sr = new StreamReader(FilePathAndName, Encoding.Default);

				// ValidFile is reset on every line and only set while scanning the first one, so
				// just a recognised header row is skipped; every other line, including a
				// header-less first line, is read as data.
				while (sr.Peek() >= 0)
				{
					Boolean ValidFile = false;
					CSVLine = sr.ReadLine();
					RowCount += 1;
					Parts = CSV.getCSVParts(CSVLine);
					if (RowCount == 1)
					{

						for (int i = 0; i < Parts.Length; i++)
						{
							string val = Parts[i];

							if ((val == DeliverySheet.ServerID || val == "Server_ID"))
							{
								ValidFile = true;
								iServerId = i;
							}
							else if (val == DeliverySheet.UserName)
							{
								iUserName = i;
							}
							else if (val == DeliverySheet.UserPasswort)
							{
								iUserPasswort = i;
							}
							else if (val == DeliverySheet.CallingID)
							{
								iCallingID = i;
							}
                            else if (val == DeliverySheet.Comment)
                            {
                                iComment = i;
                            }
						}
						if (ValidFile)
						{
							// Once the server column is found, the user and password headers must
							// sit at their recorded positions, so a header with Server-ID but no
							// User_Name or User_Passwort makes the method return false.
							if ((Parts[iServerId] != DeliverySheet.ServerID && Parts[iServerId] != "Server_ID") ||
								iUserName >= Parts.Length || Parts[iUserName] != DeliverySheet.UserName ||
								iUserPasswort >= Parts.Length || Parts[iUserPasswort] != DeliverySheet.UserPasswort)
							{
								return false;
							}
						}
					}
					if (ValidFile == false)
					{
						// A field is filled only when its column exists in this line, and the line
						// is kept when at least one field is filled; dashes are removed from
						// server IDs, e.g. "1-2-3" becomes "123".
						DeliverysheetData entry = new DeliverysheetData();
						Boolean Found = false;

						if (iServerId >= 0 && Parts.Length > iServerId)
						{
							entry.ServerId = Parts[iServerId].Replace("-", "");
							Found = true;
						}
						if (iUserName >= 0 && Parts.Length > iUserName)
						{
							entry.User = Parts[iUserName];
							Found = true;
						}
						if (iUserPasswort >= 0 && Parts.Length > iUserPasswort)
						{
							entry.Password = Parts[iUserPasswort];
							Found = true;
						}

						if (iCallingID >= 0 && Parts.Length > iCallingID)
						{
							entry.CallingId = Parts[iCallingID];
							Found = true;
						}

                        if (iComment >= 0 && Parts.Length > iComment)
                        {
                            entry.Comment = Parts[iComment];
                            Found = true;
                        }


						if (Found)
						{
							Rows.Add(entry);
						}
					}
				}
			}
			catch
			{
				// Any exception while opening or reading ends the scan, keeps rows already added,
				// and shows a warning in German or English according to
				// CommonResources.CurrentLanguageID.
				result = false;
				if (CommonResources.CurrentLanguageID == "DE")
				{
					MessageBox.Show(new Form() { TopMost = true }, "Fehler:\r\n\r\nDie Datei konnte nicht geöffnet werden!",
						VersionInfo.Name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					MessageBox.Show(new Form() { TopMost = true }, "Error:\r\n\r\nCould not open the file!",
						VersionInfo.Name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			if (sr != null)
				sr.Close();

			return result;
		}

		/// <summary>
		/// Never cleared here, so a second ReadFile call appends to the rows of the first.
		/// </summary>
		public List<DeliverysheetData> Rows = new List<DeliverysheetData>();
	}

    public class UserMethodData
    {
        public string UserMethod = "";
        public string PassMethod = "";
        public uint UserLen = 12;
        public uint PassLen = 12;
        public string Password = "";

        public UserMethodData()
        { }

        public UserMethodData(string um, uint ul, string pm, uint pl, string pw)
        {
            this.UserMethod = um;
            this.PassMethod = pm;
            this.UserLen = ul;
            this.PassLen = pl;
            this.Password = pw;
        }


        /// <summary>
        /// Copy returns a new instance and CopyFrom overwrites this one; both move all five fields,
        /// and as strings and uints are immutable, the two objects share no mutable state.
        /// </summary>
        public UserMethodData Copy()
        {
            UserMethodData rc = new UserMethodData();

            rc.UserMethod = this.UserMethod;
            rc.PassMethod = this.PassMethod;
            rc.UserLen = this.UserLen;
            rc.PassLen = this.PassLen;
            rc.Password = this.Password;

            return rc;
        }

        public void CopyFrom(UserMethodData input)
        {
            this.UserMethod = input.UserMethod;
            this.PassMethod = input.PassMethod;
            this.UserLen = input.UserLen;
            this.PassLen = input.PassLen;
            this.Password = input.Password;
        }
    }

    public class GenerationMethod
    {
        public string methodname = "";
        public string friendly = "";

        public bool DC_GPRS;
        public bool GPRS;
        public bool PLC;
        public bool LANDSL;
    }

    public class MethodDictionary
    {
        public string MapName = "";
        public string MapVersion = "";

        public Dictionary<string, GenerationMethod> Methods = new Dictionary<string, GenerationMethod>();

        /// <summary>
        /// Nothing here catches, so a missing map or malformed XML throws out of this method.
        /// Methods is cleared before filling, so a repeat call replaces earlier entries; a Method
        /// without a methodname attribute or with a repeated name throws.
        /// </summary>
        public void readGenerationMethods()
        {
            String fname = "KundenAustauschMapMUC.xml";

            string exepath = AppDomain.CurrentDomain.BaseDirectory;

            XmlTextReader reader = new XmlTextReader(System.IO.Path.Combine(exepath, fname));
            // With no resolver, external resources named in the document are not fetched.
            reader.XmlResolver = null;

            String mapXml = "";
            // Each pass appends the outer XML of the next node, and the joined string is parsed as
            // one document below.
            while (reader.Read())
            {
                mapXml += reader.ReadOuterXml();
            }
            reader.Close();

            XmlDocument mapDoc = new XmlDocument();
            mapDoc.XmlResolver = null;
            mapDoc.LoadXml(mapXml);

            XmlNodeList mapelements = mapDoc.GetElementsByTagName("UserMapping");
            if (mapelements.Count > 0)
            {
                // Name and version come from the first and second attributes of the first
                // UserMapping element, by position rather than attribute name.
                this.MapName = mapelements[0].Attributes[0].Value.ToString();
                this.MapVersion = mapelements[0].Attributes[1].Value.ToString();
            }


            XmlNodeList methodElements = mapDoc.GetElementsByTagName("Method");

            this.Methods.Clear();
            foreach (XmlNode methodNode in methodElements)
            {
                GenerationMethod method = new GenerationMethod();

                method.methodname = methodNode.Attributes["methodname"].Value.ToString();

                foreach (XmlNode child in methodNode.ChildNodes)
                {

                    if (child.Name == "friendly")
                    {
                        method.friendly = child.InnerText;
                    }
                    else if (child.Name == "ValidProducts")
                    {
                        foreach (XmlNode product in child.ChildNodes)
                        {
                            if (product.Name == "Product")
                            {
                                switch (product.InnerText)
                                {
                                    // "ALL" sets every flag; unknown texts are ignored, and flags
                                    // set by earlier Product tags stay set.
                                    case "ALL":
                                        method.DC_GPRS = true;
                                        method.GPRS = true;
                                        method.PLC = true;
                                        method.LANDSL = true;
                                        break;
                                    case "MUC-DC":
                                        method.DC_GPRS = true;
                                        break;
                                    case "MUC-GPRS":
                                        method.GPRS = true;
                                        break;
                                    case "MUC-PLC":
                                        method.PLC = true;
                                        break;
                                    case "MUC-DSL":
                                        method.LANDSL = true;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }

                }

                this.Methods.Add(method.methodname, method);
            }
        }
    }
}
