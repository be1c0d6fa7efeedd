// Stand-in for the SMU instrument (a device). It answers the program's commands as the instrument
// would, so the program can be run and tested without one:
//     dotnet run --project stubs/SimulatedSMU -- <port> [model]
// listens on 127.0.0.1:<port> (the program connects to 127.0.0.1 at that port), and
//     dotnet run --project stubs/SimulatedSMU -- <serial port> [model]
// serves a serial port instead (for example one end of a socat pseudo-terminal pair). model is
// what *IDN? names: SMU4201 (default) or SMU4001.

using SimulatedSMU;

if (args.Length < 1)
{
    Console.WriteLine("usage: SimulatedSMU <tcp port | serial port> [model]");
    return 1;
}

SimulatedInstrument instrument = new SimulatedInstrument(args.Length > 1 ? args[1] : "SMU4201");
using SimulatedSmuServer server = new SimulatedSmuServer(instrument);
if (int.TryParse(args[0], out int port))
{
    server.Start(port);
    Console.WriteLine($"Simulated {instrument.Model} listening on 127.0.0.1:{server.Port}. Press Ctrl+C to stop.");
}
else
{
    server.StartSerial(args[0]);
    Console.WriteLine($"Simulated {instrument.Model} serving {args[0]}. Press Ctrl+C to stop.");
}

ManualResetEventSlim stop = new ManualResetEventSlim();
Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    stop.Set();
};
stop.Wait();
return 0;
