/*
 * Holds the settings for one serial modem connection: port name, baud rate, parity, data bits,
 * stop bits, handshake and the number to dial. SerialConnector reads the port settings when it
 * builds its SerialPort and reads DialNumber when it composes the dial command. Each property only
 * reads or writes its backing field, with no checks.
 */
using System.IO.Ports;


namespace SerialTemplate
{
    public class ComStructure
    {
        string portName;
        int baudRate;
        Parity parity;
        int dataBits;
        StopBits stopBits;
        Handshake handshake;
        string dialNumber;

        public string PortName
        {
            get {return portName;} 
            set {portName = value;}
        }
        public int BaudRate
        {
            get {return baudRate;} 
            set {baudRate = value;}
        }
        public Parity Parity
        {
            get {return parity;} 
            set {parity = value;}
        }
        public int DataBits
        {
            get {return dataBits;} 
            set {dataBits = value;}
        }
        public StopBits StopBits
        {
            get {return stopBits;} 
            set {stopBits = value;}
        }
        public Handshake Handshake
        {
            get { return handshake; }
            set { handshake = value; }
        }
        public string DialNumber
        {
            get { return dialNumber; }
            set { dialNumber = value; }
        }

    }
}
