/*
 * Runs a WebSocket server on raw TCP sockets. Start binds a port and posts one asynchronous
 * accept, and Accept posts the next one after each connection so that further clients can still be
 * taken. Each accepted socket gets a session that is stored in the inherited SessionPool under its
 * remote endpoint text. Receive keeps one read outstanding per socket and posts the next read
 * after it handles each chunk. The first read that carries a Sec-WebSocket-Key header is answered
 * with the handshake reply and marks the session as a web client; later reads are decoded as one
 * masked client frame and raised through OnRecieved, while Send wraps text in an unmasked server
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;

namespace Dornelor
{
    /// <summary>
    /// Web 服务器
    /// </summary>
    public class WebSocket : BaseSocket
    {  
        #region 公开方法

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="port"></param>
        public void Start(int port)
        {
            try
            {
                Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                mSocket.Bind(new IPEndPoint(IPAddress.Any, port));
                // The backlog of 150 caps how many connections may wait in the queue before Accept
                // takes them.
                mSocket.Listen(150);
                // Only this first accept is posted here; Accept posts every later one itself, and
                // the listening socket travels as the state object so the callback can reach it.
                mSocket.BeginAccept(Accept, mSocket);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public WebSocket()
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

            // The listening socket comes back through AsyncState, as set by Start and by the
            // repost below.
            Socket serverclient = (Socket)socket.AsyncState;
            Socket newclient = null;
            try
            {
                newclient = serverclient.EndAccept(socket);

                // This session object is thrown away: BeginReceive takes it by ref and replaces it
                // with the session it builds and adds to the pool.
                SocketSession sessionT = new SocketSession();
                BeginReceive(newclient, ref sessionT);
            }
            catch (Exception ex)
            {
                //客户端刚连上就断开等，不影响继续监听
                Console.WriteLine("Error : " + ex.ToString());
                // Clearing newclient stops the "connected" line below from being printed for a
                // client whose setup failed.
                newclient = null;
            }

            try
            {
                // The accept is reposted before the log line, so an exception from reading
                // RemoteEndPoint while logging can no longer stop the listener.
                serverclient.BeginAccept(Accept, serverclient);
                if (newclient != null)
                {
                    Console.WriteLine(string.Format("Client {0} connected", newclient.RemoteEndPoint));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.ToString());
            }
        }


        /// <summary>
        /// 开始异步接收数据
        /// </summary>
        /// <param name="socketClient"></param>
        /// <param name="socketSession"></param>
        private void BeginReceive(Socket socketClient, ref SocketSession socketSession)
        {
            try
            {
                byte[] buffer = new byte[MAX_BUFFER_SIZE];
                // Any session passed in is overwritten, and through the ref parameter the caller
                // ends up holding the pooled instance.
                socketSession = new SocketSession();
                socketSession.SockeClient = socketClient;
                // The pool key is the remote address and port, so two connections from the same
                // address are kept apart by their ports.
                socketSession.IP = socketClient.RemoteEndPoint.ToString();
                socketSession.buffer = buffer;
                socketSession.BufferRealLength = 0;
                socketSession.LatestOnlineTime = DateTime.Now;
                // The pool is locked because accept and receive callbacks can run on different
                // thread pool threads at the same time.
                lock (SessionPool)
                {
                    // A leftover session under the same key is dropped first, so Add never meets a
                    // key that already exists.
                    if (SessionPool.ContainsKey(socketSession.IP))
                    {
                        SessionPool.Remove(socketSession.IP);
                    }
                    SessionPool.Add(socketSession.IP, socketSession);
                }
                // The socket itself is the callback state; Receive uses it to find this session
                // again by its endpoint.
                socketClient.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, Receive, socketClient);
            }
            catch (Exception ex)
            {
                if (socketClient != null)
                {
                    try { socketClient.Disconnect(true); }
                    catch { }
                    socketClient.Close();

                }
                // Before the exception goes back to Accept, which logs it, the socket is
                // disconnected and closed.
                throw ex;
            }
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="socket"></param>
        private void Receive(IAsyncResult socket)
        {
            Socket client = null;
            string clientIP = null;
            try
            {
                //获取Socket实例
                client = (Socket)socket.AsyncState;
                //IP地址
                clientIP = client.RemoteEndPoint.ToString();


                SocketSession SessionModel;
                lock (SessionPool)
                {
                    // When no session is pooled for this socket, the method returns without
                    // posting another read, so nothing more is read from that socket.
                    if (client == null || !SessionPool.TryGetValue(clientIP, out SessionModel))
                    {

                        return;
                    }
                }

                SessionModel.LatestOnlineTime = DateTime.Now;
                //真实的长度
                SessionModel.BufferRealLength = client.EndReceive(socket);
                //收到0字节即客户端已关闭连接；或为断开指令（关闭帧，可带状态码）
                if (SessionModel.BufferRealLength == 0 || SessionModel.buffer[0] == 0x88)
                {
                    // On close, the socket is shut down first, then OnDisconnected is raised, and
                    // only after that is the session removed, so handlers can still find it in the
                    // pool; no further read is posted.
                    try { SessionModel.SockeClient.Disconnect(true); SessionModel.SockeClient.Close(); }
                    catch { }
                    OnDisconnected(new DisconnectedEventArgs(SessionModel));
                    lock (SessionPool)
                    {
                        SessionPool.Remove(clientIP);
                    }
                    return;
                }

                // The whole read is decoded as UTF-8 text so the handshake header can be detected;
                // for frame data this text is replaced below.
                string socketMsg = Encoding.UTF8.GetString(SessionModel.buffer, 0, SessionModel.BufferRealLength);
                //如果接收的包含 Sec-WebSocket-Key 那么是首次连接
                if (socketMsg.Contains("Sec-WebSocket-Key"))
                {
                    //允许连接
                    
                    SessionModel.IsCertified=true;
                    // Splitting on CR and LF separately leaves empty entries between lines, but
                    // only the first entry, the request line, is used.
                    string[] socketMsgs = socketMsg.Split(new char[] { '\r', '\n' });

                    // For a request line such as "GET /chat HTTP/1.1", cutting before the last
                    // "HTTP" and trimming gives the tag "GET /chat". If "HTTP" is missing,
                    // lastIndex is -1 and Substring throws, which the outer catch turns into a
                    // disconnect.
                    string tag = socketMsgs[0];
                    int lastIndex = tag.LastIndexOf("HTTP");
                    tag = tag.Substring(0, lastIndex).Trim();
                    SessionModel.TAG = tag;
                    // OnAccepted is raised before the handshake reply is sent, so handlers see TAG
                    // already set but IsAvailable not yet set.
                    OnAccepted(new AcceptedEventArgs(SessionModel));
                    // IsCertified was set to true just above, so the reply carries status 101.
                    client.Send(PackageHandShakeData(SessionModel.buffer, SessionModel.BufferRealLength,SessionModel.IsCertified));
                    SessionModel.IsAvailable = SessionModel.IsCertified;
                    SessionModel.LatestOnlineTime = DateTime.Now;
                    // isWeb gates the frame branch below. A read that comes before any handshake
                    // is ignored, but a new read is still posted for it.
                    SessionModel.isWeb = true;

                }
                //否则是正常的数据通讯
                else if (SessionModel.isWeb)
                {
                    //此处信息处理
                    int tempLength = SessionModel.BufferRealLength;
                    // tempLength starts at the read length and is overwritten with the size of the
                    // first frame only when decoding succeeds. For example, a 20-byte read holding
                    // an 11-byte frame leaves 9 extra bytes, so the message becomes the fixed
                    // marker text instead of the decoded payload.
                    socketMsg = AnalyzeClientData(SessionModel.buffer, SessionModel.BufferRealLength, ref tempLength);
                    if ((SessionModel.BufferRealLength - tempLength) > 0)
                    {
                        socketMsg = "exist much frames！";
                    }
                    RecievedEventArgs argsT = new RecievedEventArgs(SessionModel);

                    argsT.Message = socketMsg;
                    SessionModel.LatestOnlineTime = DateTime.Now;
                    OnRecieved(argsT);
                }

                // Each read gets a newly allocated buffer instead of reusing the old one, so a
                // handler that kept the previous array still sees its bytes.
                SessionModel.buffer = new byte[MAX_BUFFER_SIZE];
                SessionModel.BufferRealLength = 0;
                client.BeginReceive(SessionModel.buffer, 0, SessionModel.buffer.Length, SocketFlags.None, Receive, client);
            }
            catch (Exception ex)
            {
                // Any failure, including EndReceive on a reset connection, closes the socket and
                // ends the read loop for it.
                if (client != null)
                {
                    try { client.Disconnect(true); }
                    catch { }
                    client.Close();
                    Console.WriteLine("客户端 {0} 断开连接", clientIP);
                    SocketSession SessionModel;
                    lock (SessionPool)
                    {
                        //连接被重置后可能已取不到远端地址，按socket找会话
                        SessionModel = SessionPool.Values.FirstOrDefault(p => p.SockeClient == client);
                        if (SessionModel != null)
                        {
                            SessionPool.Remove(SessionModel.IP);
                        }
                    }
                    // OnDisconnected is raised outside the lock, and only when a session was found
                    // and removed on this path.
                    if (SessionModel != null)
                    {
                        OnDisconnected(new DisconnectedEventArgs(SessionModel));
                    }
                }


            }
        }

        /// <summary>
        /// 设置连接协议?
        /// </summary>
        /// <param name="handShakeBytes"></param>
        /// <param name="length"></param>
        /// <param name="isAllow"></param>
        /// <returns></returns>
        private byte[] PackageHandShakeData(byte[] handShakeBytes, int length,bool isAllow)
        {
            //Socket握手验证
            string secWebSocketAccept;
            string handShakeText = Encoding.UTF8.GetString(handShakeBytes, 0, length);
            //获取Sec-WebSocket-Key的值
            string secWebSocketKey = string.Empty;

            // The lazy group captures everything after the colon up to the first CRLF. Replace
            // then keeps only that group, and Trim strips the leading space, so
            // "Sec-WebSocket-Key: abc==\r\n" yields "abc==". Without a match the key stays empty.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("Sec\\-WebSocket\\-Key:(.*?)\\r\\n");
            System.Text.RegularExpressions.Match m = reg.Match(handShakeText);
            if (m.Value != "")
            {
                secWebSocketKey = System.Text.RegularExpressions.Regex.Replace(m.Value, "Sec\\-WebSocket\\-Key:(.*?)\\r\\n", "$1").Trim();
            }

            //拼接Sec-WebSocket-Accept的值

            secWebSocketAccept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(secWebSocketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            // The accept value is the Base64 form of the SHA-1 hash of the key joined with the
            // fixed GUID that the WebSocket handshake defines; the client checks this value
            // against the key it sent.
            StringBuilder resultData = new StringBuilder();
            // The status code depends on isAllow, but the reason text after it is always the same.
            resultData.Append("HTTP/1.1 "+(isAllow?"101":"402")+" Switching Protocols" + "\r\n");
            resultData.Append("Upgrade: websocket" + "\r\n");
            resultData.Append("Connection: Upgrade" + "\r\n");
            // The empty line made by the final CRLF CRLF ends the HTTP header block; the reply has
            // no body.
            resultData.Append("Sec-WebSocket-Accept: " + secWebSocketAccept + "\r\n\r\n");
            return Encoding.UTF8.GetBytes(resultData.ToString());
        }

        /// <summary>
        /// 解析从浏览器读取的信息 数据帧
        /// </summary>
        /// <param name="recBytes"></param>
        /// <param name="length"></param>
        /// <param name="realLength"></param>
        /// <returns></returns>
        private string AnalyzeClientData(byte[] recBytes, int length, ref int realLength)
        {
            // start walks through the header: byte 0 holds FIN and the opcode, byte 1 holds the
            // mask bit and a 7-bit length, then come an optional extended length, the 4-byte
            // masking key and the payload. Every failure returns "" and leaves realLength
            // untouched.
            int start = 0;
            if (length < 2)
            {
                return "";
            }

            //是否包含头部
            bool IsFin = (recBytes[start] >> 7) > 0;
            // FIN is the top bit of the first byte; for example 0x81 >> 7 is 1. A non-final
            // fragment gives "".
            if (!IsFin)
            {
                return "";
            }
            start++;
            //是否包含掩码
            bool hasMask = (recBytes[start] >> 7) > 0;
            // A client frame must carry a mask, so a frame without the mask bit gives "".
            if (!hasMask)
            {
                return "";
            }

            //去掉第一位的1
            UInt64 payload = (UInt64)recBytes[start] & 0x7F;
            start++;
            //解析出包长度类型
            byte[] maskingKey = new byte[4];
            // A length of 126 means the real length sits in the next two bytes, big-endian, so
            // 0x01 0x2C gives 300 and start moves to 4. A length of 127 means eight length bytes
            // follow, and start moves to 10.
            if (payload == 0x7E)
            {
                if (length < start + 2)
                {
                    return "";
                }
                payload = (UInt64)((recBytes[start] << 8) | (recBytes[start + 1]));
                start = start + 2;
            }
            if (payload == 0x7F)
            {
                if (length < start + 8)
                {
                    return "";
                }
                payload = ((UInt64)recBytes[start] << 56) | ((UInt64)recBytes[start + 1] << 48) | ((UInt64)recBytes[start + 2] << 40) | ((UInt64)recBytes[start + 3] << 32) | ((UInt64)recBytes[start + 4] << 24) | ((UInt64)recBytes[start + 5] << 16) | ((UInt64)recBytes[start + 6] << 8) | (UInt64)recBytes[start + 7];
                start = start + 8;
            }
            // This check makes sure the masking key and the whole payload fit inside the read. The
            // left test runs first, so length - start - 4 is never negative. Example: an 11-byte
            // read with start 2 and payload 5 gives 11 - 2 - 4 = 5, which is accepted.
            if (length < start + 4 || payload > (UInt64)(length - start - 4))
            {
                return "";
            }
            // realLength is the header plus the key plus the payload, for example 2 + 4 + 5 = 11;
            // Receive compares it with the read length to detect extra data.
            realLength = start;
            realLength = realLength + 4;
            realLength = realLength + (int)payload;
            byte[] decoded = new byte[payload];
            // The payload begins right after the four key bytes, at start + 4.
            for (UInt64 i = 0; i < payload; i++)
            {
                decoded[i] = recBytes[i + (UInt64)start + 4];
            }
            //解析出掩码
            Buffer.BlockCopy(recBytes, start, maskingKey, 0, 4);
            //开始解码
            for (UInt64 i = 0; i < payload; i++)
            {
                // Each byte is XORed with key byte i mod 4, so bytes 0, 4, 8 and so on use the
                // first key byte.
                decoded[i] = (Byte)(decoded[i] ^ maskingKey[i % 4]);
            }

            return Encoding.UTF8.GetString(decoded);
        }


        /// <summary>
        /// 封装服务端数据帧
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private byte[] PackageServerData(string msg)
        {
            // Builds one final, unmasked text frame (first byte 0x81), using the shortest length
            // form that fits the payload size.
            byte[] frame = null;
            byte[] msgBuffer = Encoding.UTF8.GetBytes(msg);
            // For example, "hello" is 5 bytes and becomes 0x81 0x05 followed by the payload, 7
            // bytes in total.
            if (msgBuffer.Length < 126)
            {
                frame = new byte[msgBuffer.Length + 2];
                frame[0] = 0x81;
                frame[1] = (byte)msgBuffer.Length;
                Buffer.BlockCopy(msgBuffer, 0, frame, 2, msgBuffer.Length);

            }

            else if (msgBuffer.Length < 0xFFFF)
            {
                // Longer payloads use the 16-bit form: 300 bytes become 0x7E, 0x01, 0x2C, with the
                // payload starting at offset 4.
                frame = new byte[msgBuffer.Length + 4];
                frame[0] = 0x81;
                frame[1] = 0x7E;
                frame[2] = (byte)(msgBuffer.Length >> 8 & 0xFF);
                frame[3] = (byte)(msgBuffer.Length & 0xFF);
                Buffer.BlockCopy(msgBuffer, 0, frame, 4, msgBuffer.Length);
            }

            else
            {
                frame = new byte[msgBuffer.Length + 10];
                frame[0] = 0x81;
                frame[1] = (0x7F);
                // The top four bytes of the 64-bit length are written as zero, because an int
                // length fits into the low four bytes.
                frame[2] = 0;
                frame[3] = 0;
                frame[4] = 0;
                frame[5] = 0;
                frame[6] = (byte)(msgBuffer.Length >> 24);
                frame[7] = (byte)(msgBuffer.Length >> 16);
                frame[8] = (byte)(msgBuffer.Length >> 8);
                frame[9] = (byte)(msgBuffer.Length & 0xFF);
                Array.Copy(msgBuffer, 0, frame, 10, msgBuffer.Length);
            }
            return frame;
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="socketSession"></param>
        /// <param name="msg"></param>
        public void Send(SocketSession socketSession, string msg)
        {
            // The frame goes out through the socket's blocking Send on the caller's thread.
            byte[] message = PackageServerData(msg);

            socketSession.SockeClient.Send(message, message.Length, SocketFlags.None);
        }
        #endregion
    }
}
