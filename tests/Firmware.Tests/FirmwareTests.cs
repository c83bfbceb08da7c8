// Firmware update jobs: BulkInstallDialog, FirmwareInstallDialog and FirmwareInstallation onto simulated devices.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObvaRo;
using ObvaRo.DeviceManager;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.Gui;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.Simulation;
using ObvaRo.USB;
using Xunit;
using DM = ObvaRo.DeviceManager.MainWindow.DeviceManager;

/// <summary>
/// Runs firmware installs against simulated devices without starting the program. Each test either
/// shows the bulk dialog or calls FirmwareInstallation directly, with Drive answering every window
/// that appears.
/// </summary>
public class FirmwareTests : IDisposable
{
    /// <summary>
    /// The exact incompatibility message box as Drive records it, caption and text.
    /// </summary>
    private const string Incompatible = "Firmware Installation Failed: The selected firmware is not compatible with the current firmware.";
    /// <summary>
    /// The folder holding the solution file, found by walking up from the test output folder.
    /// </summary>
    private static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    /// <summary>
    /// The folder whose files the local site serves.
    /// </summary>
    private static readonly string Site = Path.Combine(Root, "stubs", "VendorSite", "site");
    /// <summary>
    /// The first UseSite starts the listener; it keeps serving for the rest of the run.
    /// </summary>
    private static readonly Lazy<int> SitePort = new Lazy<int>(StartSite);
    /// <summary>
    /// A unique folder per test for the zips it builds; Dispose deletes it with its contents.
    /// </summary>
    private readonly string tmp = Path.Combine(Path.GetTempPath(), "fwtests-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> messages = new List<string>();   // "caption: text" of each message box, answered OK
    /// <summary>
    /// A main-window object used only for its USB hot-plug handler.
    /// </summary>
    private readonly DM dm;
    private string fileToOpen;                                      // what the user picks in the file dialog

    public FirmwareTests()
    {
        Directory.CreateDirectory(tmp);
        // Each test starts from the sample registry, including any device changes an earlier test
        // made.
        SimDevices.Load(Path.Combine(Root, "stubs", "devices.sample.json"));
        // The USB hot-plug hook is the main window's handler, hooked once at start.
        var field = typeof(DM).GetField("DmInstance", BindingFlags.Static | BindingFlags.NonPublic);
        // Reuses an existing DmInstance, or makes one with GetUninitializedObject, which runs no
        // constructor and so builds no window.
        dm = (DM)field.GetValue(null) ?? (DM)FormatterServices.GetUninitializedObject(typeof(DM));
        // Stored so that code reading DmInstance finds this object.
        field.SetValue(null, dm);
        while (Hooks() > 0) UsbDeviceFactory.UsbHotplugHandler.UsbPlugEvent -= dm.UsbPlugEventHandler;
        // After the removal loop the handler is hooked exactly once; tests check that a failed
        // install leaves this count at one.
        UsbDeviceFactory.UsbHotplugHandler.UsbPlugEvent += dm.UsbPlugEventHandler;
        // Work posted to the current context then comes back through this thread's message loop.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
    }

    public void Dispose()
    {
        SimDevices.StopWatching();
        // Deletes the folder recursively, along with every zip the test built.
        Directory.Delete(tmp, true);
    }

    [Fact]
    public void BulkUpdateFromFileTurnsRowsGreenThenRedOnABadZip()
    {
        // The directory source makes the dialog install from a file the user picks.
        var dlg = new BulkInstallDialog(Locations(), OptionValues.FwUpdateSourceType.DIRECTORY);   // as the menu item creates it
        var combo = Find<ComboBox>(dlg, "rrTypeComboBox");
        var list = Find<ListView>(dlg, "rrTypeListView");
        // The good zip has a matching Info.xml; the bad one has none, which gives the format
        // error.
        var good = Zip("RR_X.2.2.0.bin", "OBVARO-FW 2.2.0\n", Info(12, 1));
        var bad = Zip("RR_X.2.3.0.bin", "OBVARO-FW 2.3.0\n", null);
        string[] names = null, rowsBefore = null, rowsAfter = null;
        // Counts ticks after both rows appear, so the select-all click waits about a second
        // longer.
        var ticks = 0;
        // The first step selects index 1 and then 0, so the change to the first type fires even
        // when 0 was already selected.
        Drive(dlg,
            () => { names = combo.Items.Cast<object>().Select(i => i.ToString()).ToArray(); combo.SelectedIndex = 1; combo.SelectedIndex = 0; return true; },
            () => list.Items.Count >= 2 && ++ticks > 10 && Click(Find<CheckBox>(dlg, "selAllCheckBox")),   // a second on: only this type's rows
            () => { rowsBefore = Rows(list); fileToOpen = good; return Click(Find<Button>(dlg, "fwUpdateButton")); },
            () => { rowsAfter = Rows(list); fileToOpen = bad; return Click(Find<Button>(dlg, "fwUpdateButton")); });

        // The combo lists the two types that the listed devices offer.
        Assert.Equal(new[] { "ObvaRo-X", "irNetBox MK-IV" }, names);
        // Each row is its non-empty cell texts, " True" when checked, and a colour when one is
        // set.
        Assert.Equal(new[] { "ObvaRo-X Desk 2.1.0 (c) ObvaRo Ltd True", "ObvaRo-X Lab 2.0.0 (c) ObvaRo Ltd True" }, rowsBefore);
        // After the good zip both rows are green and show the new version.
        Assert.Equal(new[] { "ObvaRo-X Desk 2.2.0 (c) ObvaRo Ltd True #8ef260", "ObvaRo-X Lab 2.2.0 (c) ObvaRo Ltd True #8ef260" }, rowsAfter);
        // After the bad zip both rows turn red and keep 2.2.0.
        Assert.Equal(new[] { "ObvaRo-X Desk 2.2.0 (c) ObvaRo Ltd True #f26060", "ObvaRo-X Lab 2.2.0 (c) ObvaRo Ltd True #f26060" }, Rows(list));
        // The first message box asks to confirm the file by name.
        Assert.Equal("Firmware Installation: Install Firmware: RR_X.2.2.0.bin?", messages[0]);
        // The format error is shown once for each of the two devices.
        Assert.Equal(2, messages.Count(m => m.StartsWith("Firmware Installation Failed: Firmware version: RR_X.2.3.0.bin is not in the correct format")));
        // The failed zip did not change the firmware the good one installed.
        AssertRuns("ObvaRo-X Desk", "2.2.0");
        AssertRuns("ObvaRo-X Lab", "2.2.0");
        // This run does not ask the window for a new device search.
        Assert.False(NewDeviceSearch(dlg));
        Assert.Equal(1, Hooks());
    }

    [Fact]
    public void BulkUpdateFromSiteOntoAFactoryModeDeviceAsksForANewSearch()
    {
        // Points the proxy at the local site and removes downloads left by earlier tests.
        UseSite();
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "RR_X.2.2.0.bin.zip"), "left by a broken download");   // the site's copy is installed
        // Puts one of the two devices in factory mode before the dialog reads them.
        Sim("ObvaRo-X Desk").IsFactoryMode = true;
        var dlg = new BulkInstallDialog(Locations(), OptionValues.FwUpdateSourceType.URL);
        var list = Find<ListView>(dlg, "rrTypeListView");
        Drive(dlg,
            () => { Find<ComboBox>(dlg, "rrTypeComboBox").SelectedIndex = 0; return true; },
            () => list.Items.Count == 2 && Click(Find<CheckBox>(dlg, "selAllCheckBox")),
            () => Click(Find<Button>(dlg, "fwUpdateButton")),
            () => Rows(list).All(r => r.EndsWith("#8ef260")));
        // With the site as source, the confirmation names the version and not a file.
        Assert.Equal(new[] { "Firmware Installation: Install Firmware: 2.2.0?" }, messages);
        // Installing onto the factory-mode device makes the dialog ask for a new search.
        Assert.True(NewDeviceSearch(dlg));
        AssertRuns("ObvaRo-X Desk", "2.2.0");
        AssertRuns("ObvaRo-X Lab", "2.2.0");
        // The installed device has left factory mode.
        Assert.False(Sim("ObvaRo-X Desk").IsFactoryMode);
    }

    [Fact]
    public void ModuleFirmwareFromAZipReachesTheModuleAndLeavesTheHost()
    {
        // The device is used through its IObvaRo4_IV interface so its module boards can be read.
        var rr = (ObvaRo.ObvaRo4.IObvaRo4_IV)Locations().Single(l => l.Name == "irNetBox MK-IV").GetObvaRo();
        rr.Connect();
        var module = rr.GetModuleBoards().Single(m => m.PositionId == 1);   // as the window's module row hands it on
        // Carries module 1's descriptor, micro type and module type, and its id in ModuleId.
        var devProps = new DeviceProperties { ProductDescriptor = module.DeviceInformation.ProductDescriptor, MicroType = module.DeviceInformation.MicroType, ModuleType = module.ModuleType, ModuleId = 1 };
        var zip = Zip("RR_MKV_BLUETOOTH.2.5.0.bin", "OBVARO-FW 2.5.0\n", Info(7, 1));
        var ok = false;
        // With no dialog, Drive runs the step once on this thread; the dialogs that Run shows
        // drive the timer.
        Drive(null, () => { ok = FirmwareInstallation.Run(rr, null, "Installation", (devProps, zip, FirmwareInstallation.FileFormat.bin), true); return true; });

        Assert.True(ok);
        // The module reports the zip's version.
        Assert.Equal("2.5.0 (c) ObvaRo Ltd", rr.GetModuleBoards().Single(m => m.PositionId == 1).FirmwareVersion);
        // The host device keeps its own firmware.
        AssertRuns("irNetBox MK-IV", "2.1.0");
    }

    [Fact]
    public void UpdateCheckOfAWindowShowsTheSearchFailedWhenTheSiteAnswersNoXml()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // Reads the request line and headers up to the blank line before answering.
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                // A body that is not XML, so the version list cannot be read.
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 15\r\nConnection: close\r\n\r\nbusy, try later");
                stream.Write(answer, 0, answer.Length);
            }
        }) { IsBackground = true }.Start();
        // WebProxy(host, port) routes the check to this listener.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        var info = Locations().Single(l => l.Name == "ObvaRo-X Lab").GetObvaRo().DeviceInformation;
        var update = true;
        // Runs the check for the network device's descriptor with current version 2.0.0.
        Drive(null, () => { update = FirmwareUpdateSearch.CheckForUpdate(new DeviceProperties { ProductDescriptor = info.ProductDescriptor, MicroType = info.MicroType }, "2.0.0"); return true; });
        listener.Stop();

        Assert.False(update);
        // The failure is shown in exactly one message box.
        Assert.StartsWith("Search for available firmware failed: ", Assert.Single(messages));
    }

    [Theory]
    [InlineData(true, false, 12, 0, "Firmware version: RR_X.2.2.0.bin is not in the correct format - please contact ObvaRo support - support@vendor.example")]
    [InlineData(false, true, 12, 0, "Firmware version: RR_X.2.2.0.bin is not in the correct format - please contact ObvaRo support - support@vendor.example")]
    [InlineData(true, true, 4, 0, "The selected firmware is not compatible with the current firmware.")]
    [InlineData(true, true, 12, 0x30000, "Write failed - insufficient space for image. (Status=91)")]   // larger than the image slot
    public void FailedInstallationIsShownAndLeavesTheDeviceUsableAndHooked(bool hasImage, bool hasInfo, int pid, int size, string message)
    {
        // Installs on the USB device through ObvaRoX.GetInstance.
        var rr = ObvaRoX.GetInstance(Locations().Single(l => l.Name == "ObvaRo-X Desk"));
        // The LED colours are copied first, then compared after the failed install.
        var led = Sim("ObvaRo-X Desk").LedColour.ToArray();
        // Each case leaves out the image or Info.xml, sets another product id, or pads the image
        // by size bytes.
        var zip = Zip("RR_X.2.2.0.bin", hasImage ? "OBVARO-FW 2.2.0\n" + new string('x', size) : null, hasInfo ? Info(pid, 1) : null);
        var ok = false;
        Drive(null, () => { ok = Run(rr, zip); return true; });

        Assert.False(ok);
        Assert.Single(messages);
        Assert.Equal("Firmware Installation Failed: " + message, messages[0]);
        // The device still runs its old firmware.
        AssertRuns("ObvaRo-X Desk", "2.1.0");
        Assert.Equal(led, Sim("ObvaRo-X Desk").LedColour);
        // The hot-plug handler is still hooked once after the failure.
        Assert.Equal(1, Hooks());
    }

    // The compatibility rules: MK-III checks flash id, a bootloader image only product and version, a device in factory
    // mode (product version 0) product and target, any other product, version and target.
    [Theory]
    [InlineData("irNetBox Rack 3", false, "ETHERNET_LC.4.3.0.bin", 3, 3, "Application", 102, false)]
    [InlineData("ObvaRo-X Lab", false, "RR_X.2.2.0.bin", 12, 1, "Bootloader", null, true)]
    [InlineData("ObvaRo-X Lab", false, "RR_X.2.2.0.bin", 12, 2, "Bootloader", null, false)]
    [InlineData("ObvaRo-X Desk", true, "RR_X.2.2.0.bin", 12, 7, "Application", null, true)]
    [InlineData("ObvaRo-X Desk", true, "RR_X.2.2.0.bin", 12, 1, "CopyFirmwareToTarget", null, false)]
    [InlineData("ObvaRo-X Lab", false, "RR_X.2.2.0.bin", 12, 1, "CopyFirmwareToTarget", null, false)]
    public void CompatibilityRules(string device, bool factory, string image, int pid, int version, string target, int? flashId, bool compatible)
    {
        // Set before the location is read, so the device is found in factory mode.
        Sim(device).IsFactoryMode = factory;
        var loc = Locations().Single(l => l.Name == device);
        // USB devices of the X type are opened through ObvaRoX.GetInstance; the others through
        // GetObvaRo.
        var rr = LocationInfo.IsObvaRoX_USB(loc.RRType) ? ObvaRoX.GetInstance(loc) : loc.GetObvaRo();
        // The image text is the same in every case; only Info.xml varies.
        var zip = Zip(image, "OBVARO-FW 2.2.0\n", Info(pid, version, target, flashId));
        var ok = false;
        Drive(null, () => { ok = Run(rr, zip); return true; });

        Assert.Equal(compatible, ok);
        // A compatible zip shows no message; an incompatible one shows only the incompatibility
        // box.
        Assert.Equal(compatible ? new string[0] : new[] { Incompatible }, messages);
    }

    // ---- helpers

    private bool Run(IObvaRo rr, string zip)
    {
        // The device information is read before connecting, and its descriptor and micro type go
        // into the install properties.
        var info = rr.DeviceInformation;
        rr.Connect();
        var devProps = new DeviceProperties { ProductDescriptor = info.ProductDescriptor, MicroType = info.MicroType };
        // The zip is given as a bin-format file.
        return FirmwareInstallation.Run(rr, null, "Installation", (devProps, zip, FirmwareInstallation.FileFormat.bin), true);
    }

    /// <summary>The devices the main window lists (an ObvaRo-X on USB and network once, as on USB).</summary>
    private static IList<LocationInfo> Locations()
        => ObvaRoXUsbDevice.FindDevices().Concat(ObvaRo4IPStreamIO.FindDevices(true)).GroupBy(l => l.Name).Select(g => g.First()).ToList();

    /// <summary>
    /// Finds the device by name; unlike the window tests' lookup, entries are not filtered by kind.
    /// </summary>
    private static SimDevice Sim(string name) => SimDevices.All.Single(d => d.Name == name);

    private void AssertRuns(string name, string version)
    {
        var loc = Locations().Single(l => l.Name == name);
        // Checks both the flash info of the location and the version the connected device reports.
        Assert.Equal(version + " (c) ObvaRo Ltd", FirmwareInstallation.GetFlashInfo(loc).FirmwareVersion);
        var rr = loc.GetObvaRo();
        rr.Connect();
        Assert.Equal(version + " (c) ObvaRo Ltd", rr.FirmwareVersion);
    }

    private int Hooks()
    {
        // Reads the private field behind UsbPlugEvent, which is null when nothing is hooked.
        var handlers = (Delegate)typeof(UsbHotPlugHandler).GetField("UsbPlugEvent", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UsbDeviceFactory.UsbHotplugHandler);
        // Counts only the handlers whose target is this test's main-window object.
        return handlers?.GetInvocationList().Count(d => d.Target == dm) ?? 0;
    }

    /// <summary>
    /// Reads the dialog's private flag that asks the window for a new search.
    /// </summary>
    private static bool NewDeviceSearch(BulkInstallDialog dlg)
        => (bool)typeof(BulkInstallDialog).GetField("NewDeviceSearch", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg);

    /// <summary>
    /// Single throws when the name is missing or repeated.
    /// </summary>
    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    private static bool Click(Control c)
    {
        // A checkbox is toggled and a button is clicked; any other control fails the cast.
        if (c is CheckBox box) box.Checked = !box.Checked; else ((Button)c).PerformClick();
        return true;
    }

    /// <summary>Clicks the button cell of a firmware version row, as the mouse does.</summary>
    private static bool ClickCell(ListView list, string version)
    {
        // SubItems[1] is the button cell of the row whose text starts with the version.
        var cell = list.Items.Cast<ListViewItem>().Single(i => i.Text.StartsWith(version)).SubItems[1].Bounds;
        // OnMouseClick is protected, so it is called by reflection with a point 4 pixels inside
        // the cell.
        typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 4, cell.Y + 4, 0) });
        return true;
    }

    /// <summary>
    /// Rows are sorted, so assertions do not depend on list order. A colour is added, in lower-case
    /// HTML form, only when it is set, differs from the list background and is not a system colour.
    /// </summary>
    private static string[] Rows(ListView list) => list.Items.Cast<ListViewItem>().Select(i =>
        string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).Where(t => t != "")) + (i.Checked ? " True" : "") +
        (i.BackColor.IsEmpty || i.BackColor == list.BackColor || i.BackColor.IsSystemColor ? "" : " " + ColorTranslator.ToHtml(i.BackColor).ToLower()))
        .OrderBy(s => s).ToArray();

    /// <summary>
    /// Runs the steps (each retried until it returns true) on the dialog's thread while it is shown (with no dialog: runs
    /// them, they show their own), answering message boxes with OK, the file dialog with <see cref="fileToOpen"/> and
    /// a firmware install dialog with 2.2.0;
    /// then closes the dialog. Fails after 90 s, closing every open window.
    /// </summary>
    private void Drive(Form dlg, params Func<bool>[] steps)
    {
        // These fields keep the driver's state between ticks: the next step, whether a posted step
        // is running, and whether a version has been clicked.
        var step = 0;
        var busy = false;
        var picked = false;
        var watch = Stopwatch.StartNew();
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // The last visible form in OpenForms is taken as the top one.
            var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            try
            {
                // The throw goes to the catch below, which closes every window.
                if (watch.Elapsed > TimeSpan.FromSeconds(90))
                    throw new TimeoutException();
                // A firmware install dialog opened by the bulk dialog gets its 2.2.0 cell clicked,
                // but only once both versions are listed.
                if (top is FirmwareInstallDialog fwDlg && top != dlg)   // opened by the bulk dialog: pick 2.2.0 once listed
                {
                    if (!picked && Find<ListView>(fwDlg, "fwListView").Items.Count == 2)
                        fwDlg.BeginInvoke((Action)(() => picked = ClickCell(Find<ListView>(fwDlg, "fwListView"), "2.2.0")));
                }
                else if (top != null && top != dlg && !(top is ProgressBarDialog))
                {
                    // Message boxes are found by a direct child named Message. Any other window is
                    // treated as the file dialog, whose first editable combo gets the file name.
                    if (top.Controls.Find("Message", false).FirstOrDefault() is Label message)
                        messages.Add(top.Text + ": " + message.Text);
                    else
                        All(top).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileToOpen;   // file name
                    ((Button)top.AcceptButton).PerformClick();
                }
                else if (!busy && dlg != null && top == dlg && step < steps.Length)
                {
                    // Stops a second step being posted while one is still running.
                    busy = true;
                    dlg.BeginInvoke((Action)(() =>
                    {
                        // The step advances only when it returns true; otherwise it runs again on
                        // a later tick.
                        try { if (steps[step]()) step++; } finally { busy = false; }
                    }));
                }
                else if (!busy && dlg != null && top == dlg)
                    dlg.Close();
            }
            catch (Exception ex)
            {
                // The failure is recorded and every form is closed, newest first, so ShowDialog
                // returns and the assertion below fails.
                messages.Add($"robot failed on {top}: {ex}");
                timer.Stop();
                foreach (var f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
            }
        };
        timer.Start();
        // ShowDialog runs a modal loop in which the timer ticks. With no dialog each step runs
        // once, and the windows it opens keep the timer ticking.
        if (dlg != null) dlg.ShowDialog();
        else foreach (var f in steps) f();
        timer.Stop();
        timer.Dispose();
        Assert.DoesNotContain(messages, m => m.StartsWith("robot failed"));
    }

    /// <summary>
    /// Flattens the control tree, placing each control before its descendants.
    /// </summary>
    private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => All(x).Prepend(x));

    // ---- firmware files and the vendor site

    private static string Info(int pid, int version, string target = "Application", int? flashId = null)
        => $"<FirmwareInfo><Product><ID>{pid}</ID><Versions><ID>{version}</ID></Versions></Product><Target>{target}</Target>" +
           (flashId == null ? "" : $"<FlashID>{flashId}</FlashID>") + "</FirmwareInfo>";

    /// <summary>A firmware zip holding the image (content null: none), Info.xml (null: none) and web_data.bin.</summary>
    private string Zip(string image, string content, string info)
    {
        var path = Path.Combine(tmp, image + ".zip");
        // Create mode refuses an existing file, so a zip built earlier under the same name is
        // removed first.
        File.Delete(path);
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (var (name, text) in new[] { (image, content), ("Info.xml", info), ("web_data.bin", "web data") })
                if (text != null)
                    using (var w = new StreamWriter(zip.CreateEntry(name).Open()))
                        w.Write(text);
        return path;
    }

    private static void UseSite()
    {
        // Every web request from here on goes to the local site.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", SitePort.Value);
        foreach (var f in Directory.GetFiles(Path.GetTempPath(), "*.bin.zip")) File.Delete(f);   // earlier downloads
    }

    /// <summary>The vendor site stand-in's files, served to proxy requests on a loopback port (folders named *.zip zipped).</summary>
    private static int StartSite()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            while (true)
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // A proxy request line carries the full address; its path is mapped under the
                    // site folder.
                    var path = Path.Combine(Site, new Uri(reader.ReadLine().Split(' ')[1]).AbsolutePath.TrimStart('/'));
                    // Skips the headers up to the blank line.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
                    // A folder is zipped into a temporary file and served as one file.
                    if (Directory.Exists(path)) ZipFile.CreateFromDirectory(path, zip);
                    // A plain file is served as it is, a folder as its zip, and anything else gets
                    // a 404.
                    var body = File.Exists(path) ? File.ReadAllBytes(path) : File.Exists(zip) ? File.ReadAllBytes(zip) : null;
                    // The temporary zip is deleted whether or not it was created.
                    File.Delete(zip);
                    var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {(body == null ? "404 Not Found" : "200 OK")}\r\nContent-Length: {body?.Length ?? 0}\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body ?? new byte[0], 0, body?.Length ?? 0);
                }
        }) { IsBackground = true }.Start();
        // The port becomes SitePort's value; the listener thread keeps running in the background.
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Walks up one folder at a time until it finds the solution file.
    /// </summary>
    private static string FindRoot(string dir)
        => File.Exists(Path.Combine(dir, "ObvaRo.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)));
}
