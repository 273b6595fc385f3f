/*
 * Plain option holders with no behaviour: Options carries run-time flags and settings, IptOptions
 * holds registration and push-channel flags, and OptStat holds counters.
 */
namespace SimSClient
{
    public class IptOptions
    {
        public bool register_pushtarget;
        public bool open_pushchannel;
        public bool useScrambledLogin = true;
        public string PT_Name = "";
    }

    public class Options
    {
        //Runtime Options 試験実行中に指示が書き換わるオプション
        public bool bConnectStatus;         //現在、試験サーバーに対して接続が確立されている状態になっている?
        public bool bLogInStatus;           //現在、試験サーバーに対して接続が確立されていて、かつログインが完了している状態になっているか？

        //WDT関係のオプション
        public bool Reconnect_onLoginError = true; // set this true, to reconnect in case of login error
        public bool StopWDT_after_X_times;
        public bool WDT_enabled = true;
        public int W_X;
        /// <summary>
        /// Each Options gets its own OptStat, whose counters start at zero.
        /// </summary>
        public OptStat status = new OptStat();

        //Data Sender 
        public int DataSendInterval = 1000;
        public bool DataSender;
        public string Data = "";
        public bool StopData_after_X_times;
        public int D_X;

        //Data Returner
        public bool DataReturner;
        public string NumToCall = "";
        public bool StopReturnData_after_X_times;
        public int DR_X;

        //CallStart
        public bool StartCScall;
    }

    public class OptStat
    {
        public int WDT_count;
        public int Data_count;

        public int DataReturn_count;
    }
}
