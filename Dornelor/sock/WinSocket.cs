/*
 * Runs a plain TCP server or client over one shared receive loop. Start posts an asynchronous
 * accept, which Accept posts again after each connection, while Connect opens a single outgoing
 * connection synchronously. In both cases BeginReceive pools a session under the remote endpoint
 * text and posts a read, and Receive passes each chunk's raw bytes to OnRecieved before posting
 * the next read into a new buffer. Failures are reported through OnExError, and the socket is then
 * closed and its session removed. Send writes UTF-8 text with no framing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace Dornelor
{
    /// <summary>
    /// TCP 服务器
    /// </summary>
    public class WinSocket : BaseSocket
    {
        #region 公开方法

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="port"></param>
        public void Start(int port)
        {
            Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            mSocket.Bind(new IPEndPoint(IPAddress.Any, port));
            // The backlog of 100 caps how many connections may wait in the queue before Accept
            // takes them.
            mSocket.Listen(100);
            mSocket.BeginAccept(Accept, mSocket);

        }
        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <param name="serverIP"></param>
        /// <param name="port"></param>
        public void Connect(string serverIP, int port) {
            Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPAddress ip = IPAddress.Parse(serverIP);
            // Connect blocks until the connection is made or throws. IPAddress.Parse throws on
            // text that is not an address, and both exceptions go to the caller.
            mSocket.Connect(ip, port);
            if (mSocket.Connected)
            {
                // BeginReceive replaces this session through ref, so the LatestOnlineTime set here
                // is overwritten.
                SocketSession sessionT = new SocketSession();
                sessionT.LatestOnlineTime = DateTime.Now;
                BeginReceive(mSocket,ref sessionT);
            }
            
        }

        public WinSocket()
        {
        }
        #endregion


        #region 私有方法

        /// <summary>
        /// 监听客户端连接
        /// </summary>
        /// <param name="socket"></param>
        private void Accept(IAsyncResult socket)
        {
            Socket serverclient = null;
            Socket newclient = null;
            try
            {
                serverclient = (Socket)socket.AsyncState;
                newclient = serverclient.EndAccept(socket);

                SocketSession sessionT = new SocketSession();
                BeginReceive(newclient, ref sessionT);
                // BeginReceive handles its own errors and does not rethrow, so OnAccepted is
                // raised even when setup failed; sessionT already holds the session that
                // BeginReceive created.
                OnAccepted(new AcceptedEventArgs(sessionT));
                Console.WriteLine(string.Format("Client {0} connected", newclient.RemoteEndPoint));
            }
            catch (Exception ex)
            {
                // For an error that reaches this catch, the error is reported and the new socket
                // is closed, and the finally block still posts the next accept.
                OnExError(new ExErrorEventArgs(ex.ToString()));
                Console.WriteLine("Error : " + ex.ToString());
                if (newclient != null)
                {
                    try { newclient.Disconnect(true); }
                    catch { }
                    newclient.Close();

                }
            }
            finally
            {
                //无论本次连接是否成功，都继续监听
                try { serverclient.BeginAccept(Accept, serverclient); }
                catch { }
            }

        }


        /// <summary>
        /// 开始异步接收数据
        /// </summary>
        /// <param name="socketClient"></param>
        /// <param name="socketSession"></param>
        private void BeginReceive(Socket socketClient,ref SocketSession socketSession)
        {
            try
            {
                byte[] buffer = new byte[MAX_BUFFER_SIZE];
                socketSession = new SocketSession();
                socketSession.SockeClient = socketClient;
                socketSession.IP = socketClient.RemoteEndPoint.ToString(); //同一IP（如NAT后）的多个客户端按端口区分
                socketSession.buffer = buffer;
                socketSession.BufferRealLength = 0;
                socketSession.LatestOnlineTime = DateTime.Now;
                lock (SessionPool) {
                    if (SessionPool.ContainsKey(socketSession.IP)) {
                        SessionPool.Remove(socketSession.IP);
                    }
                    SessionPool.Add(socketSession.IP, socketSession);
                }
                socketClient.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, Receive, socketClient);
            }
            catch (Exception ex)
            {

                OnExError(new ExErrorEventArgs(ex.ToString()));
                Console.WriteLine("Error : " + ex.ToString());
                if (socketClient != null)
                {
                    try { socketClient.Disconnect(true); }
                    catch { }
                    socketClient.Close();

                }
                // Removing by IP also covers the case where Add succeeded before the read could be
                // posted.
                lock (SessionPool)
                {
                    SessionPool.Remove(socketSession.IP);
                }
            }
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="socket"></param>
        private void Receive(IAsyncResult socket)
        {
            Socket client = null;
            string ip = string.Empty;
            try
            {
                //获取Socket实例
                client = ((Socket)socket.AsyncState);

                ip = client.RemoteEndPoint.ToString();
                SocketSession SessionModel;
                lock (SessionPool)
                {
                    if (client == null || !SessionPool.TryGetValue(ip, out SessionModel))
                    {

                        return;
                    }
                }
                SessionModel.LatestOnlineTime = DateTime.Now;
                // A Poll with a 100-microsecond wait that reports the socket readable while
                // Available is 0 indicates the peer has closed. The session is then marked
                // unavailable and no further read is posted, but the socket is not closed here and
                // the session stays in the pool.
                if (client.Poll(100, SelectMode.SelectRead) && (client.Available == 0))
                {

                    SessionModel.IsAvailable = false;
                    return;
                }

                //真实的长度
                SessionModel.BufferRealLength = client.EndReceive(socket);

                //此处信息处理
                OnRecieved(new RecievedEventArgs(SessionModel));
                // Each read gets a newly allocated buffer, so a handler that kept the previous
                // array still sees its bytes.
                SessionModel.buffer = new byte[MAX_BUFFER_SIZE];
                SessionModel.BufferRealLength = 0;
                client.BeginReceive(SessionModel.buffer, 0, SessionModel.buffer.Length, SocketFlags.None, Receive, client);
            }
            catch (Exception ex)
            {
                OnExError(new ExErrorEventArgs(ex.ToString()));
                Console.WriteLine("Error : " + ex.ToString());
                if (client != null)
                {
                    try { client.Disconnect(true); }
                    catch { }
                    client.Close();
                }
                // The session is removed by the endpoint text taken at the start; if reading
                // RemoteEndPoint was what failed, ip is still empty.
                lock (SessionPool)
                {
                    SessionPool.Remove(ip);
                }

            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="socketSession"></param>
        /// <param name="msg"></param>
        public void Send(SocketSession socketSession, string msg) {
            // No length prefix or delimiter is added, so a peer's reads can split one message or
            // merge several.
            byte[] message = Encoding.UTF8.GetBytes(msg);

            socketSession.SockeClient.Send(message, message.Length, SocketFlags.None);
        }
        #endregion
    }
}
