// Stand-in for the pressure plate (a device): a TCP server on 127.0.0.1 that answers the commands the app's
// plate socket sends. Every command and every reply ends with 0xFF (and holds no other 0xFF):
//   0A addr len         read len bytes of the plate's info memory at addr -> 0A <bytes> FF
//                       (08 distributor, 0A plate type, 1C rows, 1D columns)
//   0D 04 / 0D 05       firmware version -> 0D major minor FF / FPGA version -> 09 version FF
//   0E p p p p m d n n x  acquisition: p = period in 50 MHz ticks (0 = stop), m = 04 posture recording,
//                       d = 01 dynamic recording, else live; n n = frame count of a recording; x unused
//   10                  acknowledges a 0x12 announcement: the recorded frames follow
//   11                  sleep
// Frames (0x0F) come from FootModel. Live: sent at the command's rate until stopped. Dynamic: after the
// recording time, 12 00 00 00 00 <byte count, big-endian> FF, then on 10 FF exactly that many bytes (the frames,
// zero-padded when the count would contain a 0xFF byte). Posture: after the recording time, the frames then FF FF FF.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace PlateStandIn;

public sealed class PlateServer
{
    public const int DefaultPort = 5001;
    const double ClockHz = 50_000_000;

    /// <summary>Plate type 19, for which PlateSettings sets DimCap 1 (1 cm cells): 48 × 48 cells, square as the
    /// app's 90° turn of dynamic frames needs.</summary>
    public byte PlateType { get; set; } = 19;
    public byte Distributor { get; set; } = 2;
    public byte Rows { get; set; } = 48;
    public byte Cols { get; set; } = 48;
    public byte FirmwareMajor { get; set; } = 2;
    public byte FirmwareMinor { get; set; } = 5;
    public byte FpgaVersion { get; set; } = 3;
    /// <summary>Time the plate takes to answer a query, as over Wi-Fi (the app sets up its wait before
    /// sending).</summary>
    public int ReplyLatencyMs { get; set; } = 5;

    public int Port { get; private set; }
    public bool IsAsleep { get; private set; }

    readonly TextWriter _out;
    readonly List<string> _log = new();
    readonly List<Session> _sessions = new();
    TcpListener? _listener;
    CancellationTokenSource? _cts;
    int _connections, _steps;

    public PlateServer(TextWriter? output = null) => _out = output ?? Console.Out;

    /// <summary>Every log line so far (one per command received, one per reply or data sent).</summary>
    public IReadOnlyList<string> LogLines { get { lock (_log) return _log.ToArray(); } }

    /// <summary>Listens on 127.0.0.1 only; port 0 picks a free port. Returns the port.</summary>
    public int Start(int port = DefaultPort)
    {
        _cts = new CancellationTokenSource();
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        Log($"listening on 127.0.0.1:{Port} (type {PlateType}, distributor {Distributor}, {Rows}x{Cols}, firmware {FirmwareMajor}.{FirmwareMinor})");
        _ = AcceptLoop(_cts.Token);
        return Port;
    }

    public void Stop()
    {
        _cts?.Cancel();
        _listener?.Stop();
        lock (_sessions)
            foreach (var s in _sessions)
                s.Client.Close();
        Log("stopped");
    }

    void Log(string line)
    {
        line = $"{DateTime.Now:HH:mm:ss.fff} plate: {line}";
        lock (_log) _log.Add(line);
        lock (_out) _out.WriteLine(line);
    }

