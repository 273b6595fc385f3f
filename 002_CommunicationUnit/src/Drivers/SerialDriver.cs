using System;
using System.Linq;
using System.IO.Ports;
using System.Text;
using System.Collections.Generic;

namespace CommunicationUnit.Drivers
{
	/// <summary>
	/// Serial port driver
	/// </summary>
	
	internal class SerialDriver: IDriver
	{
		private enum PortState
		{
			Opened,
			Closed
		}
	
		private SerialPort port;
		private int readTimeout;
		private int refreshInterval;
		private PortState state = PortState.Closed;

		/// <summary>
		/// Opens the port once; a second Init while open returns a failed result instead of
		/// throwing. Errors from port.Open propagate and leave the state Closed.
		/// </summary>
		public DriverOperationResult Init()
		{
			if (state == PortState.Closed)
			{
				port.Open();
				state = PortState.Opened;
				return new DriverOperationResult(true);
			}
			
			return new DriverOperationResult(false)
			{
				Message = "Already connected"
			};
		}
		
		public void DeInit()
		{
			if (state == PortState.Opened)
			{
				state = PortState.Closed;
				port.Close();
			}
		}
		
		/// <summary>
		/// Initializes new instance of SerialDriber
		/// </summary>
		/// <param name='portName'>
		/// Port name 
		/// </param>
		/// <param name='baudRate'>
		/// Baud rate
		/// </param>
		public SerialDriver(string portName, int baudRate, int readTimeout, int refreshInterval, string parity)
		{
			// parity must be a Parity member name such as "None" or "Even"; an unknown name makes
			// Enum.Parse throw ArgumentException.
			var parityValue = (Parity)Enum.Parse(typeof(Parity), parity);

			port = new SerialPort(portName);
			port.BaudRate = baudRate;
			port.ReadTimeout = readTimeout;
			port.ReadBufferSize = 1024;
			port.WriteBufferSize = 512;
			port.StopBits = StopBits.One;
			port.Parity = parityValue;
			port.RtsEnable = true;
			port.DtrEnable = true;
			port.Handshake = Handshake.None;
			this.readTimeout = readTimeout;
			this.refreshInterval = refreshInterval;
		}

		/// <summary>
		/// Sends the specified message.
		/// </summary>
		/// <param name='message'>
		/// Message.
		/// </param>
		public void Send(string message)
		{
			if (state != PortState.Opened)
			{
				throw new Exceptions.DriverUninitializedException();
			}
			
			port.Write(message);
			Logger.Log.DebugFormat("CU -> Serial # {0}", message);
		}
		
		/// <summary>
		/// Receive message
		/// </summary>
		/// <returns>received message</returns>
		public string Receive()
		{
			if (state != PortState.Opened)
			{
				throw new Exceptions.DriverUninitializedException();
			}
			
			//читаем ответ побайтово, пока не встретим таймаут
			bool firstTime = true;
			var sb = new StringBuilder();
			const int TryCount = 5;
			int currentTry = 0;
			while (currentTry < TryCount)
			{
				if (!firstTime && currentTry != 0)
				{
					Logger.Log.DebugFormat("Serial driver # Try {0}", currentTry);
				}
				
				try
				{
					// The high bit is dropped (byte % 128) so the result is always 7-bit ASCII.
					var str = Encoding.ASCII.GetString(new byte[]{(byte)(port.ReadByte()%128)});
					sb.Append(str);
				}
				catch (TimeoutException)
				{
					if (firstTime)
					{
						throw;
					}
					
					++currentTry;
					continue;
				}
				catch (System.IO.IOException)
				{
					break;
				}
				
				if (firstTime)
				{
					firstTime = false;
					port.ReadTimeout = refreshInterval;
					Logger.Log.DebugFormat("Serial driver # Reading started");
				}
				currentTry = 0;
			}
			// The long timeout is restored for the next call. If the first read is rethrown it is
			// never switched, so nothing is lost on that path.
			port.ReadTimeout = readTimeout;

			return sb.ToString();
		}

		/// <summary>
		/// Gets or sets read timeout for receive operations
		/// </summary>
		public int ReadTimeout
		{
			get
			{
				return readTimeout;
			}
			
			// Changes the timeout used for the first byte of each read.
			set
			{
				readTimeout = value;
				port.ReadTimeout = value;
			}
		}
		
		/// <summary>
		/// Receive data until it contains entry.
		/// </summary>
		/// <param name='entries'>
		/// Entries one of which received data must contain
		/// </param>
		public string ReceiveUntilContains(string[] entries, out int index)
		{
			if (state != PortState.Opened)
			{
				throw new Exceptions.DriverUninitializedException();
			}
			
			var bytes = new List<byte>();
			IEnumerable<int> indexes;
			do
			{
				// Unlike Receive, the bytes here are not masked to 7 bits, and a timeout from
				// ReadByte propagates to the caller. The whole buffer is decoded again after every
				// byte.
				bytes.Add((byte)port.ReadByte());
				
				var currentData = new string(Encoding.ASCII.GetChars(bytes.ToArray()));
				indexes = entries.Select((entry, ind) =>
				                         {
				                         	if (currentData.Contains(entry))
				                         	{
				                         		return (int?)ind;
				                         	}
				                         	return null;
				                         })
					.Where(ind => ind.HasValue)
					.Select(ind => ind.Value);
			} while (indexes.Count() <= 0);
			
			index  = indexes.ElementAt(0);
			return new string(Encoding.ASCII.GetChars(bytes.ToArray()));
		}
	
		/// <summary>
		/// Reveive specified length message
		/// </summary>
		/// <param name='length'>
		/// Message length
		/// </param>
		/// <returns>
		/// Received message
		/// </returns>
		public string Receive(int length)
		{	
			if (state != PortState.Opened)
			{
				throw new Exceptions.DriverUninitializedException();
			}

			// ReceivedBytesThreshold only affects the DataReceived event and does not change how
			// ReadByte below waits.
			try
			{
				port.ReceivedBytesThreshold = length;
			}
			catch (NotImplementedException)
			{
				// Mono does not implement this setter; as said above, the reading below does not need it.
			}
			
			var answer = new byte[length];
			int i;
			for (i = 0; i < length; i++)
			{
				try
				{
					answer[i] = (byte)port.ReadByte();
				}
				catch (System.IO.IOException)
				{
					// On an IOException reading stops, and only the bytes read so far are
					// returned.
					break;
				}
			}
			Array.Resize(ref answer, i);

			var asciiBytes = answer.Select(bt => (byte)(bt % 128)).ToArray();
			
			if (answer.Length > 0)
			{
				Logger.Log.DebugFormat("Serial Driver: Original bytes: {0}", BitConverter.ToString(answer));
				Logger.Log.DebugFormat("Serial Driver: Bytes: {0}", BitConverter.ToString(asciiBytes));
			}
			
			return new string(Encoding.ASCII.GetChars(asciiBytes));
		}

		/// <summary>
		/// Gets if is connected
		/// </summary>
		public bool Connected 
		{ 
			get
			{
				return state == PortState.Opened;
			}
		}
		
		public int ReadInterval
		{
			get 
			{
				return refreshInterval;
			}
			
			set 
			{
				refreshInterval = value;
			}
		}
		
		//Событие которое генерируетя при обрыве асинхронного подключения
		public event ConnectionLostHandler ConnectionLost;
	}
}
