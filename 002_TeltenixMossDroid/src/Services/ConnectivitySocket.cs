/*
 * Talks to a plate over one TCP socket: public methods send fixed command byte sequences, and
 * replies come back on an asynchronous receive loop. Init makes the socket, connects to the
 * configured address and arms WaitForData, whose callback OnDataReceived re-arms it after each
 * chunk. Chunks go to RealTimeWork, which splits messages at 0xFF and dispatches on the first
 * byte. While _isDownloading is set they go to ProgressiveDownloadWork instead, which gathers a
 * whole recording for RebuildDynamic to turn into frames on the BoardBytesSource from SetSource.
 * Send or receive errors clear _isAlreadyInit, and most commands call Init again when it is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Teltenix.Moss.Models;
using Teltenix.Moss.Models.Messages;
using Teltenix.Moss.Services;
using GalaSoft.MvvmLight.Messaging;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Droid.Services.ConnectivitySocket))]
namespace Teltenix.Moss.Droid.Services
{
    public class ConnectivitySocket : IConnectivitySocket
    {

        /// <summary>
        /// Static, so every instance shares one wait handle. Each synchronous query replaces it
        /// before sending, and the receive callback sets whichever handle is current.
        /// </summary>
        static AutoResetEvent autoEvent;
        /// <summary>
        /// Chooses how RealTimeWork reads a 0x0A reply: 2 stores NbLigne and NbCol, 3 PlateType, 4
        /// Distributor, and 5 all four. Each Ask method sets it before sending, and nothing resets
        /// it, so any later 0x0A reply is read with the last value set.
        /// </summary>
        private int commande10Code = 0;
        /// <summary>
        /// Set from a 0x0D reply as byte 1 * 100 + byte 2. For example, bytes 0x02 and 0x05 give
        /// 205. AskVersionSynch returns it.
        /// </summary>
        private int _firmvers = 0;
        private int _nbligne = 0;
        private int _nbcol = 0;
        

        /// <summary>
        /// Field initializers run before this body, so the address read from the plate settings
        /// replaces the field's default. IPAddress.Parse throws on a malformed string, which makes
        /// construction fail.
        /// </summary>
        public ConnectivitySocket()
        {
            _ip = IPAddress.Parse(App.CurrentContext.CurrentPlateSettings.IpAdresse);
        }

        /// <summary>
        /// Uses its own short-lived socket, separate from _socClient and the receive loop, with 10
        /// s timeouts. It sends the text as ASCII and closes the socket when the using block ends.
        /// ASCII encoding turns non-ASCII characters into '?'.
        /// </summary>
        public void OnTimeDataSend(string ip, string port, string data)
        {
            IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(ip),
            Convert.ToInt16(port));
            using (Socket tempSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {

                tempSocket.SetSocketOption(SocketOptionLevel.Socket,
                    SocketOptionName.ReceiveTimeout, 10000);
                tempSocket.SetSocketOption(SocketOptionLevel.Socket,
               SocketOptionName.SendTimeout, 10000);

                tempSocket.Connect(ipe);
                Byte[] dataBytes = Encoding.ASCII.GetBytes(data);
                tempSocket.Send(dataBytes);
            }

        }

        private IPAddress _ip = IPAddress.Parse("192.168.40.40");
        private int _port = 5001;
        private Socket _socClient = null;
        /// <summary>
        /// Built once in WaitForData and reused for every BeginReceive.
        /// </summary>
        private AsyncCallback _pfnCallBack;
        private IAsyncResult _asynResult;
        

        /// <summary>
        /// Read by RebuildDynamic for its Freq when frames are rebuilt.
        /// </summary>
        private SettingMeasure _lastMeasure = null;
        /// <summary>
        /// Picks the route in OnDataReceived for each received chunk: when true, bytes go to
        /// ProgressiveDownloadWork, otherwise to RealTimeWork.
        /// </summary>
        private bool _isDownloading = false;
        /// <summary>
        /// Picks how ProgressiveDownloadWork detects the end of a download: by byte count when
        /// true, or by a trailing 0xFF 0xFF 0xFF when false. When true, RebuildDynamic also trims
        /// quiet frames and works out an angle.
        /// </summary>
        private bool _isDynamic = false;

        /// <summary>
        /// True only after Connect succeeded and the receive loop was armed. Init returns at once
        /// while it is true, without checking the socket.
        /// </summary>
        private bool _isAlreadyInit = false;

        /// <summary>
        /// Byte count taken from a 0x12 reply. In dynamic mode the download ends once _buffer holds
        /// at least this many bytes.
        /// </summary>
        private uint _nbBytesWaited;
        private const byte SeuilMin = 10;
        /// <summary>
        /// Shared by the command methods, which clear it, and by the receive callback thread, which
        /// fills and parses it.
        /// </summary>
        private List<byte> _buffer = new List<byte>();

        /// <summary>
        /// Receives rebuilt recordings in RebuildDynamic and live frames in RealTimeWork.
        /// </summary>
        private BoardBytesSource _source;

        /// <summary>
        /// Returns true without inspecting any network state.
        /// </summary>
        public bool HasWifiNetwork()
        {
            return true;
        }

        /// <summary>
        /// Tries the connected socket first, else a full Init on a new socket. It returns true
        /// once the command reaches SendBytes, which swallows its own errors, so true does not
        /// prove delivery.
        /// </summary>
        public bool Sleep()
        {
            var result = false;
            try
            {
                if (_socClient != null)
                {
                    if (_socClient.Connected)
                    {
                        _isDownloading = false;
                        byte[] toSend = { 0x11, 0xff };
                        SendBytes(toSend);
                        result = true;
                    }
                    else
                    {
                        // A socket that Stop disconnected or ReinitIP closed cannot connect again.
                        _isAlreadyInit = false;
                        if (Init())
                        {
                            _isDownloading = false;
                            byte[] toSend = { 0x11, 0xff };
                            SendBytes(toSend);
                            result = true;
                        }
                    }
                }
                else
                {
                    if (Init())
                    {
                        _isDownloading = false;
                        byte[] toSend = { 0x11, 0xff };
                        SendBytes(toSend);
                        result = true;
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Does not wait. The reply is handled later by case 0x0D in RealTimeWork, which stores it
        /// in _firmvers and broadcasts it as a BoardMsg.
        /// </summary>
        public void AskVersion()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            byte[] toSend = { 0x0D, 0x04, 0xff };
            SendBytes(toSend);
        }

        /// <summary>
        /// Returns 0 when no reply sets the event within 2 s. For example, a reply 0x0D 0x01 0x02
        /// 0xFF makes RealTimeWork store 102, set the event, and this method returns 102.
        /// </summary>
        public int AskVersionSynch()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            // Drops leftover bytes so an earlier partial message cannot become the start of this
            // reply.
            _buffer.Clear();
            // Made before the send because the reply can arrive on the callback thread before
            // WaitOne runs. The event then stays signaled until WaitOne reads it.
            autoEvent = new AutoResetEvent(false);
            byte[] toSend = { 0x0D, 0x04, 0xff };
            SendBytes(toSend);
            
            if (autoEvent.WaitOne(2000))
                return _firmvers;
            return 0;
        }

        /// <summary>
        /// Sends and returns without waiting; whatever reply comes back goes through RealTimeWork.
        /// </summary>
        public void AskFpga()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            byte[] toSend = { 0x0D, 0x05, 0xff };
            SendBytes(toSend);
        }

        /// <summary>
        /// With commande10Code at 2, the 0x0A reply writes byte 1 to NbLigne and byte 2 to NbCol in
        /// the plate settings.
        /// </summary>
        public void AskSizeMatrix()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            commande10Code = 2;
            byte[] toSend = { 0x0A, 0x1C, 0x02, 0xff };
            SendBytes(toSend);
        }

        /// <summary>
        /// The result only says whether a reply arrived within 2 s; the values themselves land in
        /// CurrentPlateSettings.
        /// </summary>
        public bool AskSizeMatrixSynch()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            _buffer.Clear();
            commande10Code = 2;
            autoEvent = new AutoResetEvent(false);
            byte[] toSend = { 0x0A, 0x1C, 0x02, 0xff };
            SendBytes(toSend);
            return autoEvent.WaitOne(2000);
        }

        /// <summary>
        /// With code 3, byte 1 of the 0x0A reply becomes PlateType.
        /// </summary>
        public bool AskTypePlateSynch()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            _buffer.Clear();
            commande10Code = 3;
            autoEvent = new AutoResetEvent(false);
            byte[] toSend = { 0x0A, 0x0A, 0x01, 0xff };
            SendBytes(toSend);
            return autoEvent.WaitOne(2000);
        }

        /// <summary>
        /// With code 4, byte 1 of the 0x0A reply becomes Distributor.
        /// </summary>
        public bool AskSeller()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            _buffer.Clear();
            commande10Code = 4;
            autoEvent = new AutoResetEvent(false);
            byte[] toSend = { 0x0A, 0x08, 0x01, 0xff };
            SendBytes(toSend);
            return autoEvent.WaitOne(2000);
        }

        /// <summary>
        /// With code 5, bytes 1, 3, 21 and 22 fill Distributor, PlateType, NbLigne and NbCol, but
        /// only if the message has at least 23 bytes including its 0xFF. A shorter reply still
        /// signals the event, so true means a reply came, not that the settings changed.
        /// </summary>
        public bool AskSellerTypeAndSize()
        {
            if (!_isAlreadyInit)
                Init();
            _isDownloading = false;
            _buffer.Clear();
            commande10Code = 5;
            autoEvent = new AutoResetEvent(false);
            byte[] toSend = { 0x0A, 0x08, 0x16, 0xff };
            SendBytes(toSend);
            return autoEvent.WaitOne(1500);
        }

        public bool HasSuccessOnPing()
        {
            //Try to Ping an know IP on the network to validate that the user's network still work
            var pinger = new Ping();
            // Pings the plate address currently held in _ip.
            var reply = pinger.Send(_ip);


            if (reply.Status == IPStatus.Success)
                return true;
            return false;

        }

        /// <summary>
        /// Returns true right away while the flag is set. Otherwise it builds a fresh socket,
        /// replacing _socClient, with 2 s send and receive timeouts that apply to the synchronous
        /// Send in SendBytes. It then connects, arms the receive loop and broadcasts the outcome as
        /// a BoardMsg.
        /// </summary>
        public bool Init()
        {
            if (_isAlreadyInit)
                return true;

            _socClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socClient.SetSocketOption(SocketOptionLevel.Socket,
            SocketOptionName.ReceiveTimeout, 2000);
            _socClient.SetSocketOption(SocketOptionLevel.Socket,
           SocketOptionName.SendTimeout, 2000);
            try
            {



                if (Connect())
                {
                    // WaitForData rethrows a SocketException, which lands in the catch below and
                    // leaves the flag false.
                    WaitForData();
                    _isAlreadyInit = true;
                    Messenger.Default.Send(new BoardMsg { Text = "Init done" });
                    return true;
                }
                else
                {
                    Messenger.Default.Send(new BoardMsg { Text = "Can't connect", Type = BoardMsgType.Seek });

                    return false;
                }
            }

            catch (Exception ex)
            {
                _isAlreadyInit = false;
                Messenger.Default.Send(new BoardMsg { Text = ex.Message, Type = BoardMsgType.Error });
                return false;
            }

        }

        /// <summary>
        /// Reads the address again from the plate settings; the next Connect uses it. Only a
        /// connected socket is closed and marked for a new Init.
        /// </summary>
        public void ReinitIP()
        {
            _ip = IPAddress.Parse(App.CurrentContext.CurrentPlateSettings.IpAdresse);
            if (_socClient != null)
            {
                if (_socClient.Connected)
                {

                    _socClient.Close();
                    // The next command goes through Init, which opens a new socket.
                    _isAlreadyInit = false;
                }

            }

        }

        /// <summary>
        /// Connects only if the socket is not already connected. On failure it calls ReinitIP, so a
        /// changed address setting is used on the next attempt, and reports the error.
        /// </summary>
        public bool Connect()
        {
            try
            {
                var ipEndPoint = new IPEndPoint(_ip, _port);
                if (!_socClient.Connected)
                    _socClient.Connect(ipEndPoint);
                return true;
            }
            catch (Exception ex)
            {
                ReinitIP();
                Messenger.Default.Send(new BoardMsg { Text = ex.Message, Type = BoardMsgType.Error });
                return false;
            }
        }

        public void SetSource(BoardBytesSource source)
        {
            _source = source;
        }

        /// <summary>
        /// Unlike most commands here, it sends nothing and returns false when Init fails. It also
        /// resets the buffer and the measure before sending.
        /// </summary>
        public bool Start()
        {
            try
            {
                if (!_isAlreadyInit)
                    if (!Init())
                        return false;
                // Clear Value
                _buffer.Clear();
                _isDownloading = false;
                _lastMeasure = null;
                // Send
                byte[] toSend = { 0x0E, 0x00, 0x26, 0x25, 0xA0, 0x00, 0x00, 0x00, 0x00, 0x02, 0xff };
                SendBytes(toSend);
                return true;
            }

            catch (Exception ex)
            {
                Messenger.Default.Send(new BoardMsg { Text = ex.Message, Type = BoardMsgType.Error });
                return false;
            }

        }

        /// <summary>
        /// _isDownloading stays false here. The plate's 0x12 reply, handled in RealTimeWork,
        /// announces the byte count and switches the loop to download mode.
        /// </summary>
        public void StartDynamic(SettingMeasure m)
        {
            if (!_isAlreadyInit)
                Init();
            _buffer.Clear();
            _isDynamic = true;
            _isDownloading = false;
            _lastMeasure = m;

            byte[] toSend = null;
            // Duration 1 selects the first table. Every other duration uses the second.
            if (m.Duration == 1)
            {
                if (m.Freq == 80)
                {

                    // 80 Hz
                    toSend = new byte[] { 0x0E, 0x00, 0x09, 0x89, 0x68, 0x00, 0x01, 0x00, 0x50, 0x02, 0xff };
                }
                else if (m.Freq == 100)
                {
                    // 100 Hz
                    toSend = new byte[] { 0x0E, 0x00, 0x07, 0xA1, 0x20, 0x00, 0x01, 0x00, 0x64, 0x02, 0xff };
                }
                else if (m.Freq == 200)
                {
                    //Debut comm 200hz
                    toSend = new byte[] { 0x0E, 0x00, 0x03, 0xD0, 0x90, 0x00, 0x01, 0x00, 0xC8, 0x02, 0xff };
                }
                else if (m.Freq == 300)
                {
                    // 300 Hz
                    toSend = new byte[] { 0x0E, 0x00, 0x03, 0xD0, 0x90, 0x00, 0x01, 0x01, 0x2C, 0x01, 0xff };
                }
            }
            else
            {
                if (m.Freq == 80)
                {
                    // 80 Hz
                    toSend = new byte[] { 0x0E, 0x00, 0x09, 0x89, 0x68, 0x00, 0x01, 0x00, 0xA0, 0x02, 0xff };
                }
                else if (m.Freq == 100)
                {
                    // 100 Hz
                    toSend = new byte[] { 0x0E, 0x00, 0x07, 0xA1, 0x20, 0x00, 0x01, 0x00, 0xC8, 0x02, 0xff };
                }
                else if (m.Freq == 200)
                {
                    //Debut comm 200hz
                    toSend = new byte[] { 0x0E, 0x00, 0x03, 0xD0, 0x90, 0x00, 0x01, 0x01, 0x90, 0x02, 0xff };
                }
                else if (m.Freq == 300)
                {
                    // 300 Hz
                    toSend = new byte[] { 0x0E, 0x00, 0x03, 0xD0, 0x90, 0x00, 0x01, 0x02, 0x58, 0x01, 0xff };
                }
            }
            // For a frequency other than 80, 100, 200 or 300, no command goes out, though the mode
            // flags and _lastMeasure are already set.
            if (toSend != null)
                SendBytes(toSend);
        }

        /// <summary>
        /// Download mode starts at once with _isDynamic false. Incoming bytes build up until the
        /// buffer ends with three 0xFF bytes.
        /// </summary>
        public void StartPosturo(SettingMeasure m)
        {
            if (!_isAlreadyInit)
                Init();
            _buffer.Clear();
            _isDynamic = false;
            _isDownloading = true;
            _lastMeasure = m;

            byte[] toSend = null;
            if (m.Duration == 5)
            {
                if (m.Freq == 5)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x26, 0x25, 0xA0, 0x04, 0x00, 0x00, 0x64, 0x02, 0xff };
                }
                else if (m.Freq == 10)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x26, 0x25, 0xA0, 0x04, 0x00, 0x00, 0x64, 0x02, 0xff };
                }
                else if (m.Freq == 40)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x13, 0x12, 0xD0, 0x04, 0x00, 0x00, 0xC8, 0x02, 0xff };
                }
            }
            else if (m.Duration == 30) // 30 s
            {
                if (m.Freq == 5)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x26, 0x25, 0xA0, 0x04, 0x00, 0x02, 0x58, 0x02, 0xff };
                }
                else if (m.Freq == 10)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x26, 0x25, 0xA0, 0x04, 0x00, 0x02, 0x58, 0x02, 0xff };
                }
                else if (m.Freq == 40)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x13, 0x12, 0xD0, 0x04, 0x00, 0x04, 0xB0, 0x02, 0xff };
                }
            }
            else if (m.Duration == 51) // 51 s
            {
                if (m.Freq == 5)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x26, 0x25, 0xA0, 0x04, 0x00, 0x03, 0xFC, 0x02, 0xff };
                }
                else if (m.Freq == 10)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x26, 0x25, 0xA0, 0x04, 0x00, 0x03, 0xFC, 0x02, 0xff };
                }
                else if (m.Freq == 40)
                {
                    toSend = new byte[] { 0x0E, 0x00, 0x13, 0x12, 0xD0, 0x04, 0x00, 0x07, 0xF8, 0x02, 0xff };
                }
            }

            SendBytes(toSend);
        }

        /// <summary>
        /// Disconnect(false) leaves a socket that cannot connect again, so clearing the flag sends
        /// the next command through Init. Any error is swallowed.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (_socClient != null)
                {

                    if (_socClient.Connected)
                    {
                        byte[] toSend = { 0x0E, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0xff };
                        SendBytes(toSend);
                        if (_isAlreadyInit)
                            _socClient.Disconnect(false);
                        _isAlreadyInit = false;
                    }

                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Exceptions never leave this method. Failures are broadcast as a BoardMsg and clear the
        /// flag, so the next command reconnects.
        /// </summary>
        private void SendBytes(byte[] bytes)
        {
            try
            {
                _socClient.Send(bytes);
            }

            catch (Exception ex)
            {
                Messenger.Default.Send(new BoardMsg { Text = ex.Message });
                _isAlreadyInit = false;
            }
        }

        /// <summary>
        /// Keeps one receive pending at a time. Each call uses a new CSocketPacket whose 2000-byte
        /// buffer limits one chunk.
        /// </summary>
        private void WaitForData()
        {
            try
            {
                if (_pfnCallBack == null)
                {
                    _pfnCallBack = new AsyncCallback(OnDataReceived);
                }
                var theSocPkt = new CSocketPacket();
                theSocPkt.thisSocket = _socClient;
                // Start listening to the data asynchronously
                _asynResult = _socClient.BeginReceive(theSocPkt.dataBuffer,
                    0, theSocPkt.dataBuffer.Length,
                    SocketFlags.None,
                    _pfnCallBack,
                    theSocPkt);
            }
            catch (SocketException ex)
            {
                Messenger.Default.Send(new BoardMsg { Text = ex.Message });
                throw;
            }
        }

        /// <summary>
        /// Runs on the thread that completes the receive. If the socket is no longer connected, it
        /// returns without reading or re-arming, which ends the loop.
        /// </summary>
        private void OnDataReceived(IAsyncResult asyn)
        {
            try
            {
                if (_socClient.Connected)
                {
                    var packet = (CSocketPacket)asyn.AsyncState;

                    var iRx = packet.thisSocket.EndReceive(asyn);
                    // Copies only the iRx bytes received, so the packet's unused buffer space
                    // never reaches the parsers.
                    var databuffer = new byte[iRx];

                    Array.Copy(packet.dataBuffer, databuffer, iRx);

                    if (_isDownloading)
                        ProgressiveDownloadWork(databuffer);
                    else
                        RealTimeWork(databuffer);

                    // 0 bytes: the plate closed the link, so the loop ends there as on an error.
                    if (iRx > 0)
                        WaitForData();
                    else
                        _isAlreadyInit = false;
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Log(0, "1", "\nOnDataReceived: Error\n");
                _isAlreadyInit = false;
            }
        }

        /// <summary>
        /// Dynamic example: a 0x12 reply announcing 0x00 0x00 0x10 0x00 ends the download once 4096
        /// bytes have gathered. Otherwise the end is three trailing 0xFF bytes, and Count &gt; 3
        /// needs at least four bytes. Stop runs before RebuildDynamic, both on the receive thread.
        /// </summary>
        private void ProgressiveDownloadWork(byte[] data)
        {
            _buffer.AddRange(data);

            if (_isDynamic)
            {
                if (_buffer.Count >= _nbBytesWaited)
                {
                    _isDownloading = false;
                    Stop();
                    RebuildDynamic();
                }
            }

            else
            {
                if (_buffer.Count() > 3 && _buffer[_buffer.Count() - 1] == 255 && _buffer[_buffer.Count() - 2] == 255 && _buffer[_buffer.Count() - 3] == 255)
                {
                    // End downloading because of : EndOfFrame bit
                    _isDownloading = false;
                    Stop();
                    RebuildDynamic();
                }
            }
        }

        public void UnlockPlate()
        {
            // Does nothing when no socket has been created yet.
            if (_socClient != null)
            {
                if (_socClient.Connected)
                    _socClient.Disconnect(false);
                // The disconnected socket cannot connect again, so Init makes a new one.
                _isAlreadyInit = false;
                if (Init())
                    Stop();
            }
        }

        /// <summary>
        /// Scans _buffer for frames starting with 0x0F. A frame's length is b[i+2] + b[i+5] *
        /// b[i+6], and it counts only if the byte just after it is 0xFF. For example, 10, 8 and 8
        /// give 74 bytes: b[i+74] must be 0xFF, and scanning resumes at i+75. When that check
        /// fails, scanning skips to just past the next 0xFF.
        /// </summary>
        private void RebuildDynamic()
        {
            var byteframes = new List<byte[]>();
            var frames = new List<Frame>();
            var i = 0;
            try
            {
                while ((i + 1) < _buffer.Count)
                {
                    if (_buffer[i] == 0x0F)
                    {
                        // A frame cut off at the end of the buffer stops the scan, keeping the
                        // frames found so far.
                        if (i + 6 >= _buffer.Count)
                            break;
                        var frame = new byte[_buffer[i + 2] + (_buffer[i + 5] * _buffer[i + 6])];
                        if (i + frame.Length >= _buffer.Count)
                            break;
                        // The terminator is checked but not copied into the frame.
                        if (_buffer[i + frame.Count()] == 0xFF)
                        {
                            _buffer.CopyTo(i, frame, 0, frame.Length);
                            byteframes.Add(frame);
                            i = i + frame.Count() + 1;
                        }
                        else
                        {
                            var index = -1;
                            for (int j = i; j < _buffer.Count; j++)
                            {
                                if (_buffer[j] == 0xFF)
                                {
                                    index = j;
                                    break;
                                }
                            }
                            if (index < 0)
                                break;
                            i = index + 1;
                        }

                    }
                    else
                        i++;
                }
            }
            catch (Exception)
            { }

            // Stays 0 outside dynamic mode or when no frame has a nonzero byte 4. For example,
            // byte 4 values of 30 in the first such frame and 12 in the last give -90. Equal
            // values give 90.
            var centerAngle = 0;
            if (_isDynamic)
            {
                var captors = new List<int>();
                foreach (var f in byteframes)
                {
                    //2 ième objet (le capteur 45° de notre tableau)
                    if (f.Length > 4 && f[4] > 0)
                        captors.Add(f[4]);
                }
                if (captors.Count > 0)
                {
                    if (captors[0] > captors[captors.Count - 1])
                        centerAngle = -90;
                    else
                        centerAngle = 90;
                }



            }

            // Freq 5 keeps every fourth frame and Freq 10 every second, any other keeps all. For
            // example, 10 frames at Freq 5 keep indexes 0, 4 and 8.
            if (_lastMeasure.Freq == 5)
                for (int k = 0; k < byteframes.Count; k++)
                {
                    if (k % 4 == 0)
                        frames.Add(FrameService.CreateFrame(byteframes[k], centerAngle, false));
                }
            else if (_lastMeasure.Freq == 10)
                for (int k = 0; k < byteframes.Count; k++)
                {
                    if (k % 2 == 0)
                        frames.Add(FrameService.CreateFrame(byteframes[k], centerAngle, false));
                }
            else
                for (int k = 0; k < byteframes.Count; k++)
                {
                    frames.Add(FrameService.CreateFrame(byteframes[k], centerAngle, false));
                }

            if (_isDynamic)
                frames = CompressFrame(frames);


            // Index 0 holds what CreateUltimateFrame builds from the kept frames, so the recorded
            // frames start at index 1.
            frames.Insert(0, FrameService.CreateUltimateFrame(frames));

            _source.Frames = frames;
            // Sent from the receive callback thread once _source.Frames is replaced.
            Messenger.Default.Send(new BoardDynamicEnded());
        }

        /// <summary>
        /// Trims quiet frames, those with MaxValue of 10 or less, from both ends. For example,
        /// maxima 0,3,25,40,8,2 give start 2 and end 3, which keeps two frames. The list comes back
        /// unchanged when its last frame is above the threshold, or when no frame is.
        /// </summary>
        private List<Frame> CompressFrame(List<Frame> frames)
        {
            var start = -1;
            var end = 0;
            for (var i = 0; i < frames.Count; i++)
            {
                if (start == -1 && frames[i].MaxValue > SeuilMin)
                    start = i;
                if (frames[i].MaxValue > SeuilMin)
                    end = i;
            }
            if (start >= 0 && end < frames.Count - 1)
                return frames.Skip(start).Take(end + 1 - start).ToList();

            return frames;

        }


        /// <summary>
        /// Adds bytes one at a time, and each 0xFF ends a message wherever it appears. Bytes of an
        /// unfinished message stay in _buffer for the next chunk. Messages under 3 bytes, counting
        /// the 0xFF, are dropped. Every finished message is cleared at the end, so none carries
        /// into the next. For example, 0x0D 0x01 0x02 0xFF reaches case 0x0D.
        /// </summary>
        private void RealTimeWork(byte[] trame)
        {
            if (_buffer == null)
                _buffer = new List<byte>();
            foreach (byte dataByte in trame)
            {
                _buffer.Add(dataByte);

                if (dataByte == 0xFF) // End of Data
                {
                    if (_buffer.Count >= 3)
                        switch (_buffer[0])
                        {

                            //Version du logiciel
                            case 0x08:
                                _buffer.Clear();
                                break;
                            //Version de la FPGA
                            case 0x09:
                                _buffer.Clear();
                                break;
                            // Reponse de linformation de la plaque
                            //10 1C < nombre de colonnes sur lordre des capteurs > <nombre de lignes sur lordre des capteurs >
                            //
                            //10 0A < Type de la matricel 0 = 88 , 1 = 1212, 2 = 1616, 50 = 88p, 52 = 8P >
                            case 0x0A:
                                // Whatever commande10Code is, the event is set below, so a
                                // synchronous query waiting on it returns true.
                                if (commande10Code == 2)
                                {
                                    App.CurrentContext.CurrentPlateSettings.NbLigne = _buffer[1];
                                    App.CurrentContext.CurrentPlateSettings.NbCol = _buffer[2];
                                }
                                if (commande10Code == 3)
                                {
                                    App.CurrentContext.CurrentPlateSettings.PlateType = _buffer[1];
                                }
                                if (commande10Code == 4)
                                {
                                    App.CurrentContext.CurrentPlateSettings.Distributor = _buffer[1];
                                }
                                if (commande10Code == 5 && _buffer.Count >= 23)
                                {
                                    App.CurrentContext.CurrentPlateSettings.Distributor = _buffer[1];
                                    App.CurrentContext.CurrentPlateSettings.PlateType = _buffer[3];
                                    App.CurrentContext.CurrentPlateSettings.NbLigne = _buffer[21];
                                    App.CurrentContext.CurrentPlateSettings.NbCol = _buffer[22];
                                }

                                _buffer.Clear();
                                autoEvent?.Set();
                                break;

                            //Reception du numero de version
                            case 0x0D:
                                var vers = _buffer[1] * 100 + _buffer[2];
                                Messenger.Default.Send(new BoardMsg { Text = vers.ToString() });
                                _firmvers = vers;
                                _buffer.Clear();
                                autoEvent?.Set();
                                break;

                            // 		0x0E -> Mode Demarrage acquisition en mode instantané
                            case 0x0E:
                                _buffer.Clear();
                                break;

                            case 0x0F:
                                // A frame of 10 bytes or fewer, or with bytes 5 and 6 both zero,
                                // counts as empty. It clears the source's current frame, or stops
                                // acquisition when no source is set. Otherwise it replaces the
                                // frame at CurrentPosition.
                                if (_buffer.Count <= 10 || (_buffer[5] == 0x00 && _buffer[6] == 0x00))
                                {
                                    if (_source != null)
                                        _source.ClearCurrentFrame();
                                    else
                                        Stop();
                                }
                                else
                                {
                                    _source.Frames[_source.CurrentPosition] = FrameService.CreateFrame(_buffer.ToArray(), 0, true);
                                }
                                _buffer.Clear();
                                break;

                            case 0x12:
                                // A count needs bytes 5 to 8, so shorter messages are dropped.
                                if (_buffer.Count < 9)
                                {
                                    _buffer.Clear();
                                    break;
                                }
                                _isDownloading = true;
                                // Reads a big-endian 32-bit count: for example, 0x00 0x01 0x86
                                // 0xA0 gives 100000.
                                _nbBytesWaited = ((uint)_buffer[5] << 24)
                                               | ((uint)_buffer[6] << 16)
                                               | ((uint)_buffer[7] << 8)
                                               | (_buffer[8]);
                                _buffer.Clear();

                                byte[] tr = { 0x10, 0xff };
                                // Sent after switching to download mode, so the chunks that follow
                                // go to ProgressiveDownloadWork.
                                SendBytes(tr);

                                break;
                            default:
                                break;
                        }
                    _buffer.Clear();

                }
            }
        }
    }

    /// <summary>
    /// Passed as AsyncState so OnDataReceived gets back both the socket and the buffer that
    /// BeginReceive filled.
    /// </summary>
    public class CSocketPacket
    {
        public System.Net.Sockets.Socket thisSocket;
        public byte[] dataBuffer = new byte[2000];
    }
}