    static string Hex(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));

    sealed class Session
    {
        public required TcpClient Client;
        public required int Id;
        public CancellationTokenSource? Work;
        public TaskCompletionSource? Ack;
    }

    async Task AcceptLoop(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                var client = await _listener!.AcceptTcpClientAsync(ct);
                var s = new Session { Client = client, Id = Interlocked.Increment(ref _connections) };
                lock (_sessions) _sessions.Add(s);
                _ = Task.Run(() => Serve(s, ct));
            }
        }
        catch (Exception) when (ct.IsCancellationRequested) { }
    }

    /// <summary>Reads commands (bytes up to each 0xFF) until the app closes the connection.</summary>
    async Task Serve(Session s, CancellationToken ct)
    {
        Log($"#{s.Id} connected from {s.Client.Client.RemoteEndPoint}");
        var command = new List<byte>();
        var buffer = new byte[256];
        try
        {
            var stream = s.Client.GetStream();
            int n;
            while ((n = await stream.ReadAsync(buffer, ct)) > 0)
                for (int i = 0; i < n; i++)
                {
                    command.Add(buffer[i]);
                    if (buffer[i] != 0xFF)
                        continue;
                    Handle(s, command.ToArray(), ct);
                    command.Clear();
                }
        }
        catch (Exception) { }
        EndWork(s, "connection closed");
        lock (_sessions) _sessions.Remove(s);
        s.Client.Close();
        Log($"#{s.Id} disconnected");
    }

    void Send(Session s, byte[] bytes)
    {
        lock (s) s.Client.GetStream().Write(bytes);
    }

    void Reply(Session s, string what, params byte[] bytes)
    {
        Thread.Sleep(ReplyLatencyMs);
        Send(s, bytes);
        Log($"#{s.Id}   -> {what}: {Hex(bytes)}");
    }

    void Handle(Session s, byte[] cmd, CancellationToken ct)
    {
        if (cmd.Length < 2)
            return;
        Log($"#{s.Id} <- {Hex(cmd)}");
        if (IsAsleep && cmd[0] != 0x11)
        {
            IsAsleep = false;
            Log($"#{s.Id}   wakes up");
        }
        switch (cmd[0])
        {
            case 0x0A when cmd.Length >= 4:
                Reply(s, $"info memory, {cmd[2]} byte(s) at 0x{cmd[1]:X2}", [0x0A, .. InfoMemory().Skip(cmd[1]).Take(cmd[2]), 0xFF]);
                break;
            case 0x0D when cmd[1] == 0x04:
                Reply(s, $"firmware version {FirmwareMajor}.{FirmwareMinor}", 0x0D, FirmwareMajor, FirmwareMinor, 0xFF);
                break;
            case 0x0D when cmd[1] == 0x05:
                Reply(s, $"FPGA version {FpgaVersion}", 0x09, FpgaVersion, 0xFF);
                break;
            case 0x0E when cmd.Length >= 11:
                Acquisition(s, cmd, ct);
                break;
            case 0x10:
                Log($"#{s.Id}   download acknowledged");
                s.Ack?.TrySetResult();
                break;
            case 0x11:
                EndWork(s, "sleep");
                IsAsleep = true;
                Log($"#{s.Id}   plate asleep");
                break;
            default:
                Log($"#{s.Id}   unknown command, ignored");
                break;
        }
    }

    /// <summary>Address 0x08 distributor, 0x0A plate type, 0x1C rows, 0x1D columns; the rest zero.</summary>
    byte[] InfoMemory()
    {
        var memory = new byte[0x40];
        memory[0x08] = Distributor;
        memory[0x0A] = PlateType;
        memory[0x1C] = Rows;
        memory[0x1D] = Cols;
        return memory;
    }

    void EndWork(Session s, string why)
    {
        var work = Interlocked.Exchange(ref s.Work, null);
        if (work == null)
            return;
        work.Cancel();
        Log($"#{s.Id}   acquisition ended ({why})");
    }

    void Acquisition(Session s, byte[] cmd, CancellationToken ct)
    {
        uint ticks = (uint)(cmd[1] << 24 | cmd[2] << 16 | cmd[3] << 8 | cmd[4]);
        EndWork(s, ticks == 0 ? "stop" : "new 0x0E command");
        if (ticks == 0)
        {
            Log($"#{s.Id}   stop");
            return;
        }
        double rate = ClockHz / ticks;
        int count = cmd[7] << 8 | cmd[8];
        var work = CancellationTokenSource.CreateLinkedTokenSource(ct);
        s.Work = work;
        var token = work.Token;
        if (cmd[5] == 0x04)
        {
            Log($"#{s.Id}   posture recording: {count} frames at {rate:0.#} Hz ({count / rate:0.##} s)");
            _ = Task.Run(() => Record(s, rate, count, posture: true, work));
        }
        else if (cmd[6] == 0x01)
        {
            Log($"#{s.Id}   dynamic recording: {count} frames at {rate:0.#} Hz ({count / rate:0.##} s)");
            _ = Task.Run(() => Record(s, rate, count, posture: false, work));
        }
        else
        {
            Log($"#{s.Id}   live frames at {rate:0.#} Hz");
            _ = Task.Run(() => Live(s, rate, token));
        }
    }

    async Task Live(Session s, double rate, CancellationToken ct)
    {
        var feet = new FootModel(Rows, Cols);
        var clock = Stopwatch.StartNew();
        int frames = 0;
        long bytes = 0;
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1 / rate));
            do
            {
                var frame = FootModel.Encode(feet.Standing(clock.Elapsed.TotalSeconds), frames++);
                Send(s, frame);
                bytes += frame.Length;
            } while (await timer.WaitForNextTickAsync(ct));
        }
        catch (Exception) { }
        Log($"#{s.Id}   -> {frames} live frames ({bytes} bytes)");
    }

    /// <summary>Records count frames (the time they take at the rate), then sends them the dynamic or the
    /// posture way. A dynamic recording is one step, left foot and right foot in turn.</summary>
    async Task Record(Session s, double rate, int count, bool posture, CancellationTokenSource work)
    {
        var ct = work.Token;
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(count / rate), ct);
            var feet = new FootModel(Rows, Cols);
            bool leftFoot = Interlocked.Increment(ref _steps) % 2 == 1;
            var data = new List<byte>();
            for (int k = 0; k < count; k++)
            {
                double t = k / rate;
                // The step: foot down 0.15 s into the recording, 0.7 s of contact.
                var grid = posture ? feet.Standing(t) : feet.Step((t - 0.15) / 0.7, leftFoot);
                data.AddRange(FootModel.Encode(grid, k));
            }
            if (posture)
            {
                data.AddRange(new byte[] { 0xFF, 0xFF, 0xFF });
                Send(s, data.ToArray());
                Log($"#{s.Id}   -> {count} posture frames + FF FF FF ({data.Count} bytes)");
                return;
            }
            while (BitConverter.GetBytes(data.Count).Contains((byte)0xFF))
                data.Add(0x00);
            int n = data.Count;
            s.Ack = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Reply(s, $"recording done, {n} bytes to download", 0x12, 0, 0, 0, 0,
                (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n, 0xFF);
            await s.Ack.Task.WaitAsync(ct);
            Send(s, data.ToArray());
            Log($"#{s.Id}   -> {count} dynamic frames of the {(leftFoot ? "left" : "right")} foot ({n} bytes)");
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            Log($"#{s.Id}   recording not sent: {ex.Message}");
        }
        catch (Exception) { }
        finally
        {
            // Done: a later stop command has nothing left to end.
            Interlocked.CompareExchange(ref s.Work, null, work);
        }
    }
}
