/*
 * Drives the device manager's main window end to end. Each test loads a simulated device registry
 * and starts the program's entry point on one shared STA thread, then calls the window's private
 * handlers and reads its private fields by reflection, always through Invoke so the work runs on
 * that thread. A 100 ms timer on the same thread calls Pump on the current test, which records and
 * answers every other visible dialog unless the test's onDialog hook takes it first. The
 * constructor saves the persisted options; Dispose restores them, closes the window and waits for
 * the entry point to return, so the next test can start a fresh window on the same loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ObvaRo;
using ObvaRo.DeviceManager;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.DeviceManager.IPDialogs;
using ObvaRo.DeviceManager.ObvaRo4;
using ObvaRo.DeviceManager.Properties;
using ObvaRo.Gui;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.Simulation;
using Xunit;
using DM = ObvaRo.DeviceManager.MainWindow.DeviceManager;

/// <summary>
/// The main window's jobs, run as Main runs the window (STA thread, message loop) on stubs/devices.sample.json.
/// Dialogs are answered from a timer on the window's thread: message boxes get their default button.
/// </summary>
public class MainWindowTests : IDisposable
{
    /// <summary>
    /// The sample devices file, which the constructor loads for every test; tests that need other
    /// devices load their own file after that.
    /// </summary>
    private static readonly string Sample = TestFiles.Sample;
    /// <summary>
    /// Locked because Pump adds entries on the UI thread while the test thread reads them through
    /// Shown.
    /// </summary>
    private readonly List<string> shown = new List<string>();   // "caption|message" of every dialog answered
    /// <summary>
    /// Setting these properties changes the saved options that the window reads at start, so they
    /// are reset here and restored in Dispose.
    /// </summary>
    private readonly OptionValues options = new OptionValues();
    /// <summary>
    /// The four option values as they were at construction, written back in Dispose so one test's
    /// choices do not reach the next.
    /// </summary>
    private readonly (bool, bool, bool, OptionValues.FwUpdateSourceType) saved;
    /// <summary>
    /// The test's hook, offered each visible dialog before the default answer; returning true means
    /// the hook has answered it, and Pump then neither records nor closes it.
    /// </summary>
    private Func<Form, bool> onDialog;
    /// <summary>
    /// Holds the forms whose answer is in progress. A click inside a hook can run a nested modal
    /// loop in which the timer ticks again, and the set makes that later Pump skip the form instead
    /// of answering it twice.
    /// </summary>
    private readonly HashSet<Form> answering = new HashSet<Form>();                            // answers a dialog itself when it returns true
    private static Form host;                 // owns the shared UI thread
    /// <summary>
    /// Static because the timer is created once and serves every test; Start points it at the
    /// running test.
    /// </summary>
    private static MainWindowTests current;   // the test whose dialogs the timer answers
    /// <summary>
    /// Set when the entry point returns or throws. Dispose and the restart test wait on it, and it
    /// must be Reset before Start is called again on the same instance.
    /// </summary>
    private readonly ManualResetEventSlim mainReturned = new ManualResetEventSlim();
    /// <summary>
    /// The window the entry point created, taken from DM.DmInstance by Start.
    /// </summary>
    private DM dm;

    public MainWindowTests()
    {
        // Every test begins from the sample registry.
        SimDevices.Load(Sample);
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9/"); // nothing listens: the update check fails at once
        // Captured before the next line overwrites three of them. FwUpdateSource is saved and
        // restored but not reset.
        saved = (options.UsbOnlySearch, options.NonRRSearch, options.AllowXRR4TypeChange, options.FwUpdateSource);
        options.UsbOnlySearch = options.NonRRSearch = options.AllowXRR4TypeChange = false;   // the defaults
    }

    public void Dispose()
    {
        (options.UsbOnlySearch, options.NonRRSearch, options.AllowXRR4TypeChange, options.FwUpdateSource) = saved;
        // Close is queued on the window's thread. BeginInvoke needs a created handle, and a window
        // a test already exited is disposed, so both are checked.
        if (dm != null && !dm.IsDisposed && dm.IsHandleCreated) dm.BeginInvoke(new Action(dm.Close));
        // Waits for the entry point to return so the next test's Start does not find the old
        // window; the wait gives up after 10 s.
        if (dm != null) mainReturned.Wait(10000);
        SimDevices.StopWatching();
    }

    /// <summary>Runs Main on the one STA thread with a message loop the tests share (Mono's Windows Forms
    /// synchronization context serves one thread only), as Main creates the window; returns when the start-up search is done.</summary>
    private void Start()
    {
        // Only the first test creates the UI thread, the hidden host form and the timer; they live
        // for the whole run and later tests reuse them.
        if (host == null)
        {
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                host = new Form();
                host.Handle.ToString();             // creates the handle of the hidden form
                // A Windows Forms timer ticks on this thread, including inside the modal loops of
                // dialogs, so Pump keeps answering while a handler is blocked in ShowDialog.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) => current?.Pump();
                timer.Start();
                ready.Set();
                while (true) Application.Run();     // closing a main window ends the loop it runs in

            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment for its dialogs, so this is set
            // before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Fails the test if the thread has not built its form and timer within 20 s.
            Assert.True(ready.Wait(20000));
        }
        // Set before the entry point runs, so dialogs shown during start-up are answered and
        // recorded for this test.
        current = this;
        // Cleared so the wait below can only see the window this run creates, not one left by an
        // earlier test.
        DM.DmInstance = null;
        Exception failed = null;
        // Main runs inside a callback posted to the shared thread. Its message loop nests in the
        // host's, and when the window closes that loop ends, the callback returns and mainReturned
        // is set.
        host.BeginInvoke(new Action(() =>
        {
            // Exceptions are caught and kept, so they fail the test at the Assert below instead of
            // breaking the shared UI loop.
            try { AppDomain.CurrentDomain.ExecuteAssemblyByName(typeof(DM).Assembly.FullName); }
            catch (Exception e) { failed = e; }
            finally { mainReturned.Set(); }
        }));
        // Polls until the entry point failed or registered a window whose handle exists, because
        // Invoke needs a handle. && binds tighter than ||, so dm is assigned only while failed is
        // still null.
        Until(() => failed != null || (dm = DM.DmInstance) != null && dm.IsHandleCreated);
        Assert.Null(failed);
        // The start-up search is done when its dialog exists and is hidden, or, with no search
        // dialog, when the USB-only option is on; the list must also hold one row per location.
        Until(() => Ui(() => (Field("SearchDlg") is Form f ? !f.Visible : options.UsbOnlySearch) && Lv.Items.Count == List.Count));
        // Gives the window a further 300 ms after the list is complete before the test acts.
        Thread.Sleep(300);
    }

    private void Pump()
    {
        // Copied to a list first, because closing forms changes OpenForms during the loop.
        foreach (var f in Application.OpenForms.Cast<Form>().ToList())
        {
            // Skips the main window, the host, hidden or disposed forms, the search dialog
            // (start-up waits for it to hide by itself) and forms already being answered. Add
            // returns false for a form already in the set, so it both tests and marks.
            if (f is DM || f == host || !f.Visible || f.IsDisposed || f is ObvaRoSearchDialog || !answering.Add(f)) continue;
            // When the hook returns true, continue skips recording and answering, and the finally
            // block still removes the form from the set.
            try { if (onDialog != null && onDialog(f)) continue; }
            finally { answering.Remove(f); }   // a dialog's answer may open a message box: the timer answers that too
            // The message is read from a control named Message anywhere in the form; a dialog
            // without one is recorded with nothing after the bar.
            lock (shown) shown.Add(f.Text + "|" + f.Controls.Find("Message", true).FirstOrDefault()?.Text);
            // Progress dialogs are closed with their own Close(true); other forms get their
            // default button clicked, or are closed when they have none.
            if (f is ProgressBarDialog p) p.Close(true);
            else if (f.AcceptButton is Button b) b.PerformClick();
            else f.Close();
        }
    }

    /// <summary>
    /// Invoke blocks the test thread until the delegate has run on the UI thread, returns its
    /// result and rethrows its exception here.
    /// </summary>
    private T Ui<T>(Func<T> f) => (T)dm.Invoke(f);
    private void Ui(Action a) => dm.Invoke(a);
    /// <summary>
    /// Finds a private instance method by name. Event handlers take (sender, e), so the tests pass
    /// null and EventArgs.Empty; exceptions arrive wrapped in TargetInvocationException.
    /// </summary>
    private object Call(string method, params object[] args) =>
        typeof(DM).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dm, args);
    private object Field(string name) =>
        typeof(DM).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dm);
    private ListView Lv => (ListView)Field("deviceListView");
    private IList<LocationInfo> List => (IList<LocationInfo>)Field("locInfoList");
    private ToolStripItem Item(string name) => (ToolStripItem)Field(name);
    /// <summary>
    /// Single throws when no control, or more than one, has that name, which fails the test at
    /// once.
    /// </summary>
    private static T Ctl<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();
    /// <summary>
    /// Returns the first four cells of the row whose text is name: name, type, address and
    /// description, as the first test checks. A missing or repeated name throws.
    /// </summary>
    private string[] Row(string name) => Ui(() => Lv.Items.Cast<ListViewItem>().Single(i => i.Text == name)
                                                   .SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(s => s.Text).ToArray());
    private string[] Shown() { lock (shown) return shown.ToArray(); }
    /// <summary>
    /// Matches substrings, so a test can check part of a longer message.
    /// </summary>
    private bool WasShown(string part) => Shown().Any(s => s.Contains(part));
    /// <summary>
    /// Entries of kind Module are left out, so Single finds exactly one device when a module entry
    /// has the same serial.
    /// </summary>
    private static SimDevice Sim(int serial) => SimDevices.All.Single(d => d.SerialNumber == serial && d.Kind != "Module");

    private static void Until(Func<bool> condition, int ms = 15000, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        // The condition is checked before the first sleep, so a condition that is already true
        // returns at once.
        var end = DateTime.Now.AddMilliseconds(ms);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out waiting at line " + line);
            Thread.Sleep(100);
        }
    }

    private void Select(string name) => Ui(() =>
    {
        // Without this, Selected = true would add to the selection instead of replacing it.
        Lv.SelectedItems.Clear();                 // as a click does: the old selection goes first
        Lv.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
    });

    [Fact]
    public void StartListsTheSampleDevicesWithNameTypeAndAddress()
    {
        Start();
        // The sample registry yields ten rows.
        Assert.Equal(10, Ui(() => Lv.Items.Count));
        // The USB device has no address, so its address cell holds the USB placeholder text.
        Assert.Equal(new[] { "Desk ObvaRo-3", "ObvaRo-3", "- USB Device -", "IR transceiver on the test desk" }, Row("Desk ObvaRo-3"));
        Assert.Equal(new[] { "irNetBox MK-IV", "irNetBox MK-IV", "127.0.0.14", "Lab 2 main irNetBox" }, Row("irNetBox MK-IV"));
        Assert.Equal(new[] { "ObvaRo-X Desk", "ObvaRo-X", "- USB Device -", "ObvaRo-X on USB and network" }, Row("ObvaRo-X Desk"));
        Assert.Equal("127.0.0.16", Row("ObvaRo-X Lab")[2]);
        Assert.Empty(Shown());                      // the automatic update check failed silently
    }

    [Fact]
    public void StartWithNoDevicesListsNothingFindSaysNoneFoundThenListsDevicesAddedSince()
    {
        // A temporary registry holding an empty array, so the start-up search finds nothing.
        string empty = Path.GetTempFileName();
        File.WriteAllText(empty, "[]");
        SimDevices.Load(empty);
        Start();
        Assert.Equal(0, Ui(() => Lv.Items.Count));
        Assert.Empty(Shown());
        // Kept so the next assertion can show that Find builds a new search dialog.
        var startDialog = Ui(() => Field("SearchDlg"));
        Ui(() => Call("FindMenuItemClick", null, EventArgs.Empty));
        Assert.NotSame(startDialog, Ui(() => Field("SearchDlg")));
        // Find has already returned through Invoke, so its dialog is hidden by now.
        Assert.False(Ui(() => ((Form)Field("SearchDlg")).Visible));
        // The message box was answered by Pump while the Find handler waited in it.
        Assert.Contains("Information|No ObvaRo devices found.", Shown());
        // Overwriting the watched file with the sample makes the devices appear.
        File.Copy(Sample, empty, true);
        Until(() => SimDevices.Present.Any());   // the devices file is read again
        // Only a new search lists them; the assertion below reads a network device's address.
        Ui(() => Call("FindMenuItemClick", null, EventArgs.Empty));
        Assert.Equal("127.0.0.14", Row("irNetBox MK-IV")[2]);
        File.Delete(empty);
    }

    [Fact]
    public void OptionsAreSavedAndUsedAtStartExcludingNetworkDevicesThenAddIpFindsOne()
    {
        Start();
        // Ticks USB-only search and the non-RR option, chooses the directory firmware source, and
        // clicks OK itself, so Pump leaves the dialog alone.
        onDialog = f =>
        {
            if (!(f is OptionsDialog)) return false;
            Ctl<CheckBox>(f, "usbOnlyCheckBox").Checked = Ctl<CheckBox>(f, "nonRRCheckBox").Checked = Ctl<RadioButton>(f, "dirRadioButton").Checked = true;
            Ctl<Button>(f, "okButton").PerformClick();
            return true;
        };
        // The handler blocks in ShowDialog until the hook clicks OK.
        Ui(() => Call("OptionsMenuItemClick", null, EventArgs.Empty));
        Ui(() => Call("FindMenuItemClick", null, EventArgs.Empty));
        // With USB-only search on, only the four USB rows remain.
        Assert.Equal(4, Ui(() => Lv.Items.Count));
        Settings.Default.Reload();   // as a restart reads them
        // A fresh OptionValues reads the reloaded settings, so this shows the source choice was
        // saved.
        Assert.Equal(OptionValues.FwUpdateSourceType.DIRECTORY, new OptionValues().FwUpdateSource);
        // A dialog built from a fresh OptionValues shows the saved ticks.
        using (var dlg = new OptionsDialog(new OptionValues()))
        {
            Assert.True(Ctl<CheckBox>(dlg, "usbOnlyCheckBox").Checked);
            Assert.True(Ctl<CheckBox>(dlg, "nonRRCheckBox").Checked);
        }
        Ui(() => Call("ExitMenuItemClick", null, EventArgs.Empty));
        Assert.True(mainReturned.Wait(10000));
        // Reset so that the next Dispose and Start wait for the restarted program, not the one
        // that has already returned.
        mainReturned.Reset();
        // Cleared so that any dialogs during the restart get their default answer.
        onDialog = null;
        Start();
        // The saved non-RR option reaches the restarted window's field.
        Assert.True((bool)Ui(() => Field("nonRrXPortSearch")));
        // USB-only search is still on after the restart, so every address cell holds the USB
        // placeholder.
        Assert.All(Ui(() => Lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToList()), t => Assert.Equal("- USB Device -", t));

        string ip = null;
        onDialog = f =>
        {
            if (!(f is IPAddressDialog)) return false;
            var box = Ctl<TextBox>(f, "ipTextBox");
            // An empty entry, a non-numeric part, three parts and an octet above 255 must each
            // leave OK disabled.
            foreach (var bad in new[] { "", "12.x", "1.2.3", "1.2.3.256" })
            {
                box.Text = bad;
                Assert.False(Ctl<Button>(f, "okButton").Enabled, bad);
            }
            box.Text = ip;
            ((Button)f.AcceptButton).PerformClick();
            return true;
        };
        // Called three times below; the hook reads whatever ip holds at that moment.
        Action add = () => Ui(() => Call("AddIpMenuItemClick", null, EventArgs.Empty));
        ip = "127.0.0.14";
        add();
        // The added device is appended, so the rows go from four to five.
        Until(() => Ui(() => Lv.Items.Count) == 5);
        Assert.Equal("irNetBox MK-IV", Row("irNetBox MK-IV")[1]);
        add();
        // The same address again is refused with a message and adds no row.
        Until(() => WasShown("Already in List|A device with this IP address already exists in the list: 127.0.0.14"));
        ip = "127.0.0.99";
        add();
        // An address where no device answers gives a connection message.
        Until(() => WasShown("Unable to Connect|Unable to connect to host at IP address: 127.0.0.99"));
        Assert.Equal(5, Ui(() => Lv.Items.Count));
    }

    [Fact]
    public void SelectingEachKindShowsItsPropertiesAndEnablesItsMenus()
    {
        Start();
        // name, property class, IR I+O, HW/FW, Configure XPort, Webpage (menu and context menu)
        var expected = new (string, Type, bool, bool, bool, bool)[]
        {
            ("Desk ObvaRo-3", typeof(ObvaRo.DeviceManager.ObvaRo3.RR3Properties), true, false, false, false),
            ("irNetBox Rack 3", typeof(RR4XPortProperties), true, true, true, false),
            ("irNetBox USB", typeof(RR4USBProperties), true, true, false, false),
            ("irNetBox MK-IV", typeof(RR4Properties), true, true, false, true),
            ("ObvaRo-X Desk", typeof(ObvaRo.DeviceManager.RRX.RRXProperties), true, true, false, false),
            ("ObvaRo-X Lab", typeof(ObvaRo.DeviceManager.RRX.RRXIpProperties), true, true, false, true),
            ("Module Adaptor", typeof(ObvaRo.DeviceManager.ModAdaptor.ModAdaptorProperties), false, true, false, false),
        };
        // For each kind the test selects its row and waits for the matching property object in the
        // grid.
        foreach (var (name, type, irIo, hwFw, xport, web) in expected)
        {
            Select(name);
            // The grid object can be set after the selection changes, so the test waits for the
            // expected type.
            Until(() => Ui(() => ((PropertyGrid)Field("devicePropertyGrid")).SelectedObject?.GetType()) == type);
            // Main-menu items are compared by Enabled and context-menu items by Available, because
            // the context menu hides items instead of disabling them.
            Assert.Equal(new[] { irIo, hwFw, xport, web }, Ui(() => new[] { "irIOMenuItem", "hwFwMenuItem", "configXPortMenuItem", "webpageMenuItem" }
                                                                   .Select(m => Item(m).Enabled).ToArray()));
            Assert.Equal(new[] { irIo, hwFw, xport, web }, Ui(() => new[] { "irIOContextMenuItem", "hwFwContextMenuItem", "configXPortContextMenuItem", "webpageContextMenuItem" }
                                                                   .Select(m => Item(m).Available).ToArray()));
            var o = Ui(() => ((PropertyGrid)Field("devicePropertyGrid")).SelectedObject);
            // Reads the properties through the type converter, as the grid does, so categories and
            // read-only flags are the ones the user sees.
            var props = TypeDescriptor.GetConverter(o).GetProperties(o);   // as the grid reads them
            Assert.Equal("ID", props["Name"].Category.Trim());
            // Name is read-only exactly for the rows whose name starts with the ObvaRo-X prefix.
            Assert.Equal(name.StartsWith("ObvaRo-X"), props["Name"].IsReadOnly);
            Assert.False(props["Description"].IsReadOnly);
            Assert.True(props["DeviceType"].IsReadOnly);
        }
        // With nothing selected, the device menu items are disabled.
        Ui(() => Lv.SelectedItems.Clear());
        Assert.False(Ui(() => Item("hwFwMenuItem").Enabled));
        Ui(() => { Select("irNetBox Rack 3"); Select("Desk ObvaRo-3"); });   // another device chosen before the XPort's setup is read
        // Waits long enough for the XPort's setup to come back, so a late result would have had
        // time to replace the grid object.
        Thread.Sleep(1000);
        // The grid still shows the device selected last.
        Assert.IsType<ObvaRo.DeviceManager.ObvaRo3.RR3Properties>(Ui(() => ((PropertyGrid)Field("devicePropertyGrid")).SelectedObject));

        string[] types = null;   // Bulk Firmware Update opens its dialog on the listed devices
        onDialog = f =>
        {
            if (!(f is BulkInstallDialog)) return false;
            // Records the type list and closes the dialog without installing anything.
            types = Ctl<ComboBox>(f, "rrTypeComboBox").Items.Cast<object>().Select(i => i.ToString()).ToArray();
            f.Close();
            return true;
        };
        Ui(() => Call("BulkFwUpdateMenuItemClick", null, EventArgs.Empty));
        // The combo offers these two types, in this order.
        Assert.Equal(new[] { "ObvaRo-X", "irNetBox MK-IV" }, types);
    }

    [Fact]
    public void EditingNameOrDescriptionInTheGridChangesTheDeviceAndTheRow()
    {
        Start();
        Select("Desk ObvaRo-3");
        // Set through the property descriptor, as an edit in the grid is; the change reaches the
        // simulated device.
        Ui(() => { var o = ((PropertyGrid)Field("devicePropertyGrid")).SelectedObject; TypeDescriptor.GetProperties(o)["Name"].SetValue(o, "Bench RR3"); });
        Assert.Equal("Bench RR3", Sim(30001).Name);
        // The row was renamed, so it is found by its new name.
        Assert.Equal("ObvaRo-3", Row("Bench RR3")[1]);
        Select("ObvaRo-X Lab");
        Ui(() => { var o = ((PropertyGrid)Field("devicePropertyGrid")).SelectedObject; TypeDescriptor.GetProperties(o)["Description"].SetValue(o, "Moved to lab 3"); });
        Assert.Equal("Moved to lab 3", Sim(50002).Description);
        Assert.Equal("Moved to lab 3", Row("ObvaRo-X Lab")[3]);
    }

    [Fact]
    public void SetIpViaMacRefusesMalformedEntriesAndGivesTheDeviceTheNewAddress()
    {
        Start();
        string mac = null;
        onDialog = f =>
        {
            // A dialog with its Tag set has already been filled, and true keeps Pump away from it
            // while the posted click runs. Forms that are not IP config dialogs return false.
            if (!(f is IPConfigDialog) || f.Tag != null) return f is IPConfigDialog;
            // The Tag marks the first visit, so the fields are filled only once.
            f.Tag = mac;
            var ok = Ctl<Button>(f, "okButton");
            Ctl<TextBox>(f, "ipTextBox").Text = "127.0.0.44";
            // An empty entry, five groups, a non-hex digit and a dotted grouping must each leave
            // OK disabled.
            foreach (var bad in new[] { "", "00-20-4A-00-00", "00-20-4A-00-00-1G", "0020.4A00.0014" })
            {
                Ctl<TextBox>(f, "macTextBox").Text = bad;
                Assert.False(ok.Enabled, bad);
            }
            Ctl<TextBox>(f, "macTextBox").Text = mac;
            f.BeginInvoke(new Action(() =>          // outside the timer: OK may show a message box
            {
                ok.PerformClick();
                if (f.Visible) f.Close();           // still open: the address was not set
            }));
            return true;
        };
        // No simulated device has this MAC, so the set fails and the dialog closes unset.
        mac = "00-20-4A-00-00-99";
        Ui(() => Call("SetIpViaMacMenuItemClick", null, EventArgs.Empty));
        // Pump recorded the failure message box during the handler.
        Assert.True(WasShown("Unable to set IP address|No device answered to MAC address 00-20-4A-00-00-99"));
        // The device keeps its old address after the failed attempt.
        Assert.Equal(IPAddress.Parse("127.0.0.14"), Sim(20001).IPAddress);
        // Colons and lower case are accepted for the same MAC form.
        mac = "00:20:4a:00:00:14";
        Ui(() => Call("SetIpViaMacMenuItemClick", null, EventArgs.Empty));   // the dialog, the wait, the new search
        Assert.Equal(IPAddress.Parse("127.0.0.44"), Sim(20001).IPAddress);
        // The new search after the change lists the new address.
        Assert.Equal("127.0.0.44", Row("irNetBox MK-IV")[2]);
    }

    [Fact]
    public void ConfigureXPortAsksTheTypeWritesTheSetupAndListsTheNewEntry()
    {
        Start();
        // Read by the hook when it answers, so changing it between the two parts picks another
        // type.
        LocationInfo.ObvaRoType choice = LocationInfo.ObvaRoType.IrNetBoxMkIII;
        onDialog = f =>
        {
            if (!(f is RR4TypeSelectionDialog)) return false;
            var ok = (Button)f.AcceptButton;
            // OK stays disabled until a type is picked; each radio button carries its type in Tag.
            Assert.False(ok.Enabled);
            Ctl<GroupBox>(f, "typeGroupBox").Controls.OfType<RadioButton>().Single(r => (LocationInfo.ObvaRoType)r.Tag == choice).Checked = true;
            ok.PerformClick();
            return true;
        };
        // RR1 XPort: confirm, "can't verify" question, irNetBox type, write, restart wait
        Select("XPort Spare");
        // ConfigureXPort is public and takes the location that selecting the row stored. The inner
        // Ui call is made on the UI thread, where Invoke runs the delegate at once.
        Ui(() => dm.ConfigureXPort((ObvaRo4XPortLocationInfo)Ui(() => Field("currentLocationInfo"))));
        // The chosen type is written to the simulated device, and its row shows the new type name.
        Assert.Equal(LocationInfo.ObvaRoType.IrNetBoxMkIII, Sim(10004).RRType);
        Assert.Equal("irNetBox MK-III", Row("XPort Spare")[1]);
        // The confirmation and the question were answered with their default buttons.
        Assert.Contains(Shown(), s => s.StartsWith("Configure irNetBox|Are you sure"));
        Assert.Contains(Shown(), s => s.StartsWith("Configure irNetBox|It is not possible") && s.Contains("127.0.0.17"));
        Assert.Contains("Device Restart|Configuration reset. Waiting for restart...", Shown());

        // "Allow type change" (read from the saved option): a configured MK-I is asked its type, and warned of the change
        options.AllowXRR4TypeChange = true;
        // Changed before the second run, so the hook now picks MK-II.
        choice = LocationInfo.ObvaRoType.IrNetBoxMkII;
        Select("irNetBox Rack 1");
        Ui(() => dm.ConfigureXPort((ObvaRo4XPortLocationInfo)Field("currentLocationInfo")));
        // With type change allowed, the already configured device gets a warning that its type
        // will change.
        Assert.Contains(Shown(), s => s.StartsWith("Configure irNetBox|This will change the type of irNetBox"));
        Assert.Equal(LocationInfo.ObvaRoType.IrNetBoxMkII, Sim(10001).RRType);
        Assert.Equal("irNetBox MK-II", Row("irNetBox Rack 1")[1]);
    }

    [Fact]
    public void DeviceWebpageRefusesAFactoryModeDevice()
    {
        // Set before Start, so the start-up search finds the device in factory mode.
        Sim(20001).IsFactoryMode = true;
        Start();
        Select("irNetBox MK-IV");
        Ui(() => Call("WebpageMenuItemClick", null, EventArgs.Empty));
        // The refusal is the only dialog shown; the start-up update check stayed silent.
        Assert.Equal(new[] { "Unable to display webpage|The device is in factory mode." }, Shown());
    }

    [Fact]
    public void AboutShowsTheAssemblyAndCheckForUpdatesAsksTheSite()
    {
        Start();
        string[] about = null;
        onDialog = f =>
        {
            // Records the title and info labels, then closes the box with its default button.
            if (!(f is AboutBox)) return false;
            about = new[] { Ctl<Label>(f, "Title").Text, Ctl<Label>(f, "Info").Text };
            ((Button)f.AcceptButton).PerformClick();
            return true;
        };
        Ui(() => Call("AboutMenuItemClick", null, EventArgs.Empty));
        Assert.Equal("ObvaRo Device Manager", about[0]);
        Assert.Contains("Version " + typeof(DM).Assembly.GetName().Version, about[1]);
        Assert.Contains("Copyright (c) ObvaRo Ltd", about[1]);

        // The update stand-in on 127.0.0.1 through the proxy setting: one answer with a newer version
        var site = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system pick a free port.
        site.Start();
        // With the proxy pointed at the listener, the update request arrives here as a proxy
        // request.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)site.LocalEndpoint).Port + "/");
        // Accepts one connection, answers it, and returns the request line for the assertion
        // below.
        var served = site.AcceptTcpClientAsync().ContinueWith(t =>
        {
            using (var c = t.Result)
            using (var s = c.GetStream())
            {
                var request = new StreamReader(s).ReadLine();
                var xml = "<SoftwareVersions><Application><Name>DeviceManager</Name><Version>99.0.0</Version><Download>http://www.device-vendor.example/dm.zip</Download></Application></SoftwareVersions>";
                // Content-Length uses the string length, which equals the byte count because the
                // text is ASCII.
                var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\nContent-Length: " + xml.Length + "\r\n\r\n" + xml);
                s.Write(reply, 0, reply.Length);
                return request;
            }
        });
        Ui(() => Call("UpdateSearchMenuItemClick", null, EventArgs.Empty));
        Until(() => WasShown("A newer version of DeviceManager is available: 99.0.0"));
        // A proxy request line carries the full address, so this checks which file the check asks
        // for.
        Assert.Equal("GET http://www.device-vendor.example/update-info/SoftwareVersions.xml HTTP/1.1", served.Result);
        // With the listener stopped the connection is refused. Unlike the silent check at
        // start-up, the menu check reports the failure.
        site.Stop();
        Ui(() => Call("UpdateSearchMenuItemClick", null, EventArgs.Empty));
        Until(() => WasShown("Unable to check for updates of DeviceManager"));
    }

    [Fact]
    public void ColumnClickSortsByThatColumnAndAgainReverses()
    {
        Start();
        Func<string[]> types = () => Ui(() => Lv.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());
        // Column 1 is the type column.
        Ui(() => Call("DeviceListViewColumnClick", Lv, new ColumnClickEventArgs(1)));
        var ascending = types();
        // The first click sorts ascending by string.Compare.
        Assert.Equal(ascending.OrderBy(t => t, Comparer<string>.Create(string.Compare)), ascending);
        // Clicking the same column again reverses the order.
        Ui(() => Call("DeviceListViewColumnClick", Lv, new ColumnClickEventArgs(1)));
        Assert.Equal(Enumerable.Reverse(ascending), types());
    }

    [Fact]
    public void PluggingAUsbDeviceIntoTheDevicesFileAddsItsRowAndUnpluggingRemovesIt()
    {
        string file = Path.GetTempFileName();
        var devices = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Sample));
        // Removes the USB entries of kind RRXUSB; devices then holds the network entry but not the
        // USB one.
        devices.Where(d => (string)d["kind"] == "RRXUSB").ToList().ForEach(d => d.Remove());
        // A copy that also drops the network entry, so the window starts with neither.
        var withoutLab = (Newtonsoft.Json.Linq.JArray)devices.DeepClone();
        withoutLab.Where(d => (string)d["kind"] == "RRXIP").ToList().ForEach(d => d.Remove());
        File.WriteAllText(file, withoutLab.ToString());
        SimDevices.Load(file);
        Start();
        // Two rows fewer than the ten from the full sample.
        Assert.Equal(8, Ui(() => Lv.Items.Count));
        File.WriteAllText(file, devices.ToString());   // a network device switched on after the search, added by its address
        // Waits until the registry has re-read the file.
        Until(() => SimDevices.Present.Any(d => d.Name == "ObvaRo-X Lab"));
        onDialog = f =>
        {
            if (!(f is IPAddressDialog)) return false;
            Ctl<TextBox>(f, "ipTextBox").Text = "127.0.0.16";
            ((Button)f.AcceptButton).PerformClick();
            return true;
        };
        Ui(() => Call("AddIpMenuItemClick", null, EventArgs.Empty));
        // The device added by address is the ninth row.
        Until(() => Ui(() => Lv.Items.Count) == 9);
        // Restoring the sample brings the USB entry back as if it were plugged in.
        File.Copy(Sample, file, true);
        Until(() => Ui(() => Lv.Items.Count) == 10);   // the added device stays listed
        // The same device is listed twice, once as USB and once by address.
        Assert.Equal("- USB Device -", Row("ObvaRo-X Desk")[2]);
        Assert.Equal("127.0.0.16", Row("ObvaRo-X Lab")[2]);
        // Dropping the USB entry again is an unplug; its row goes and the added row stays.
        File.WriteAllText(file, devices.ToString());
        Until(() => Ui(() => Lv.Items.Count) == 9);
        // Plugging and unplugging show no dialogs.
        Assert.Empty(Shown());
        File.Delete(file);
    }

    [Fact]
    public void ExitClosesTheProgram()
    {
        Start();
        // Exit ends Main, so mainReturned is set and the window is disposed.
        Ui(() => Call("ExitMenuItemClick", null, EventArgs.Empty));
        Assert.True(mainReturned.Wait(10000));
        Assert.True(dm.IsDisposed);
        Assert.Empty(Shown());
    }
}
