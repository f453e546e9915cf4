// Stand-in for the pressure plate (a device): starts the plate server on 127.0.0.1 and runs it until Ctrl+C.
// Port: first argument, else the MOSS_PLATE_PORT environment variable, else 5001.
using PlateStandIn;

var port = args.Length > 0 ? int.Parse(args[0])
    : int.TryParse(Environment.GetEnvironmentVariable("MOSS_PLATE_PORT"), out var p) ? p : PlateServer.DefaultPort;
var server = new PlateServer();
server.Start(port);
var quit = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => quit.Set();
quit.Wait();
server.Stop();
