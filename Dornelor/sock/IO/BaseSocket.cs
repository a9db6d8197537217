/*
 * Defines the event arguments and a base class for a TCP server that reports accepted connections,
 * received messages, disconnections and errors through events. Subclasses raise these events with
 * the protected On* methods, which skip the call when no handler is attached. Connected sessions
 * are kept in SessionPool, keyed by a string that the lookup calls an IP. PortInUse checks whether
 * a TCP listener already holds a port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
namespace Dornelor
{
    /**
     * 监听事件/消息参数
     */

    public class AcceptedEventArgs : EventArgs
    {
        /// <summary>
        /// The accepted and disconnected arguments carry only the session concerned.
        /// </summary>
        public SocketSession SocketSession;
        public AcceptedEventArgs(SocketSession socketSession)
        {
            this.SocketSession = socketSession;
        }
    }
    public class RecievedEventArgs : EventArgs
    {
        //socket会话
        public SocketSession SocketSession;
        //接收到的消息（对象类型进行传输）
        public string Message = string.Empty;
        //接收到的消息流（字节数组进行传输）
        public byte[] MessageBuffer;
        /// <summary>
        /// Each constructor sets only one of session, buffer or message. The others stay null,
        /// except Message, which stays an empty string.
        /// </summary>
        public RecievedEventArgs(SocketSession socketSession)
        {
            this.SocketSession = socketSession;
        }
        public RecievedEventArgs(byte[] MessageBuffer)
        {
            this.MessageBuffer = MessageBuffer;
        }
        public RecievedEventArgs(string message)
        {
            this.Message = message;
        }
    }
    public class DisconnectedEventArgs : EventArgs
    {
        public SocketSession SocketSession;
        public DisconnectedEventArgs(SocketSession socketSession)
        {
            this.SocketSession = socketSession;
        }
    }


    /// <summary>
    /// Carries only a message text for the Errored event, and it defaults to empty.
    /// </summary>
    public class ExErrorEventArgs : EventArgs
    {
        public string Msg = "";
        public ExErrorEventArgs(string msg)
        {
            this.Msg = msg;
        }
    }

    /**
     *  服务端基类 TCP  Socket
     */
   

    public class BaseSocket
    {

        #region base socket
        public static readonly int MAX_BUFFER_SIZE = 41240;


        #endregion

        public delegate void RecievedEventHandler(object sender, RecievedEventArgs e);
        public delegate void AcceptedEventHandler(object sender, AcceptedEventArgs e);
        public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);
        public delegate void ExErrorEventHandler(object sender, ExErrorEventArgs e);

        public event RecievedEventHandler Recieved;
        public event AcceptedEventHandler Accepted;
        public event DisconnectedEventHandler Disconnected;
        public event ExErrorEventHandler Errored;
      

        #region 波发事件封装

        /// <summary>
        /// Virtual so a subclass can extend how the event is raised. The null check avoids invoking
        /// an event that has no subscribers.
        /// </summary>
        protected virtual void OnRecieved(RecievedEventArgs e)
        {
            if (Recieved != null)
            {
                this.Recieved(this, e);
            }
        }
        protected virtual void OnAccepted(AcceptedEventArgs e)
        {
            if (Accepted != null)
            {
                this.Accepted(this, e);
            }
        }
        protected virtual void OnDisconnected(DisconnectedEventArgs e)
        {
            if (Disconnected != null)
            {
                this.Disconnected(this, e);
            }
        }

        protected virtual void OnExError(ExErrorEventArgs e)
        {
            if (Errored != null)
            {
                this.Errored(this, e);
            }
        }


        #endregion

        /**
         * 从会话池获取对象
         */
        public SocketSession GetSocketSessionFromPool(string sockIP)
        {
            // Uses the dictionary indexer, so an unknown key throws KeyNotFoundException instead
            // of returning null.
            return SessionPool[sockIP];
        }
        /// <summary>
        /// 端口是否已被监听
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool PortInUse(int port)
        {
            // Looks only at active TCP listeners. A port used by an outgoing connection or by UDP
            // reports false.
            bool inUse = false;
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        //当前Connected 用户
        public Dictionary<string, SocketSession> SessionPool=new Dictionary<string, SocketSession>();
    }
}
