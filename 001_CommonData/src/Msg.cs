/*
 * A general message record passed between message nodes. It holds routing fields (source and
 * destination address, port), a command, and loosely typed payload slots whose meaning depends on
 * the command: objects, flags, ints, longs, strings and byte blocks. Each constructor fills only a
 * few fields, and the rest keep their initial values.
 */
using System;
using System.Threading;

namespace CommonData
{
    public class Msg
    {
        // Object Nodes
        public string JobId;
        public object wizard = null;
        public object stationPoint = null;
        public object userCtrlPage = null;
        

        // Addressing
        public string DestinationAddr = "";
        public string SourceAddr = "";
        public int Port = 0;

        // Command
        public eCommandID CommandID = eCommandID.Cmd_Ping;
        /// <summary>
        /// The constructors that take a command copy it here as well. The other constructors leave
        /// both command fields at Cmd_Ping.
        /// </summary>
        public eCommandID CommandID_Master = eCommandID.Cmd_Ping;

        // Data
        public int SendDelay = 0;
        public string IP = "";
        public object obj = null;
        public object obj1 = null;
        public object obj2 = null;
        public object obj3 = null;
        public object obj4 = null;

        public eReadSource source;
        public IDeviceJob deviceJob = null;
        public IMsgJob msgJob = null;

        public object updateHandler = null;
        public object msgCreater = null;

        /// <summary>
        /// A wait handle carried with the message; nothing in this class creates or signals it.
        /// </summary>
        public EventWaitHandle eventHandle = null;

        public bool bData = false;
        public bool bData1 = false;
        public bool bData2 = false;
        public bool bData3 = false;
        public bool bData4 = false;

        public int iData = 0;
        public int iData1 = 0;
        public int iData2 = 0;
        public int iData3 = 0;
        public int iData4 = 0;
        public int iData5 = 0;

        public long lData = 0;
        public long lData1 = 0;
        public long lData2 = 0;
        public long lData3 = 0;
        public long lData4 = 0;
        public long lData5 = 0;

        public byte[] dataBlock = null;
        public System.Collections.ArrayList dataBlocks = null;

       
        public byte seq;


        // Debug + Statistics
        public string debug_trace = "";

        /// <summary>
        /// Set when the object is constructed, not when it is sent.
        /// </summary>
        public DateTime jobStartTime = DateTime.Now;

        public string jobTitle = "";

        public string sData = "";
        public string sData1 = "";
        public string sData2 = "";
        public string sData3 = "";
        public string sData4 = "";
        public string sData5 = "";
        public int SMLInternMsgDelay = -1;

		

        public Msg()
        {
        }
        public Msg(eCommandID _cmd)
        {
            CommandID = _cmd;
            CommandID_Master = CommandID;
        }
        public Msg(eCommandID _cmd,object _obj)
        {
            CommandID = _cmd;
            CommandID_Master = CommandID;
            obj = _obj;
        }
        /// <summary>
        /// Leaves both command fields at Cmd_Ping and the unnumbered iData at 0.
        /// </summary>
        public Msg(int _iData1, int _iData2,int _iData3, int _iData4, int _iData5, byte[] _dataBlock)
        {
            this.iData1 = _iData1;
            this.iData2 = _iData2;
            this.iData3 = _iData3;
            this.iData4 = _iData4;
            this.iData5 = _iData5;
            this.dataBlock = _dataBlock;
        }

        public Msg(string _sData,int _iData1, int _iData2)
        {
            this.sData = _sData;
            this.iData1 = _iData1;
            this.iData2 = _iData2;
        }

        /// <summary>
        /// Uses the current culture's long time pattern.
        /// </summary>
        public string jobStartTimeToString()
        {
            return jobStartTime.ToLongTimeString();
        }


        /// <summary>
        /// Cmd_CheckFiles prints only the command; every other command adds
        /// "source-&gt;destination".
        /// </summary>
        public override string ToString()
        {
            string retVal;
            switch (this.CommandID)
            {
                case eCommandID.Cmd_CheckFiles:
                    retVal = "cmd=" + CommandID.ToString();
                    break;

                default:
                    retVal = "cmd=" + CommandID.ToString()
                        + " : " + SourceAddr + "->" + DestinationAddr;
                    break;
            }
            return retVal;

        }

    }
}
