using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using PlateStandIn;
using Teltenix.Moss.Droid.Services;
using Teltenix.Moss.Models;
using Teltenix.Moss.Services;
using Xunit;

namespace Teltenix.Moss.Tests
{
    /// <summary>The plate protocol rules the measures rest on, through the app's plate socket (port 5001) against
    /// the plate stand-in, or against a crafted recording where the stand-in cannot produce the case.</summary>
    public class PlateProtocolTests
    {
        /// <summary>
        /// The 48 × 48 grid leaves room for the rows and columns the recordings use, up to row 21.
        /// </summary>
        static ConnectivitySocket NewSocket()
        {
            Messenger.Reset();
            App.CurrentContext = new Context
            {
                CurrentPlateSettings = new PlateSettings { IpAdresse = "127.0.0.1", NbLigne = 48, NbCol = 48 },
                CurrentPatient = new Patient { Weight = 70 }, // the frames' figures are scaled by it
            };
            return new ConnectivitySocket();
        }

        /// <summary>A 0x0F frame whose window starts at (row, column 5) and claims w × h values.</summary>
        static byte[] PlateFrame(int row, int w, int h, params byte[] values) =>
            new byte[] { 0x0F, 0, 7, (byte)row, 5, (byte)w, (byte)h }.Concat(values).Append((byte)0xFF).ToArray();

        /// <summary>
        /// Appended after the last frame of each posture recording. The dynamic recording here has
        /// no such ending.
        /// </summary>
        static readonly byte[] PostureEnd = { 0xFF, 0xFF, 0xFF };

        /// <summary>Serves one connection on 127.0.0.1:5001: the acquisition command gets the recording, sent at once
        /// (posture) or announced by 0x12 with its byte count and sent on the app's 0x10 (dynamic).</summary>
        static async Task<List<Frame>> Download(byte[] recording, Action<ConnectivitySocket> start)
        {
            // Port 5001 is the app's plate port. The finally block stops the listener so the next
            // test can bind it again.
            var listener = new TcpListener(IPAddress.Loopback, 5001);
            listener.Start();
            try
            {
                var serve = Task.Run(async () =>
                {
                    using var client = await listener.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    var command = new List<byte>();
                    var buffer = new byte[256];
                    int n;
                    // Bytes accumulate until a 0xFF closes a command, then the buffer is cleared
                    // for the next one.
                    while ((n = await stream.ReadAsync(buffer)) > 0)
                        foreach (var b in buffer.Take(n))
                        {
                            command.Add(b);
                            if (b != 0xFF)
                                continue;
                            // A 0x0E command with a nonzero byte among bytes 1 to 4 is treated as
                            // an acquisition start. A 0x01 at byte 6 gets the dynamic reply: 0x12,
                            // four zeros and the length reversed to most-significant-first on a
                            // little-endian host.
                            if (command[0] == 0x0E && command.Skip(1).Take(4).Any(v => v != 0))
                                await stream.WriteAsync(command[6] == 0x01
                                    ? new byte[] { 0x12, 0, 0, 0, 0 }.Concat(BitConverter.GetBytes(recording.Length).Reverse()).Append((byte)0xFF).ToArray()
                                    : recording);
                            else if (command[0] == 0x10)
                                await stream.WriteAsync(recording);
                            command.Clear();
                        }
                });
                var socket = NewSocket();
                var source = new BoardBytesSource();
                socket.SetSource(source);
                start(socket);
                // Polls every 20 ms, for up to 10 seconds, until the first frames arrive.
                var clock = Stopwatch.StartNew();
                while (source.Frames.Count == 0 && clock.Elapsed < TimeSpan.FromSeconds(10))
                    await Task.Delay(20);
                Assert.NotEmpty(source.Frames);
                // WaitAsync throws if the connection is still open after 5 seconds, so a link left
                // open fails the test.
                await serve.WaitAsync(TimeSpan.FromSeconds(5)); // the app stopped the plate and closed the link
                return source.Frames;
            }
            finally { listener.Stop(); }
        }

        /// <summary>The row of each recorded frame's load (the summary frame at index 0 left out).</summary>
        static IEnumerable<int> LoadedRows(List<Frame> frames) =>
            frames.Skip(1).Select(f => Enumerable.Range(0, f.NbLigne).First(r => Enumerable.Range(0, f.NbCol).Any(c => f.Data[r, c] > 0)));

