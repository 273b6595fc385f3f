/*
 * Settings holder: the start–end range spans all of uint, and every flag defaults to true.
 */
namespace CommonData
{
	public class LogOptions
	{
		public uint start = 0;
        public uint end = uint.MaxValue;

        public bool PeerAdress = true;
        public bool CellId = true;
        public bool Lac = true;
        public bool Csq = true;
        public bool ProviderId = true;

		public eTimeOption TimeOption = eTimeOption.INTERVAL;
	}
}
