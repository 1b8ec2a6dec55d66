// The caller's part: hand the driver a connection to the unit (here the stand-in), register,
// print the unit's state as it arrives, then send a few commands.
using RalveLin;
using Serilog;
using Series5Unit;

Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

var unit = new Series5UnitStandIn();
var driver = new VisionarySolutionsSeries5Driver(unit);
// Completed by the AudioInfoChanged handler. The program waits on it after Register, so the
// commands go out only after the first AudioInfo event has arrived.
var snapshot = new TaskCompletionSource();

// Prints every public property of the event args by reflection, as Name=Value pairs joined by
// commas, so one helper serves every handler below.
void Print(string name, object state) =>
    Console.WriteLine($"{name}: {string.Join(", ", state.GetType().GetProperties().Select(p => $"{p.Name}={p.GetValue(state)}"))}");
driver.DeviceChanged += (_, e) => Print("Device", e);
driver.IpChanged += (_, e) => Print("Ip", e);
driver.StreamChanged += (_, e) => Print("Stream", e);
driver.VideoChanged += (_, e) => Print("Video", e);
driver.VideoWallChanged += (_, e) => Print("VideoWall", e);
driver.GpioChanged += (_, e) => Print("Gpio", e);
driver.IrChanged += (_, e) => Print("Ir", e);
driver.AudioChanged += (_, e) => Print("Audio", e);
driver.UsbChanged += (_, e) => Print("Usb", e);
driver.VideoTimingChanged += (_, e) => Print("VideoTiming", e);
// TrySetResult is used rather than SetResult, because a later AudioInfo event would make SetResult
// throw on the already completed source.
driver.AudioInfoChanged += (_, e) => { Print("AudioInfo", e); snapshot.TrySetResult(); };

driver.Register();
// WaitAsync throws TimeoutException if no AudioInfo event arrives within ten seconds, which ends
// the program before any command is sent.
await snapshot.Task.WaitAsync(TimeSpan.FromSeconds(10));

Console.WriteLine($"SetHostIpAddress 127.0.0.12: {await driver.SetHostIpAddress("127.0.0.12")}");
// This address has an octet above 255; the tests expect false for it and expect the host to stay
// unchanged.
Console.WriteLine($"SetHostIpAddress 127.0.0.300: {await driver.SetHostIpAddress("127.0.0.300")}");
Console.WriteLine($"SetOsdText: {await driver.SetOsdText("Lobby display")}");
Console.WriteLine($"SendCecCommand: {await driver.SendCecCommand("40:04")}");
Console.WriteLine($"SetGpioOut 1: {await driver.SetGpioOut(1, true)}");

driver.Unregister();
Log.CloseAndFlush();