        [Fact]
        public async Task Download_FramesSplitOnTheirHeaderLength_OneCutShortIsSkipped()
        {
            // Values 50 and 60, then 70 in a frame cut short, then 80. The kept peak is 80.
            var recording = PlateFrame(10, 1, 2, 50, 60)
                .Concat(PlateFrame(11, 2, 2, 70))  // claims 4 values, ends after 1
                .Concat(PlateFrame(18, 1, 1, 80)).Concat(PostureEnd).ToArray();
            var frames = await Download(recording, s => s.StartPosturo(new SettingMeasure { Duration = 5, Freq = 40 }));
            // The cut frame's row 11 is missing, and the frame after it still arrives.
            Assert.Equal(new[] { 10, 18 }, LoadedRows(frames));
            Assert.Equal(80 * 255 / 80, frames[0].Data[18, 5]);
            // 60 × 255 / 80 = 191 in integer arithmetic. The summary frame at index 0 holds each
            // value scaled to the peak.
            Assert.Equal(60 * 255 / 80, frames[0].Data[10, 6]);
        }

        /// <summary>
        /// Twelve one-value frames on rows 10 to 21. Frequency 40 keeps all 12, 10 keeps every
        /// second one and 5 keeps every fourth.
        /// </summary>
        [Theory]
        [InlineData(5, new[] { 10, 14, 18 })]
        [InlineData(10, new[] { 10, 12, 14, 16, 18, 20 })]
        [InlineData(40, new[] { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21 })]
        public async Task Posture_FramesThinnedByFrequency(int freq, int[] rows)
        {
            var recording = Enumerable.Range(0, 12).SelectMany(k => PlateFrame(10 + k, 1, 1, 100)).Concat(PostureEnd).ToArray();
            var frames = await Download(recording, s => s.StartPosturo(new SettingMeasure { Duration = 5, Freq = freq }));
            Assert.Equal(rows, LoadedRows(frames));
        }

        [Fact]
        public async Task Dynamic_QuietFramesTrimmedAtBothEnds()
        {
            // Frames 0 and 3 at the start and 8 and 2 at the end are quiet. Only 25 and 40 must
            // survive.
            var peaks = new byte[] { 0, 3, 25, 40, 8, 2 };
            var recording = peaks.SelectMany((p, k) => PlateFrame(10 + k, 1, 1, p)).ToArray();
            var frames = await Download(recording, s => s.StartDynamic(new SettingMeasure { Duration = 1, Freq = 100 }));
            // The two loud frames are kept, each scaled to the recording's peak (40).
            Assert.Equal(new[] { 25 * 255 / 40, 255 }, frames.Skip(1).Select(f => (int)f.Data.Cast<byte>().Max()));
        }

        [Fact]
        public void Queries_0AReadByTheirQueryCode_VersionFrom0D()
        {
            var server = new PlateServer(TextWriter.Null) { Rows = 30, Cols = 44, PlateType = 15, Distributor = 7, FirmwareMajor = 3, FirmwareMinor = 7 };
            server.Start(5001);
            var socket = NewSocket();
            try
            {
                var plate = App.CurrentContext.CurrentPlateSettings = new PlateSettings { IpAdresse = "127.0.0.1" };
                Assert.True(socket.AskSizeMatrixSynch());
                // The size query must set only rows and columns, leaving type and distributor at
                // 0.
                Assert.Equal((30, 44, 0, 0), (plate.NbLigne, plate.NbCol, plate.PlateType, plate.Distributor));
                Assert.True(socket.AskTypePlateSynch());
                // The type query sets type 15, whose setter brings DimCap 0.8, as ModelsTests
                // shows.
                Assert.Equal((30, 44, 15, 0, 0.8), (plate.NbLigne, plate.NbCol, plate.PlateType, plate.Distributor, plate.DimCap));
                Assert.True(socket.AskSeller());
                Assert.Equal((30, 44, 15, 7), (plate.NbLigne, plate.NbCol, plate.PlateType, plate.Distributor));

                // A fresh settings object, so the combined query must fill all four values by
                // itself.
                plate = App.CurrentContext.CurrentPlateSettings = new PlateSettings { IpAdresse = "127.0.0.1" };
                Assert.True(socket.AskSellerTypeAndSize());
                Assert.Equal((30, 44, 15, 7), (plate.NbLigne, plate.NbCol, plate.PlateType, plate.Distributor));

                var versions = new List<string>();
                Messenger.Default.Register<BoardMsg>(this, m => versions.Add(m.Text));
                // Firmware 3.7 is returned as 307, and the same figure is posted in a BoardMsg.
                Assert.Equal(307, socket.AskVersionSynch());
                Assert.Contains("307", versions);

                // The socket must open a new link by itself for the next query.
                server.Stop(); // the plate closes the link: the next query opens a new one
                server = new PlateServer(TextWriter.Null) { FirmwareMajor = 3, FirmwareMinor = 8 };
                server.Start(5001);
                Thread.Sleep(300);
                // The new server reports firmware 3.8, giving 308.
                Assert.Equal(308, socket.AskVersionSynch());
            }
            finally
            {
                // Both are stopped even on failure so port 5001 is free for other tests.
                socket.Stop();
                server.Stop();
            }
        }
    }
}
