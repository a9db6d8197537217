/*
 * Holds the state of one socket connection as plain properties with no logic: the socket, a byte
 * buffer with a separate length, and the client IP. It also keeps flags for web, certified and
 * available, an arbitrary tag object, and the time last seen online.
 */
using System;
using System.Net.Sockets;

namespace Dornelor
{
    public class SocketSession
    {
        private Socket _socketClient;
        /// <summary>
        /// Only this flag starts true; isWeb and IsCertified start false, so a new session counts
        /// as available but not certified until a caller says otherwise.
        /// </summary>
        private bool _IsAvailable = true;
        private byte[] _buffer;
        /// <summary>
        /// Nothing ties this count to buffer; assigning a new buffer leaves the old count in place,
        /// so callers must update both together.
        /// </summary>
        private int _BufferRealLength;
        private string _ip;
        private bool _isweb;
        private bool _isCertified;
        /// <summary>
        /// Stored as object, so readers must cast it back to whatever type the writer put in.
        /// </summary>
        private object _tag;
        /// <summary>
        /// Stays DateTime.MinValue until first assigned.
        /// </summary>
        private DateTime _LatestOnlineTime;//记录最近心跳包时间

        public Socket SockeClient
        {
            get
            {
                return _socketClient;
            }
            set
            {
                _socketClient = value;
            }
        }

        public byte[] buffer
        {
            get
            {
                return _buffer;
            }
            set
            {
                _buffer = value;
            }
        }

        public int BufferRealLength
        {
            get
            {
                return _BufferRealLength;
            }
            set
            {
                _BufferRealLength = value;
            }
        }

        public string IP
        {
            get
            {
                return _ip;
            }
            set
            {
                _ip = value;
            }
        }

        public bool isWeb
        {
            get
            {
                return _isweb;
            }
            set
            {
                _isweb = value;
            }
        }

        public bool IsCertified
        {
            get
            {
                return _isCertified;
            }
            set
            {
                _isCertified = value;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _IsAvailable;
            }
            set
            {
                _IsAvailable = value;
            }
        }

        public object TAG
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }
        public DateTime LatestOnlineTime
        {
            set
            {
                _LatestOnlineTime = value;
            }
            get
            {
                return _LatestOnlineTime;
            }
        }

    }
}
