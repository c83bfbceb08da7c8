/*
 * Each test loads the sample devices file into the simulated registry, finds devices through the
 * SDK's discovery calls by serial number, and wraps them in the property classes the windows use.
 * Assertions then read the simulated device back through SimDevices.All, so a value set through a
 * property class is checked at the device and not only in the object that set it. The learn tests
 * pair one device's output with another's learning event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ObvaRo;
using ObvaRo.DeviceManager.ObvaRo3;
using ObvaRo.DeviceManager.ObvaRo4;
using ObvaRo.DeviceManager.ObvaRoProperties;
using ObvaRo.DeviceManager.RRX;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.DragDrop;
using ObvaRo.IR;
using ObvaRo.Module;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.Simulation;
using ObvaRo.Util;
using Xunit;
using HwFwProp = ObvaRo.DeviceManager.ObvaRoProperties.Enums.HwFwProp;
using HwFwPropCat = ObvaRo.DeviceManager.ObvaRoProperties.Enums.HwFwPropCat;

/// <summary>
/// What the WPF device windows (IR Input + Output, Hardware/Firmware Info) rest on, without WPF: the rows they list,
/// the property classes they write through, and the IR learn/output loop. Devices: stubs/devices.sample.json.
/// </summary>
public class DeviceWindowTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, and Load parses a fresh device list each time,
    /// so names and addresses changed by one test do not carry into the next. Load also starts the
    /// 500 ms file poll.
    /// </summary>
    public DeviceWindowTests()
    {
        SimDevices.Load(TestFiles.Sample);
    }

    /// <summary>
    /// Disposes the poll timer that Load started; without this, each test would leave a timer
    /// running.
    /// </summary>
    public void Dispose() => SimDevices.StopWatching();

    /// <summary>
    /// Reads the simulated state, including devices no longer in the file; Single fails the test
    /// unless exactly one device read has this serial.
    /// </summary>
    private static SimDevice Sim(int serial) => SimDevices.All.Single(d => d.SerialNumber == serial);

    /// <summary>
    /// Searches the three discovery lists in this order and takes the first location with the
    /// serial; First throws if none has it.
    /// </summary>
    private static LocationInfo Location(int serial) =>
        ObvaRo3USBImpl.FindDevices().Concat(ObvaRo4IPStreamIO.FindDevices()).Concat(ModuleAdaptor.FindDevices()).First(l => l.SerialNumber == serial);

    /// <summary>
    /// Each read of these properties runs discovery again and calls GetObvaRo, which is why tests
    /// that use a device more than once keep it in a local.
    /// </summary>
    private static IObvaRo3 Rr3 => (IObvaRo3)Location(30001).GetObvaRo();
    private static IObvaRo4 MkI => (IObvaRo4)Location(10001).GetObvaRo();
    private static IObvaRo4 Mk3XPort => (IObvaRo4)Location(10003).GetObvaRo();
    private static IObvaRo4 Mk3Usb => (IObvaRo4)Location(40001).GetObvaRo();
    private static IObvaRo4_IV Xs => (IObvaRo4_IV)Location(20001).GetObvaRo();
    /// <summary>
    /// Single requires exactly one ObvaRo-X on USB among the discovered devices.
    /// </summary>
    private static ObvaRoX RrxUsb => ObvaRoX.GetInstance(ObvaRoXUsbDevice.FindDevices().Single());

    private static NodeSetup XPortSetup(int serial)
    {
        // The setup data is read before the node setup is handed to a property class.
        var setup = new NodeSetup((ObvaRo4XPortLocationInfo)Location(serial));
        setup.GetSetupData();
        return setup;
    }

    // --- The rows parse into the enums the windows parse them into ---

    // RR3IrIOWindow.Rr3PropChanged, RR4IrIOWindow.Rr4PropChanged, RRXIrIOWindow.RrxPropChanged
    private static T IrIO<T>(string label) => (T)Enum.Parse(typeof(T), new Regex("[^a-zA-Z]").Replace(label, ""));

    /// <summary>
    /// For enums without negative values, Enum.GetValues lists the values in the same order that
    /// OrderBy gives the parsed rows, so Assert.Equal compares the two as sequences: a missing row
    /// or one listed twice fails it.
    /// </summary>
    private static List<T> All<T>() => Enum.GetValues(typeof(T)).Cast<T>().ToList();

    [Fact]
    public void IrIORowsCoverEveryPropertyOfTheirWindow()
    {
        // IrIO drops every non-letter before Enum.Parse, so "End of Signal Timeout" becomes
        // "EndofSignalTimeout". Parse throws on a label that matches no name, and that throw fails
        // Assert.All.
        var rr3 = new IrIOPropertyItems(new RR3IrIOProperties(Rr3));
        Assert.All(rr3, r => IrIO<rr3IrIOPropCat>(r.PropCat));
        Assert.Equal(All<rr3IrIOProp>(), rr3.Select(r => IrIO<rr3IrIOProp>(r.Prop)).OrderBy(p => p));

        var xs = new IrIOPropertyItems(new RR4XSIrIOProperties(Xs));
        Assert.All(xs, r => IrIO<rr4IrIOPropCat>(r.PropCat));
        Assert.Equal(All<rr4IrIOProp>(), xs.Select(r => IrIO<rr4IrIOProp>(r.Prop)).OrderBy(p => p));
        Assert.Equal(RR4XSIrIOProperties.IrDisplayMode.Off,   // the window parses the shown value back
            Enum.Parse(typeof(RR4XSIrIOProperties.IrDisplayMode), (string)xs.Single(r => IrIO<rr4IrIOProp>(r.Prop) == rr4IrIOProp.IRDisplayMode).PropValue));
        // The MK-III on USB uses the plain RR4 class, whose rows are expected to cover every
        // rr4IrIOProp except IRDisplayMode.
        Assert.Equal(All<rr4IrIOProp>().Where(p => p != rr4IrIOProp.IRDisplayMode),
            new IrIOPropertyItems(new RR4IrIOProperties(Mk3Usb)).Select(r => IrIO<rr4IrIOProp>(r.Prop)).OrderBy(p => p));

        var rrx = new IrIOPropertyItems(new RRXIrIOProperties(RrxUsb));
        Assert.All(rrx, r => IrIO<rrxIrIOPropCat>(r.PropCat));
        Assert.Equal(All<rrxIrIOProp>(), rrx.Select(r => IrIO<rrxIrIOProp>(r.Prop)).OrderBy(p => p));
    }

    // RR4HwFwInfoWindow.Rr4PropChanged and RRXHwFwInfoWindow.RrxPropChanged (the position digits go for module categories only;
    // the other categories have none)
    private static string PropName(RRProp r) => r.Prop.ToUpper().Replace(":", "").Replace(" ", "_");
    /// <summary>
    /// PropName turns "IP Address:" into "IP_ADDRESS". CatName also strips digits and hyphens
    /// before doing the same, so "Global Configuration" becomes "GLOBAL_CONFIGURATION".
    /// </summary>
    private static string CatName(RRProp r) => Regex.Replace(r.PropCat, @"[\d-]", string.Empty).ToUpper().Replace(": ", "").Replace(" ", "_");

    [Fact]
    public void HwFwRowsThatCanBeChangedParseIntoHwFwPropAndCategory()
    {
        var xsProps = new RR4XSHwFwProperties(Xs);
        var xs = new HwFwPropertyItems(xsProps);
        // The item list is built empty from the properties and filled only by GetRr4Info or
        // GetRrxInfo.
        xs.GetRr4Info(xsProps);
        var mk3Props = new RR4XPortHwFwProperties(Mk3XPort, XPortSetup(10003));
        var mk3 = new HwFwPropertyItems(mk3Props);
        mk3.GetRr4Info(mk3Props);
        var rrxProps = new RRXHwFwProperties(RrxUsb);
        var rrx = new HwFwPropertyItems(rrxProps);
        rrx.GetRrxInfo(rrxProps);

        var rows = xs.Concat(mk3).Concat(rrx).ToList();
        // Only the XS and ObvaRo-X lists are checked for module category errors; the MK-III list
        // is not.
        Assert.Empty(xs.ModulePropCatErrors.Concat(rrx.ModulePropCatErrors));
        // a row the user can change is subscribed (its Prop is an HwFwProp) and its category parses
        Assert.All(rows.Where(r => r.PropType != RRProp.PropTypeEnum.ReadOnly), r => Assert.True(Enum.IsDefined(typeof(HwFwProp), PropName(r)), r.Prop));
        // Only rows whose name is an HwFwProp need a category that parses.
        Assert.All(rows.Where(r => Enum.IsDefined(typeof(HwFwProp), PropName(r))), r => Enum.Parse(typeof(HwFwPropCat), CatName(r)));
        // every case the windows handle has its row
        Assert.Equal(All<HwFwProp>(), rows.Where(r => r.PropType != RRProp.PropTypeEnum.ReadOnly)
            .Select(r => (HwFwProp)Enum.Parse(typeof(HwFwProp), PropName(r))).Distinct().OrderBy(p => p));
    }

    [Fact]
    public void HwFwRowsFollowTheIrNetBoxType()
    {
        var mkI = new RR4XPortHwFwProperties(MkI, XPortSetup(10001));   // no global configuration, network via the XPort
        var mkIRows = new HwFwPropertyItems(mkI);
        mkIRows.GetRr4Info(mkI);
        Assert.Null(mkI.GlobalConfig);
        Assert.DoesNotContain(mkIRows, r => r.PropCat == "Global Configuration");
        // The row holds an IPAddress object and not text, and it is compared by address.
        Assert.Contains(mkIRows, r => r.Prop == "IP Address:" && r.PropValue.Equals(IPAddress.Parse("127.0.0.11")));

        // A USB MK-III has no XPort, so no node setup is passed.
        var usb = new RR4XPortHwFwProperties(Mk3Usb, null);   // USB MK-III: global configuration, no XPort
        var usbRows = new HwFwPropertyItems(usb);
        usbRows.GetRr4Info(usb);
        Assert.Contains(usbRows, r => r.PropCat == "Global Configuration");
        Assert.DoesNotContain(usbRows, r => r.PropCat == "Network Information");
    }

    // --- Changing a row's value reaches the simulated device ---

    [Fact]
    public void IrIOChangesReachTheDevice()
    {
        var row = new IrIOPropertyItems(new RR3IrIOProperties(Rr3)).First();
        object changed = null;
        // Setting PropValue raises DataChanged with the row itself as the sender.
        row.DataChanged += sender => changed = sender;   // the windows act on the row that raised it
        row.PropValue = "64";
        Assert.Same(row, changed);

        // The object initializer writes through each setter; the simulated device is read right
        // afterwards with no further call.
        var rr3 = new RR3IrIOProperties(Rr3)
        {
            MaxLengths = 64, SignalMemSize = 2048, PeriodsForModFreq = 12, LengthDelta = 7, EndOfSignalTimeout = 75.5, MinPauseSize = 4.5, HiSpeedMode = true
        };
        var s = Sim(30001);
        Assert.Equal((64, 2048, 12, 7, 75.5, 4.5, true),
            (s.MaxNumLengths, s.SignalMemorySize, s.ModFreqPeriodsToMeasure, s.LengthMeasurementDelta, s.EndOfSignalTimeout, s.MinPauseSize, s.HiSpeedMode));
        // A new row list built from the same properties shows the value formatted with the current
        // culture, and the expected text is formatted the same way.
        Assert.Contains(new IrIOPropertyItems(rr3), r => r.Prop == "End of Signal Timeout" && (string)r.PropValue == 75.5.ToString("F1"));

        // The object is created only to run the DisplayMode setter.
        new RR4XSIrIOProperties(Xs) { DisplayMode = RR4XSIrIOProperties.IrDisplayMode.Signal };
        Assert.Equal((int)RR4XSIrIOProperties.IrDisplayMode.Signal, Sim(20001).IrDisplayMode);
        new RRXIrIOProperties(RrxUsb) { SignalMemSize = 4096 };
        Assert.Equal(4096, Sim(50001).SignalMemorySize);
    }

    private static NetworkProps Static(string ip) => new NetworkProps
    {
        IpAssignment = NetworkProps.IpEnum.Static, IpAddress = IPAddress.Parse(ip), SubnetMask = IPAddress.Parse("255.255.0.0"), GatewayAddress = IPAddress.Parse("127.0.0.1")
    };

    [Fact]
    public void Rr4XSChangesReachTheDevice()
    {
        var xs = new RR4XSHwFwProperties(Xs);
        bool renamed = false;
        xs.NameChanged += () => renamed = true;
        xs.DeviceName = "Lab 3 irNetBox";
        Assert.True(renamed);
        Assert.Equal("Lab 3 irNetBox", Sim(20001).Name);

        // Year 30 is read as 2030, so these bytes give 2030-01-02 03:04:05. The 10-second range
        // allows for the device clock running between setting and reading.
        xs.Clock = new byte[] { 5, 4, 3, 2, 1, 30 };   // second, minute, hour, day, month, year
        Assert.InRange(xs.InitialDeviceTime, new DateTime(2030, 1, 2, 3, 4, 5), new DateTime(2030, 1, 2, 3, 4, 15));

        xs.IpAssignment = NetworkProps.IpEnum.Dynamic;
        // On the simulated device, Dynamic reads as 1 and Static as 0 (checked below).
        Assert.Equal(1, (int)Sim(20001).IpAssignment);
        xs.NetworkProps = Static("127.0.0.44");   // the device now answers at the new address
        // Sim finds the device by serial, so it still finds it after the address changes.
        Assert.Equal((0, "127.0.0.44", "255.255.0.0"), ((int)Sim(20001).IpAssignment, Sim(20001).IPAddress.ToString(), Sim(20001).SubnetMask.ToString()));
    }

    [Fact]
    public void Rr4XPortChangesReachTheDevice()
    {
        var p = new RR4XPortHwFwProperties(Mk3XPort, XPortSetup(10003))
        {
            ModFrequencyOffset = -20, Led = RR4XPortHwFwProperties.LedEnum.Flash, LedModeDisabled = true,
            DacMappingLow = 100, DacMappingMedium = 200, DacMappingHigh = 300, DacLimitsLow = 50, DacLimitsHigh = 4000
        };
        var s = Sim(10003);
        Assert.Equal((-20, (int)RR4XPortHwFwProperties.LedEnum.Flash, true), (s.ModFrequencyOffset, s.LedIdleMode, s.LedIdleModeDisabled));
        // The mapping values are low, medium and high, followed by the low and high limits.
        Assert.Equal(new[] { 100, 200, 300, 50, 4000 }, s.DacMapping.Concat(s.DacLimits));

        p.IpAssignment = NetworkProps.IpEnum.Dynamic;
        Assert.Equal(1, (int)s.IpAssignment);
        p.NetworkProps = Static("127.0.0.45");
        Assert.Equal("127.0.0.45", s.IPAddress.ToString());
    }

    [Fact]
    public void RrxChangesReachTheDevice()
    {
        var rrx = RrxUsb;
        var p = new RRXHwFwProperties(rrx);
        bool renamed = false;
        p.NameChanged += () => renamed = true;
        p.DeviceName = "Bench ObvaRo-X";
        Assert.True(renamed);
        Assert.Equal("Bench ObvaRo-X", Sim(50001).Name);

        // Worked through the stub's RRXLedColourUtil: colour 25 gives hue 90°, and brightness 80
        // gives v = 204, x = 102, so RGB is (102, 204, 0). Converting back, green is the largest
        // at 204 with a range of 204; hue = 2 − 102/204 = 1.5, and 1.5 × 60 = 90, 90 / 3.6 = 25.
        // Brightness is 204 × 100 / 255 = 80.
        byte[] rgb = RRXLedColourUtil.CalculateColourBytes(25, 80);   // what the window's LED sliders send
        rrx.SetLedColor(rgb[0], rgb[1], rgb[2], false);
        // Fresh property objects read the colour back from the device instead of from the object
        // that set it.
        Assert.Equal((25, 80), (new RRXHwFwProperties(rrx).LedColourValue, new RRXHwFwProperties(rrx).LedBrightnessValue));

        p.IpAssignment = NetworkProps.IpEnum.Dynamic;
        Assert.Equal(1, (int)Sim(50001).IpAssignment);
        p.NetworkProps = Static("127.0.0.46");
        // Read back through the properties object, not the simulated device.
        Assert.Equal("127.0.0.46", p.NetworkProps.IpAddress.ToString());
    }

    // --- Learn on one device what another outputs ---

    private static readonly ModulatedSignal Signal = new ModulatedSignal
    {
        Name = "Power", ModulationFrequency = 38000, Lengths = new[] { 560, 1690, 9000, 4500 }, Data = new byte[] { 2, 3, 0, 1, 0, 0, 0, 1, 0 }
    };

    /// <summary>
    /// The handler is attached before learning starts, so an event raised during GetModulatedSignal
    /// is not lost. The BlockingCollection takes events from any thread, and the finally block
    /// detaches the handler even when the assertion fails.
    /// </summary>
    private static SignalEventArgs Learn(IObvaRo3 learner, int timeout, Action meanwhile)
    {
        var events = new BlockingCollection<SignalEventArgs>();
        EventHandler<SignalEventArgs> handler = (sender, e) => events.Add(e);
        learner.LearningSignalIn += handler;
        try
        {
            learner.GetModulatedSignal(timeout);
            meanwhile();
            // Waits up to 5 seconds for the first event; later events are left in the collection.
            Assert.True(events.TryTake(out var args, 5000), "no learning event");
            return args;
        }
        finally
        {
            learner.LearningSignalIn -= handler;
        }
    }

    [Fact]
    public void SignalOutputByOneDeviceIsLearnedByAnother()
    {
        var xs = Xs;
        xs.SetAllIROutputsEnabled(true);   // the RR4 window sends only with an output selected
        // The RR3 learns while the XS outputs the signal from inside Learn, after learning has
        // started.
        var args = Learn(Rr3, 0, () => xs.OutputModulatedSignal(Signal));
        Assert.Equal(SignalEventAction.SignalCaptured, args.Action);
        var learned = new IrPacketDragDropDataObject { IRPacket = (IRPacket)args.ModulatedSignal };   // as the windows keep it
        Assert.Equal(Signal, learned.IRPacket);

        // Rr3 here is a new device object from discovery; this time the ObvaRo-X learns.
        var back = Learn(RrxUsb, 0, () => Rr3.OutputModulatedSignal(learned.IRPacket));   // and it can be sent on
        Assert.Equal(Signal, back.ModulatedSignal);
    }

    [Fact]
    public void LearningEndsInCancelOrTimeoutWithoutASignal()
    {
        // Kept in a local so the cancel goes to the same object that is learning.
        var rr3 = Rr3;
        Assert.Equal(SignalEventAction.Cancel, Learn(rr3, 0, rr3.CancelSignalInput).Action);   // dialog closed without a signal
        // Nothing is output during a 100 ms timeout, so the event comes with no signal.
        var timedOut = Learn(rr3, 100, () => { });
        Assert.Equal(SignalEventAction.Timeout, timedOut.Action);
        Assert.Null(timedOut.ModulatedSignal);
    }
}
