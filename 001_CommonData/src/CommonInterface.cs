/*
 * Acts as a process-wide static relay between parts of the program that hold no reference to each
 * other: one side subscribes a handler through a static event, and the other calls the matching
 * static method or property, which forwards its arguments to the subscribed handlers on the
 * caller's own thread. Each delegate type is paired with one private static field holding the
 * combined handler list, a custom event whose add and remove lock on the class type, and one
 * forwarding member. The void members carry notifications, sniffer XML documents, message-center
 * objects and push-channel requests and responses; the bool properties ask a subscriber for
 * current state. The class keeps no state beyond the handler lists, so nothing is buffered: a call
 * made before anyone subscribes is dropped, and a query with no subscriber answers false.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
namespace CommonData
{
	/// <summary>
	/// All members are static, so an instance carries nothing, and every subscriber in the process
	/// shares the same handler lists.
	/// </summary>
	public class CommonInterface
	{
		/// <summary>
		/// These signatures serve both the events and the forwarding members below; the Is_
		/// delegates and IPTMasterClosedDelegate return bool so a subscriber can answer a query,
		/// while the rest return nothing.
		/// </summary>
		public delegate void DataSendNotifyDelegate();
		public delegate void DataReceiveNotifyDelegate();
		public delegate void OnRegisterSnifferReqMsgDelegate(XmlDocument xmlMsgDoc);
		public delegate void OnRegisterSnifferRespMsgDelegate(XmlDocument xmlMsgDoc);
		public delegate void OnRegisterMsgCenterOutcomeMsgDelegate(Object data);
		public delegate void OnRegisterMsgCenterIncomeMsgDelegate(Object data);
		public delegate void IPTMasterConnectedDelegate(bool connected);
		public delegate Boolean Is_IPTMasterConnectedDelegate();
		public delegate bool IPTMasterClosedDelegate();
		public delegate bool Is_IPTPushTargetRegisteredDelegate();
		public delegate bool Is_IPTPushTChannelOpenedDelegate();

		/// <summary>
		/// Open responses carry the channel number as a long, the same type that close responses
		/// and device close requests use for theirs.
		/// </summary>
		public delegate void IPTOnPushDataDelegate(string sDeviceName, Object data, int delay);
		public delegate void IPTPushChannelOpenRequestDelegate(string sDeviceName, string sPushTargetName);
		public delegate void IPTPushChannelCloseRequestDelegate(string sDeviceName);
		public delegate void IPTOnPushChannelOpenResponseDelegate(string sDeviceName, int response, int targetCount, int status, int dataSourceId, long channelNumber);
		public delegate void IPTOnPushChannelCloseResponseDelegate(string sDeviceName, int response, long pushChannelNumber);
		public delegate void IPTOnPushChannelDevCloseRequestDelegate(string sDeviceName, long pushChannelNumber);
		
		#region Private Data

		/// <summary>
		/// Each field holds the combined multicast delegate for one event and is null while no
		/// handler is subscribed, which is why every forwarding member checks for null before
		/// calling.
		/// </summary>
		private static DataSendNotifyDelegate	mOnDataSendNotifyHandler;	//数据发送处理
		private static DataReceiveNotifyDelegate	mOnDataReceiveNotifyHandler;	//数据接收处理
		private static OnRegisterSnifferReqMsgDelegate	mOnRegisterSnifferReqMsgHandler;	//Register outcome messages in Sniffer
		private static OnRegisterSnifferRespMsgDelegate mOnRegisterSnifferRespMsgHandler;	//Register income messages in Sniffer
		private static OnRegisterMsgCenterOutcomeMsgDelegate mOnRegisterMsgCenterOutcomeMsgHandler;	//Register outcome messages in message center
		private static OnRegisterMsgCenterIncomeMsgDelegate mOnRegisterMsgCenterIncomeMsgHandler;
		private static IPTMasterConnectedDelegate mOnIPTMasterConnectedHandler;
		private static Is_IPTMasterConnectedDelegate mOnIs_IPTMasterConnectedHandler;
		private static IPTMasterClosedDelegate mOnIPTMasterClosedHandler;
		private static Is_IPTPushTargetRegisteredDelegate mOnIs_IPTPushTargetRegisteredHandler;
		private static Is_IPTPushTChannelOpenedDelegate mOnIs_IPTPushTChannelOpenedHandler;
		private static IPTOnPushDataDelegate mOnIPTPushDataHandler;
		private static IPTPushChannelOpenRequestDelegate mOnIPTPushChannelOpenRequestHandler;
		private static IPTPushChannelCloseRequestDelegate mOnIPTPushChannelCloseRequestHandler;
		private static IPTOnPushChannelOpenResponseDelegate mOnIPTPushChannelOpenResponseHandler;
		private static IPTOnPushChannelCloseResponseDelegate mOnIPTPushChannelCloseResponseHandler;
		private static IPTOnPushChannelDevCloseRequestDelegate mOnIPTPushChannelDevCloseRequestHandler;
		
		#endregion

		#region Events
		
		/// <summary>
		/// Synchronized on a static accessor locks on the CommonInterface type object, so
		/// concurrent subscribes and unsubscribes from different threads cannot overwrite one
		/// another's change to the field; raising does not take that lock.
		/// </summary>
		public static event DataSendNotifyDelegate OnDataSendNotify
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{mOnDataSendNotifyHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{mOnDataSendNotifyHandler -= value;}
		}

		public static void DataSendNotify()
		{
			// Copying the field into a local makes the null check and the call use the same
			// delegate; delegates are immutable, so a remove on another thread after the check
			// replaces the field but not this copy.
			DataSendNotifyDelegate handler = mOnDataSendNotifyHandler;
			if(handler != null) handler();
		}

		public static event DataReceiveNotifyDelegate OnDataReceiveNotify
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{mOnDataReceiveNotifyHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{mOnDataReceiveNotifyHandler -= value;}
		}
		/// <summary>
		/// Handlers run synchronously in subscription order; if one throws, the exception reaches
		/// the caller and the handlers after it are not called.
		/// </summary>
		public static void DataReceiveNotify()
		{
			if(mOnDataReceiveNotifyHandler != null) mOnDataReceiveNotifyHandler();
		}

		public static event OnRegisterSnifferReqMsgDelegate delOnRegisterSnifferReqMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnRegisterSnifferReqMsgHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnRegisterSnifferReqMsgHandler -= value;}
		}

		/// <summary>
		/// The same XmlDocument instance goes to every subscribed handler, so a change one handler
		/// makes to it is seen by the handlers after it.
		/// </summary>
		public static void AppendSnifferReqMsgs(XmlDocument xmlMsgDoc)
		{
			if(mOnRegisterSnifferReqMsgHandler != null) mOnRegisterSnifferReqMsgHandler(xmlMsgDoc);
		}
		
		public static event OnRegisterSnifferRespMsgDelegate delOnRegisterSnifferRespMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnRegisterSnifferRespMsgHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnRegisterSnifferRespMsgHandler -= value;}
		}
		
		/// <summary>
		/// Response counterpart of AppendSnifferReqMsgs, feeding the handlers subscribed to
		/// delOnRegisterSnifferRespMsg.
		/// </summary>
		public static void AppendSnifferRespMsgs(XmlDocument xmlMsgDoc)
		{
			if(mOnRegisterSnifferRespMsgHandler != null) mOnRegisterSnifferRespMsgHandler(xmlMsgDoc);
		}
		
		public static event OnRegisterMsgCenterOutcomeMsgDelegate delOnRegisterMsgCenter_OutcomeMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnRegisterMsgCenterOutcomeMsgHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnRegisterMsgCenterOutcomeMsgHandler -= value;}
		}
		
		/// <summary>
		/// The payload is typed Object, so each subscriber must cast it to whatever type the caller
		/// passed; a mismatch fails inside the handler, not here.
		/// </summary>
		public static void AppendMsgCenterOutcomeMsgs(Object data)
		{
			if(mOnRegisterMsgCenterOutcomeMsgHandler != null) mOnRegisterMsgCenterOutcomeMsgHandler(data);
		}
		
		public static event OnRegisterMsgCenterIncomeMsgDelegate delOnRegisterMsgCenter_IncomeMsg
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnRegisterMsgCenterIncomeMsgHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnRegisterMsgCenterIncomeMsgHandler -= value;}
		}
		
		/// <summary>
		/// Incoming counterpart of AppendMsgCenterOutcomeMsgs, with the same untyped payload.
		/// </summary>
		public static void AppendMsgCenterIncomeMsgs(Object data)
		{
			if(mOnRegisterMsgCenterIncomeMsgHandler != null) mOnRegisterMsgCenterIncomeMsgHandler(data);
		}
		
		public static event IPTMasterConnectedDelegate OnIPTMasterConnected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTMasterConnectedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTMasterConnectedHandler -= value;}
		}
		
		/// <summary>
		/// Only notifies subscribers; the flag is not stored, so Is_IPTMasterConnected keeps asking
		/// its own subscriber instead of reporting the last value passed here.
		/// </summary>
		public static void IPTMasterConnected(bool connected)
		{
			if(mOnIPTMasterConnectedHandler != null) mOnIPTMasterConnectedHandler(connected);
		}
		
		public static event Is_IPTMasterConnectedDelegate On_Is_IPTMasterConnected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIs_IPTMasterConnectedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIs_IPTMasterConnectedHandler -= value;}
		}
		
		/// <summary>
		/// When several handlers are subscribed, invoking the multicast delegate runs them all but
		/// returns only the last one's result: with a handler returning true added first and one
		/// returning false added second, the property reads false.
		/// </summary>
		public static Boolean Is_IPTMasterConnected
		{
			get
			{
				if(mOnIs_IPTMasterConnectedHandler != null)
					return mOnIs_IPTMasterConnectedHandler();
				else
					return false;
			}
		}
		
		public static event IPTMasterClosedDelegate OnIPTMasterClosed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTMasterClosedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTMasterClosedHandler -= value;}
		}
		
		/// <summary>
		/// Reads through the OnIPTMasterClosed event, whose delegate returns bool, so this member
		/// is a query like the Is_ properties and answers false when nothing is subscribed.
		/// </summary>
		public static Boolean Is_IPTMasterClosed
		{
			get
			{
				if(mOnIPTMasterClosedHandler != null)
					return mOnIPTMasterClosedHandler();
				else
					return false;
			}
		}
		
		public static event Is_IPTPushTargetRegisteredDelegate On_Is_IPTPushTargetRegistered
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIs_IPTPushTargetRegisteredHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIs_IPTPushTargetRegisteredHandler -= value;}
		}
		
		/// <summary>
		/// Same pattern as Is_IPTMasterConnected: last subscriber's answer, or false with none.
		/// </summary>
		public static Boolean Is_IPTPushTargetRegistered
		{
			get
			{
				if(mOnIs_IPTPushTargetRegisteredHandler != null)
					return mOnIs_IPTPushTargetRegisteredHandler();
				else
					return false;
			}
		}
		
		public static event Is_IPTPushTChannelOpenedDelegate On_Is_IPTPushTChannelOpened
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIs_IPTPushTChannelOpenedHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIs_IPTPushTChannelOpenedHandler -= value;}
		}
		
		/// <summary>
		/// Backed by the On_Is_IPTPushTChannelOpened event; a subscriber must attach under that
		/// name, since it differs from this property's name.
		/// </summary>
		public static Boolean Is_IPTPushChannelOpened
		{
			get
			{
				if(mOnIs_IPTPushTChannelOpenedHandler != null)
					return mOnIs_IPTPushTChannelOpenedHandler();
				else
					return false;
			}
		}
		
		public static event IPTOnPushDataDelegate OnIPTPushData
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTPushDataHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTPushDataHandler -= value;}
		}
		
		/// <summary>
		/// Forwards device name, payload and delay unchanged; nothing here waits or schedules by
		/// delay, the value only reaches the handlers.
		/// </summary>
		public static void IPTPushData(string sDeviceName, Object data, int delay)
		{
			if(mOnIPTPushDataHandler != null) mOnIPTPushDataHandler(sDeviceName, data, delay);
		}
		
		public static event IPTPushChannelOpenRequestDelegate OnIPTPushChannelOpenRequest
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTPushChannelOpenRequestHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTPushChannelOpenRequestHandler -= value;}
		}
		
		/// <summary>
		/// The call returns nothing, and this class links it to IPTPushChannelOpenResponse in no
		/// way, so any answer arrives only as a separate call to that method.
		/// </summary>
		public static void IPTPushChannelOpenRequest(string sDeviceName, string sPushTargetName)
		{
			if(mOnIPTPushChannelOpenRequestHandler != null) mOnIPTPushChannelOpenRequestHandler(sDeviceName, sPushTargetName);
		}
		
		public static event IPTPushChannelCloseRequestDelegate OnIPTPushChannelCloseRequest
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTPushChannelCloseRequestHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTPushChannelCloseRequestHandler -= value;}
		}
		
		/// <summary>
		/// Only the device name is passed; no channel number is given for this request.
		/// </summary>
		public static void IPTPushChannelCloseRequest(string sDeviceName)
		{
			if(mOnIPTPushChannelCloseRequestHandler != null) mOnIPTPushChannelCloseRequestHandler(sDeviceName);
		}
		
		public static event IPTOnPushChannelOpenResponseDelegate OnIPTPushChannelOpenResponse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTPushChannelOpenResponseHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTPushChannelOpenResponseHandler -= value;}
		}
		
		/// <summary>
		/// All six values pass through as given; response and status codes are not checked and the
		/// channel number is not kept.
		/// </summary>
		public static void IPTPushChannelOpenResponse(string sDeviceName, int response, int targetCount, int status, int dataSourceId, long channelNumber)
		{
			if(mOnIPTPushChannelOpenResponseHandler != null) mOnIPTPushChannelOpenResponseHandler(sDeviceName, response, targetCount, status, dataSourceId, channelNumber);
		}
		
		public static event IPTOnPushChannelCloseResponseDelegate OnIPTPushChannelCloseResponse
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTPushChannelCloseResponseHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTPushChannelCloseResponseHandler -= value;}
		}
		
		/// <summary>
		/// Passes the response code and channel number through without checking either.
		/// </summary>
		public static void IPTPushChannelCloseResponse(string sDeviceName, int response, long pushChannelNumber)
		{
			if(mOnIPTPushChannelCloseResponseHandler != null) mOnIPTPushChannelCloseResponseHandler(sDeviceName, response, pushChannelNumber);
		}
		
		public static event IPTOnPushChannelDevCloseRequestDelegate OnIPTPushChannelDevCloseRequest
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ mOnIPTPushChannelDevCloseRequestHandler += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ mOnIPTPushChannelDevCloseRequestHandler -= value;}
		}
		
		/// <summary>
		/// Forwards a close request identified by device name and channel number to the subscribed
		/// handlers; as elsewhere, a call with no subscriber is dropped.
		/// </summary>
		public static void IPTPushChannelDevCloseRequest(string sDeviceName, long pushChannelNumber)
		{
			if(mOnIPTPushChannelDevCloseRequestHandler != null) mOnIPTPushChannelDevCloseRequestHandler(sDeviceName, pushChannelNumber);
		}

		
		#endregion
	}
}
