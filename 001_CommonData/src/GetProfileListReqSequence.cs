/*
 * Plain request holder: a string list, begin and end times defaulting to zero with choice codes of
 * 1, a raw-data flag and credentials.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace CommonData
{
	public class GetProfileListReqSequence
	{
		public List<string> object_List = new List<string>();

		public bool withRawdata = false;

		public ulong beginTime = 0;
		public ulong endTime = 0;
        public string serverId = "";

        public string username = "";
        public string password = "";

        public uint beginTimeChoice = 1;
        public uint endTimeChoice = 1;
	}
}
