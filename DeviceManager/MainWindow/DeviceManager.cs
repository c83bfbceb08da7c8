/*
 * Runs the main window of a device management tool: it finds USB and network devices, lists them,
 * shows the selected device's properties, and opens IR input/output and hardware/firmware windows
 * for each device. Discovery starts from the constructor. FindRRs rebuilds locInfoList under
 * locInfoListLock, on a worker task unless the USB-only option is set, and SetListView then turns
 * that list into list view rows. USB hotplug events later add or remove single entries in the same
 * list. Selecting a row sets currentLocationInfo, which SetProperties, the menu-enabling logic and
 * the window-opening and action handlers all read. Open windows are tracked in irIOWins and
 * hwFwInfoWins, keyed on the device's unique key; their Closed handlers remove the entry and
 * disconnect only when no other window for that device is still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaRo.DeviceManager.ModAdaptor;
using ObvaRo.DeviceManager.FirmwareInstall;
using ObvaRo.Module;
using ObvaRo.Util;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.ObvaRo4.USB;
using ObvaRo.DeviceManager.IPDialogs;
using ObvaRo.Gui;
using ObvaRo.DeviceManager.ObvaRo3;
using ObvaRo.DeviceManager.ObvaRo4;
using ObvaRo.DeviceManager.RRX;
using ObvaRo.Gui.SoftwareUpdate;
using ObvaRo.StreamIO;
using ObvaRo.USB;
using ObvaRo.USB.Xmos;

namespace ObvaRo.DeviceManager.MainWindow
{
    /// <summary>
    /// Main form of DeviceManager
    /// </summary>
    public partial class DeviceManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Window title text, read from the entry assembly's title attribute in the constructor and
        /// passed to each IR input/output window.
        /// </summary>
        protected string appName                               = null;
        /// <summary>
        /// Prefix for the message shown by both global exception handlers; they add a colon and
        /// pass the exception itself alongside it to ExceptionMessageBox.
        /// </summary>
        protected internal const string UHANDLED_ERR_MSG       = "Unhandled error - please contact ObvaRo support - support@vendor.example";
        /// <summary>
        /// Shown by GetLocationInfo when more than one row is selected; in that case no device
        /// becomes current.
        /// </summary>
        protected const string SELECT_MSG                      = "Only one device can be accessed at a time.";
        /// <summary>
        /// Shown when the node setup reports ConfigOK as false, which stops the IR or
        /// hardware/firmware window from opening for that XPort device.
        /// </summary>
        protected const string XPORT_MSG                       = "The XPort is not correctly configured for irNetBox operation.\nPlease try updating the configuration.";
        /// <summary>
        /// Used when opening a device window fails with a stream or remote I/O error.
        /// </summary>
        protected const string CONNECT_ERROR_MSG               = "Error when trying to open socket. The device may be in use by another application.";

        /// <summary>
        /// Property wrappers for the selected device as shown in the grid. They are kept in fields
        /// so the selection handler can remove the PropertyChanged subscription before the next
        /// device is shown.
        /// </summary>
        protected RR3Properties rr3Properties                  = null;
        protected RR4Properties rr4Properties                  = null;
        protected ModAdaptorProperties modAdptProperties          = null;
        protected RRXProperties rrxProperties                  = null;

        /// <summary>
        /// Shared device list. FindRRs replaces it as a whole, the USB hotplug handlers and
        /// AddIpToList grow or shrink it, and SetListView reads it. Every write takes
        /// locInfoListLock because the search runs on a worker task and the hotplug handlers
        /// marshal their UI work through Invoke.
        /// </summary>
        protected IList<LocationInfo> locInfoList              = null; // List of devices already found
        /// <summary>
        /// Set only by the selection handler from the single selected row; null when nothing is
        /// selected.
        /// </summary>
        protected LocationInfo currentLocationInfo             = null; // The currently selected device
        /// <summary>
        /// Holds at most one IR input/output window per device. The Show methods look up this table
        /// before creating a window, and IrInputOutputWinClosed removes the entry.
        /// </summary>
        protected System.Collections.Hashtable irIOWins        = new System.Collections.Hashtable(); // Windows that are open, keyed on unique location
        /// <summary>
        /// Holds at most one hardware/firmware window per device, with the same
        /// lookup-before-create rule; HwFwInfoWinClosed removes entries.
        /// </summary>
        protected System.Collections.Hashtable hwFwInfoWins    = new System.Collections.Hashtable(); // Windows that are open, keyed on unique location
        /// <summary>
        /// Copied from the NonRRSearch option at start-up and after the Options dialog returns OK;
        /// FindRRs passes its negation to the network search.
        /// </summary>
        protected bool nonRrXPortSearch                        = false;      // Whether to include the misc. IP devices in the network search
        /// <summary>
        /// Refreshed from the AllowXRR4TypeChange option in OptionsMenuItemClick and again in
        /// SetConfig, where it forces the type selection dialog for non-RR1 devices too.
        /// </summary>
        protected static bool allowRr4TypeChange               = false;

        /// <summary>
        /// Drag-and-drop IR data taken from the last IR window that closed holding some; it is
        /// handed to the next IR window that opens, so the data carries across windows.
        /// </summary>
        protected ObvaRo.DragDrop.IrPacketDragDropDataObject Irpdo  = null;
        /// <summary>
        /// Learn-signal flag, captured together with Irpdo from the closing window and passed to
        /// new IR windows.
        /// </summary>
        private  bool learnedIrSig                             = false;

        /// <summary>
        /// Modal dialog shown during a network search. FindRRs closes it from its finally block
        /// through Invoke, which ends the ShowDialog call in SearchForRRs.
        /// </summary>
        protected ObvaRoSearchDialog SearchDlg                 = null;
        /// <summary>
        /// Option values created in the constructor and handed to the Options dialog; searches and
        /// firmware windows read UsbOnlySearch, NonRRSearch and FwUpdateSource from it.
        /// </summary>
        private readonly OptionValues options                  = null;
        /// <summary>
        /// The most recent wait dialog, replaced for each device restart or search-preparation
        /// wait.
        /// </summary>
        private ProgressBarDialog pbDlg                        = null;


        /// <summary>
        /// Static reference to the running main form, set in the constructor.
        /// </summary>
        internal static DeviceManager DmInstance = null;
        /// <summary>
        /// Guards locInfoList against concurrent change by the search task, hotplug handlers and UI
        /// handlers.
        /// </summary>
        private readonly object locInfoListLock                = new object(); // Lock around the use of the LocationInfo list
        /// <summary>
        /// True only while CloseAUsbDevice closes an unplugged device's windows. The Closed
        /// handlers check it and skip Disconnect for a device that is already gone.
        /// </summary>
        private bool rrxUnplugged                              = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceManager()
        {
            InitializeComponent();
            // The static instance is set before any search starts.
            DmInstance = this;

            // Both handlers route unhandled exceptions into an ExceptionMessageBox.
            // ThreadException covers exceptions raised in the UI thread's message loop;
            // UnhandledException covers the other threads.
            Application.ThreadException                     += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException      += CurrentDomain_UnhandledException;

            // Turns on the factory check on the XPort stream type before any device is found.
            ObvaRo4XPort.DoFactoryCheck  = true;
            // Requires the entry assembly to carry an AssemblyTitleAttribute; with none,
            // attributes[0] indexes an empty array and throws IndexOutOfRangeException.
            AssemblyTitleAttribute[] attributes             = (AssemblyTitleAttribute[])Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
            appName                                         = attributes[0].Title;

            options                                         = new OptionValues();
            // Starts the network search filter from the stored option.
            nonRrXPortSearch                                = options.NonRRSearch;

            // The first search is queued to the UI thread's synchronization context rather than
            // run inline, so it starts once the message loop is running. hideMsg true suppresses
            // the "no devices" message at start-up, and startingUp true subscribes the USB hotplug
            // handler this one time.
            var search = new Task(() => { SearchForRRs(true, true); });
            search.Start(TaskScheduler.FromCurrentSynchronizationContext());

            // Start-up update check in automatic mode; the Help menu calls the same method with
            // autoCheck false.
            DoSoftwareUpdateSearch(true);
        }

        /// <summary>
        /// Main entry point to the app
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Visual styles must be enabled before the first control is created.
            Application.EnableVisualStyles();
            Application.Run(new DeviceManager());
        }

        /// <summary>
        /// Generic "catcher-of-all-exceptions" - provides a final chance to show a message
        /// informing the user of the unhandled exception. Clearly there is a bug somewhere
        /// :(
        /// </summary>
        protected void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Final handler for exceptions on any thread; the exception object is cast to
            // Exception for the dialog.
            ShowDialogExceptionBox(UHANDLED_ERR_MSG + ": ", (Exception) e.ExceptionObject);
        }

        /// <summary>
        /// Override default WinForms behaviour
        /// </summary>
        protected void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Replaces the default WinForms error dialog for exceptions thrown in UI event
            // handlers.
            ShowDialogExceptionBox(UHANDLED_ERR_MSG + ": ", e.Exception);
        }

        protected void ShowDialogExceptionBox(string msg, Exception ex)
        {
            // Modal error dialog that carries this form's icon and a fixed title; used by the
            // global handlers and by FindObvaRoAtIp.
            Form ewd = new ExceptionMessageBox(msg, ex)
            {
                Icon = Icon,
                Text = "Device Manager Error"
            };
            ewd.ShowDialog();
        }

        /// <summary>
        /// Do a software update search
        /// </summary>
        protected void DoSoftwareUpdateSearch(bool autoCheck)
        {
            // The update search gets this form wrapped in HostAppWrapper, the form's type name
            // passed both as is and with a fixed prefix, the auto flag and the icon.
            UpdateSearch updSearch = new UpdateSearch(new HostAppWrapper(this), GetType().Name, "ObvaRo" + GetType().Name, autoCheck, Icon);
            // DoSearch is queued on StaTaskScheduler instead of the default pool, with no
            // cancellation token, so this method returns at once.
            Task.Factory.StartNew(() => updSearch.DoSearch(), CancellationToken.None, TaskCreationOptions.None, new StaTaskScheduler());
        }

        /// <summary>
        /// Open Input/Output window for a ObvaRo3
        /// </summary>
        protected void ShowRr3IrIOWindow()
        {
            try
            {
                // All the Show methods follow this pattern: look up the device's unique key, and
                // create and register a window only when none exists; otherwise restore and focus
                // the existing one.
                string key = currentLocationInfo.GetUniqueKey();
                RR3IrIOWindow window             = (RR3IrIOWindow)irIOWins[key];
                if (window == null)
                {
                    // Building the window takes the device object for the current location, plus
                    // the drag-drop data and learn flag kept from the last closed IR window.
                    window = new RR3IrIOWindow(appName, currentLocationInfo.GetObvaRo() as IObvaRo3, Irpdo, learnedIrSig, Icon)
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    };
                    // Needed so that a WPF window shown modelessly from a WinForms message loop
                    // receives keyboard input.
                    ElementHost.EnableModelessKeyboardInterop(window);
                    // The Closed handler removes the table entry again, so a later request creates
                    // a fresh window.
                    window.Closed += IrInputOutputWinClosed;
                    window.Show();
                    // The window is added only after Show returns, so a window whose construction
                    // or display throws is never registered.
                    irIOWins.Add(key, window);
                }
                else
                {
                    // A minimized window is restored first, so the focused window is visible.
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                    {
                        window.WindowState = System.Windows.WindowState.Normal;
                    }
                    window.Focus();
                }
            }
            catch (StreamIOException)
            {
                // An RR3 connection failure reports the device name rather than its IP address.
                CustomMessageBox.ShowDialog(CONNECT_ERROR_MSG, "Unable to connect to device: " + currentLocationInfo.Name, CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (Exception ex)
            {
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
            }
        }

        /// <summary>
        /// Open Input/Output window for a ObvaRo4
        /// </summary>
        protected void ShowRr4IrIOWindow()
        {
            RR4IrIOWindow window    = null;
            // The device is resolved before the try block, so the catch-all handler can disconnect
            // it if window creation fails part way.
            IObvaRo4 rr4            = currentLocationInfo.GetObvaRo() as IObvaRo4;
            try
            {
                string key          = currentLocationInfo.GetUniqueKey();
                window              = (RR4IrIOWindow)irIOWins[key];
                if (window == null)
                {
                    window = new RR4IrIOWindow(appName, rr4, Irpdo, learnedIrSig, Icon)
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    };
                    // Factory mode blocks the window only for non-MKIV types. The window object is
                    // already built at this point, but it is dropped without Show or registration.
                    if (!LocationInfo.IsMKIV(currentLocationInfo.RRType)
                        && currentLocationInfo.IsFactoryMode)
                    {
                            CustomMessageBox.ShowDialog("The device is in factory mode - please contact ObvaRo support - support@vendor.example.", "Unable to open IR I+O window",
                                                        CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                            return;
                    }
                    ElementHost.EnableModelessKeyboardInterop(window);
                    window.Closed += IrInputOutputWinClosed;
                    window.Show();
                    irIOWins.Add(key, window);
                }
                else
                {
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                    {
                        window.WindowState = System.Windows.WindowState.Normal;
                    }
                    window.Focus();
                }
            }
            catch (RR4NotAvailableException)
            {
                // window is non-null only when construction succeeded, so CloseDlg runs only on a
                // built window. No message is shown for this exception.
                window?.CloseDlg();
            }
            catch (ObvaRo4CommTimeoutException ex)
            {
                // Communication timeouts show the exception's own message.
                CustomMessageBox.ShowDialog(ex.Message, "Cannot connect to device", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (StreamIOException)
            {
                // Stream and remote I/O failures name the device by IP address through
                // NetworkConnectionFailure.
                NetworkConnectionFailure(currentLocationInfo, CONNECT_ERROR_MSG);
            }
            catch (ObvaRo4SIORemoteException)
            {
                NetworkConnectionFailure(currentLocationInfo, CONNECT_ERROR_MSG);
            }
            catch (Exception ex)
            {
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
                // Any other failure disconnects a device that was left connected, after the error
                // dialog closes.
                if (rr4 != null)
                    if (rr4.IsConnected())
                        rr4.Disconnect();
            }
        }

        /// <summary>
        /// Open Input/Output window for a ObvaRoX
        /// </summary>
        protected void ShowRrxIrIOWindow()
        {
            // GetInstance gives the ObvaRoX object for the current location before the try block,
            // for the same disconnect on failure.
            ObvaRoX rrx = ObvaRoX.GetInstance(currentLocationInfo);
            try
            {
                string key = currentLocationInfo.GetUniqueKey();
                RRXIrIOWindow window             = (RRXIrIOWindow)irIOWins[key];
                if (window == null)
                {
                    window = new RRXIrIOWindow(appName, rrx, Irpdo, learnedIrSig, Icon)
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                    };
                    ElementHost.EnableModelessKeyboardInterop(window);
                    window.Closed += IrInputOutputWinClosed;
                    window.Show();
                    irIOWins.Add(key, window);
                }
                else
                {
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                    {
                        window.WindowState = System.Windows.WindowState.Normal;
                    }
                    window.Focus();
                }
            }
            catch (ObvaRo4CommTimeoutException ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Cannot connect to device", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (StreamIOTimeoutException)
            {
                // Stream timeouts report the device name rather than its IP address.
                CustomMessageBox.ShowDialog(CONNECT_ERROR_MSG, "Unable to connect to device: " + currentLocationInfo.Name, CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (ObvaRo4SIORemoteException)
            {
                NetworkConnectionFailure(currentLocationInfo, CONNECT_ERROR_MSG);
            }
            catch (Exception ex)
            {
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
                if (rrx != null)
                    if (rrx.IsConnected())
                        rrx.Disconnect();
            }
        }

        /// <summary>
        /// Builds the message title from the IP address of an XPort, XS or ObvaRoX IP location. For
        /// any other type ip stays null, and the title ends after the colon, because concatenating
        /// a null string adds nothing.
        /// </summary>
        private static void NetworkConnectionFailure(LocationInfo locInfo, string msg)
        {
            IPAddress ip = null;
            if (locInfo is ObvaRo4XPortLocationInfo)
                ip = ((ObvaRo4XPortLocationInfo) locInfo).IPAddress;
            else
            {
                if (locInfo is ObvaRo4XSLocationInfo)
                    ip = ((ObvaRo4XSLocationInfo) locInfo).IPAddress;
                else
                {
                    if (locInfo is ObvaRoXIpLocationInfo)
                        ip = ((ObvaRoXIpLocationInfo) locInfo).IPAddress;
                }
            }
            CustomMessageBox.ShowDialog(msg,
                "Unable to connect to device: " + ip?.ToString(),
                CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
        }

        /// <summary>
        /// Open Hardware/Firmware window for a ObvaRo4
        /// </summary>
        protected void ShowRr4HwFwInfoWindow(NodeSetup nodeSetup=null)
        {
            // nodeSetup is passed only by HwFwInfoWindowOpening for XPort devices, already loaded
            // and checked; the other callers leave it null.
            RR4HwFwInfoWindow window    = null;
            IObvaRo4 rr4                = currentLocationInfo.GetObvaRo() as IObvaRo4;
            try
            {
                string key       = currentLocationInfo.GetUniqueKey();
                window           = (RR4HwFwInfoWindow)hwFwInfoWins[key];
                if (window == null)
                {
                    window       = new RR4HwFwInfoWindow(rr4, options.FwUpdateSource, Icon, nodeSetup)
                                        {WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen};
                    // As in the IR version, factory mode on a non-MKIV type drops the new window
                    // before it is shown.
                    if (!LocationInfo.IsMKIV(currentLocationInfo.RRType) 
                        && currentLocationInfo.IsFactoryMode)
                    {
                            CustomMessageBox.ShowDialog("The device is in factory mode - please contact ObvaRo support - support@vendor.example.", "Unable to open Hardware/Firmware window",
                                                        CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                            return;
                    }
                    ElementHost.EnableModelessKeyboardInterop(window);
                    // NameChanged lets a rename made in the window reach the grid, the list rows
                    // and the IR window title through OnNameChanged.
                    window.NameChanged += OnNameChanged;
                    window.Closed      += HwFwInfoWinClosed;
                    window.Show();
                    hwFwInfoWins.Add(key, window);
                }
                else
                {
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                    {
                        window.WindowState = System.Windows.WindowState.Normal;
                    }
                    window.Focus();
                }
            }
            catch (RR4NotAvailableException)
            {
                window?.CloseDlg();
            }
            catch (ObvaRo4CommTimeoutException ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Cannot connect to device", 
                    CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (AggregateException)
            {
                // An AggregateException is reported as a failure to read firmware information over
                // the network, with the device's IP address in the title.
                NetworkConnectionFailure(currentLocationInfo, "Error when trying to read firmware information. The device may be in use by another application.");
            }
            catch (StreamIOException)
            {
                NetworkConnectionFailure(currentLocationInfo, CONNECT_ERROR_MSG);
            }
            catch (ObvaRo4SIORemoteException)
            {
                NetworkConnectionFailure(currentLocationInfo, CONNECT_ERROR_MSG);
            }
            catch (Exception ex)
            {
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
                // Unexpected failures disconnect a device that was left connected.
                if (rr4 != null)
                    if (rr4.IsConnected())
                        rr4.Disconnect();
            }
        }

        /// <summary>
        /// Open Hardware/Firmware window for a ModuleAdaptor
        /// </summary>
        protected void ShowModAdptHwFwInfoWindow()
        {
            // The as-cast gives null for anything that is not a ModuleAdaptor; the catch-all then
            // skips the disconnect.
            ModuleAdaptor modAdpt = currentLocationInfo.GetObvaRo() as ObvaRo.Module.ModuleAdaptor;
            try
            {
                string key       = currentLocationInfo.GetUniqueKey();
                ModAdptHwFwInfoWindow window    = (ModAdptHwFwInfoWindow)hwFwInfoWins[key];
                if (window == null)
                {
                    // Unlike the ObvaRo4 and ObvaRoX versions, this window gets no NameChanged
                    // subscription, and no factory-mode check is made.
                    window       = new ModAdptHwFwInfoWindow(modAdpt, options.FwUpdateSource, Icon)
                                        {WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen};
                    ElementHost.EnableModelessKeyboardInterop(window);
                    window.Closed      += HwFwInfoWinClosed;
                    window.Show();
                    hwFwInfoWins.Add(key, window);
                }
                else
                {
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                    {
                        window.WindowState = System.Windows.WindowState.Normal;
                    }
                    window.Focus();
                }
            }
            catch (ObvaRo4CommTimeoutException ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Cannot connect to device", 
                    CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (StreamIOTimeoutException)
            {
                // Stream timeouts report the device name.
                CustomMessageBox.ShowDialog(CONNECT_ERROR_MSG, "Unable to connect to device: " + currentLocationInfo.Name, CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (Exception ex)
            {
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
                if (modAdpt != null)
                    if (modAdpt.IsConnected())
                        modAdpt.Disconnect();
            }
        }

        /// <summary>
        /// Open Hardware/Firmware window for a ObvaRoX
        /// </summary>
        protected void ShowRrxHwFwInfoWindow()
        {
            // Resolved before the try block, so the catch-all handler can disconnect it.
            ObvaRoX rrx = ObvaRoX.GetInstance(currentLocationInfo);
            try
            {
                string key        = currentLocationInfo.GetUniqueKey();
                RRXHwFwInfoWindow window = (RRXHwFwInfoWindow)hwFwInfoWins[key];
                if (window == null)
                {
                    // The window receives the firmware update source from the options.
                    window = new RRXHwFwInfoWindow(rrx, options.FwUpdateSource, Icon){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen};
                    ElementHost.EnableModelessKeyboardInterop(window);
                    window.NameChanged += OnNameChanged;
                    window.Closed      += HwFwInfoWinClosed;
                    window.Show();
                    hwFwInfoWins.Add(key, window);
                }
                else
                {
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                    {
                        window.WindowState = System.Windows.WindowState.Normal;
                    }
                    window.Focus();
                }
            }
            catch (ObvaRo4CommTimeoutException ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Cannot connect to device", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (AggregateException ex)
            {
                // Likely to be a problem in establishing the network connection - detect this, otherwise unexpected exception message will appear
                if (currentLocationInfo is ObvaRoXIpLocationInfo rrxIpLocInfo)
                {
                    // Only IP-connected ObvaRoX devices get the network failure message here.
                    NetworkConnectionFailure(rrxIpLocInfo,
                        "Error when trying to read firmware information. The device may be in use by another application.");
                }
                else
                {
                    // For other location types the exception is wrapped in a new
                    // AggregateException and thrown out of this method; the sibling catch blocks
                    // do not handle it.
                    throw new AggregateException(ex);
                }
            }
            catch (StreamIOTimeoutException)
            {
                CustomMessageBox.ShowDialog(CONNECT_ERROR_MSG, "Unable to connect to device: " + currentLocationInfo.Name, CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
            }
            catch (ObvaRo4SIORemoteException)
            {
                NetworkConnectionFailure(currentLocationInfo, CONNECT_ERROR_MSG);
            }
            catch (Exception ex)
            {
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
                if (rrx != null)
                    if (rrx.IsConnected())
                        rrx.Disconnect();
            }
        }

        /// <summary>
        /// Find any devices attached to this machine.
        /// * USB devices are first (RR3, RR4 & RRX)
        /// * network devices are next (RR4 & RRX)
        /// </summary>
        protected void FindRRs()
        {
            try
            {
                // Every device object from an earlier search is disposed before enumerating
                // afresh.
                RRUtil.DisposeOfAllRedRats();    // Remove any and all IObvaRo objects
                var foundDevices    = new List<LocationInfo>();

                // USB stuff...
                foundDevices.AddRange(ObvaRo3USBImpl.FindDevices());
                // USB enumeration runs whatever the USB-only option says; RR3, ObvaRoX USB devices
                // and module adaptors are added in that order.
                foundDevices.AddRange(ObvaRoXUsbDevice.FindDevices());
                foundDevices.AddRange(ModuleAdaptor.FindDevices());
                // ... and done

                if (!options.UsbOnlySearch)
                {
                    // The network search runs unless UsbOnlySearch is set; its argument is the
                    // negated NonRRSearch option.
                    foundDevices.AddRange(ObvaRo4IPStreamIO.FindDevices(!nonRrXPortSearch));

                    //Remove any network-connected ObvaRoX devices which have the ethernet connection, but not the USB connection - no need to display them twice
                    List<ObvaRoXIpLocationInfo> ipList = foundDevices.OfType<ObvaRoXIpLocationInfo>().ToList();
                    // Removes duplicates, so an ObvaRoX seen both over USB and on the network
                    // keeps only its USB entry. Example: USB serials {42} and IP serials {42, 43}
                    // leave only the IP entry for 43. Looping over the separate ipList lets
                    // entries be removed from foundDevices inside the loop.
                    List<ObvaRoXUsbLocationInfo> usbList = foundDevices.OfType<ObvaRoXUsbLocationInfo>().ToList();
                    foreach (var rrXIpLocInfo in ipList)
                    {
                        if (usbList.Any(li => li.SerialNumber == rrXIpLocInfo.SerialNumber))
                            foundDevices.Remove(rrXIpLocInfo);
                    }
                }
                // The list is built locally and published with one assignment under the lock, so
                // readers never see a half-built list.
                lock (locInfoListLock)
                {
                    locInfoList = foundDevices;
                }
            }
            catch (Exception ex)
            {
                // The error box is shown from whichever thread FindRRs runs on; locInfoList keeps
                // its previous value.
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
            }
            finally
            {
                // The finally block also runs after a failure, so the search dialog is closed
                // either way. Invoke marshals Close onto the UI thread, and the IsHandleCreated
                // test avoids calling Invoke on a form without a window handle, which throws.
                if (IsHandleCreated)
                {
                    Invoke(new Action(() =>
                    {
                        // In USB-only mode no search dialog was shown, so none is closed.
                        if (!options.UsbOnlySearch)
                            SearchDlg.Close();
                    }));
                }
            }
        }

        /// <summary>
        /// Perform the search for devices, otherwise just populate the list with pre-existing devices
        /// </summary>
        /// <param name="hideMsg">If true, "no devices found" msg is suppressed</param>
        private void SearchForRRs(bool hideMsg=false, bool startingUp=false)
        {
            try
            {
                // For a network search, FindRRs runs on a worker task while the modal search
                // dialog blocks here; once FindRRs closes it, the list view is filled. In USB-only
                // mode FindRRs runs inline on this thread.
                if (!options.UsbOnlySearch)
                {
                    Task.Run(() => FindRRs());
                    SearchDlg = new ObvaRoSearchDialog();
                    SearchDlg.ShowDialog();
                }
                else
                {
                    FindRRs();
                }
                // Rebuilds the rows from the freshly published list.
                SetListView();
                // The null-conditional makes null?.Count == 0 false, so no message appears when
                // the list was never assigned.
                if (locInfoList?.Count == 0 && !hideMsg)
                {
                    CustomMessageBox.ShowDialog("No ObvaRo devices found.", "Information", 
                        CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
                }

                // Subscribed only on the start-up call, so repeated Find commands don't add the
                // hotplug handler again.
                if (startingUp)
                {
                    UsbDeviceFactory.UsbHotplugHandler.UsbPlugEvent += UsbPlugEventHandler;
                }

            }
            catch (Exception ex)
            {
                ExceptionMessageBox ewd = new ExceptionMessageBox(ex);
                ewd.ShowDialog();
            }
        }

        /// <summary>
        /// Closes any open device windows before FindRRs disposes every device object, clears the
        /// selection-driven controls, then searches with the "no devices" message enabled.
        /// </summary>
        private void NewDeviceSearch()
        {
            if (DeviceWindowOpen) CloseAllWindows();
            ResetGuiComponents();
            SearchForRRs(false, false);
        }

        /// <summary>
        /// Populate the device property grid
        /// </summary>
        internal void SetProperties(LocationInfo locInfo)
        {
            // All four context items are hidden first; each branch then shows only those its
            // device type supports and returns, so the first matching type wins.
            irIOContextMenuItem.Visible        = false;
            hwFwContextMenuItem.Visible        = false;
            webpageContextMenuItem.Visible     = false;
            configXPortContextMenuItem.Visible = false;

            // properties of ObvaRo3 device
            if (locInfo is ObvaRo3LocationInfo rr3Info)
            {
                // RR3 devices show an editable wrapper whose changes refresh the list rows, and
                // offer only the IR item.
                rr3Properties                                   = new RR3Properties(rr3Info);
                rr3Properties.PropertyChanged                   += OnDevicePropertyChanged;
                devicePropertyGrid.SelectedObject               = rr3Properties;
                irIOContextMenuItem.Visible                        = true;
                return;
            }

            // properties of ObvaRo4-XPort device
            if (locInfo is ObvaRo4XPortLocationInfo rr4XPortLocInfo)
            {
                // XPort devices first show plain RR4Properties. DisplayXPortConfigInfo then reads
                // the node setup on a pool thread and swaps in the fuller RR4XPortProperties; no
                // PropertyChanged subscription exists until that swap.
                devicePropertyGrid.SelectedObject = new RR4Properties(rr4XPortLocInfo);
                Task.Run(() => DisplayXPortConfigInfo(rr4XPortLocInfo));
                irIOContextMenuItem.Visible        = true;
                hwFwContextMenuItem.Visible        = true;
                configXPortContextMenuItem.Visible = true;
                return;
            }

            // properties of ObvaRo4-IP device
            if (locInfo is ObvaRo4XSLocationInfo rr4XSLocInfo)
            {
                // XS devices keep their wrapper in rr4Properties, so the next selection can
                // unsubscribe it; they also offer the webpage item.
                rr4Properties                       = new RR4Properties(rr4XSLocInfo);
                rr4Properties.PropertyChanged       += OnDevicePropertyChanged;
                devicePropertyGrid.SelectedObject   = rr4Properties;
                irIOContextMenuItem.Visible         = true;
                hwFwContextMenuItem.Visible         = true;
                webpageContextMenuItem.Visible      = true;
                return;
            }

            // properties of ObvaRo4-USB device
            if (locInfo is ObvaRo4USBLocationInfo rr4USBLocInfo)
            {
                // ObvaRo4 USB devices get a wrapper with no field and no PropertyChanged
                // subscription.
                devicePropertyGrid.SelectedObject = new RR4USBProperties(rr4USBLocInfo);
                irIOContextMenuItem.Visible   = true;
                hwFwContextMenuItem.Visible   = true;
                return;
            }

            // properties of ModuleAdaptor device
            if (locInfo is ModuleAdaptorLocationInfo modAdptLocInfo)
            {
                // Module adaptors offer only the hardware/firmware item.
                modAdptProperties                               = new ModAdaptorProperties(modAdptLocInfo);
                modAdptProperties.PropertyChanged                   += OnDevicePropertyChanged;
                devicePropertyGrid.SelectedObject               = modAdptProperties;
                hwFwContextMenuItem.Visible                        = true;
                return;
            }

            // properties of ObvaRoX-IP device
            if (locInfo is ObvaRoXIpLocationInfo rrxIpLocInfo)
            {
                // RRXIpProperties is stored in the RRXProperties field, so the selection handler
                // unsubscribes it the same way as the USB variant.
                rrxProperties = new RRXIpProperties(rrxIpLocInfo);
                rrxProperties.PropertyChanged += OnDevicePropertyChanged;
                devicePropertyGrid.SelectedObject = rrxProperties;
                irIOContextMenuItem.Visible = true;
                hwFwContextMenuItem.Visible = true;
                webpageContextMenuItem.Visible = true;
                return;
            }

            // properties of ObvaRoX-USB device
            if (locInfo is ObvaRoXUsbLocationInfo rrxUsbLocInfo)
            {
                // ObvaRoX USB devices offer IR and hardware/firmware but no webpage.
                rrxProperties = new RRXProperties(rrxUsbLocInfo);
                rrxProperties.PropertyChanged += OnDevicePropertyChanged;
                devicePropertyGrid.SelectedObject = rrxProperties;
                irIOContextMenuItem.Visible = true;
                hwFwContextMenuItem.Visible = true;
            }


        }

        private void DisplayXPortConfigInfo(ObvaRo4XPortLocationInfo rr4XPortLocInfo)
        {
            // Runs on a thread-pool task started by SetProperties, so the network read in
            // LoadNodeSetup doesn't block the UI.
            NodeSetup nodeSetup             = LoadNodeSetup(rr4XPortLocInfo);
            // The grid and row changes are marshalled to the UI thread through the grid's Invoke.
            devicePropertyGrid.Invoke((MethodInvoker)(() =>
            {
                // The selection may have moved on while the setup was being read. The grid is
                // replaced only if this device is still current, but the row colour is updated
                // either way.
                if (rr4XPortLocInfo.Equals(currentLocationInfo))   // still the selected device
                {
                    rr4Properties                   = new RR4XPortProperties(rr4XPortLocInfo, nodeSetup);
                    rr4Properties.PropertyChanged   += OnDevicePropertyChanged;
                    devicePropertyGrid.SelectedObject = rr4Properties;
                }
                // Finds the row whose LocationInfo equals this device; if the list was rebuilt
                // without it, nothing is coloured.
                DeviceListViewItem rrlvi = deviceListView.Items.Cast<DeviceListViewItem>().SingleOrDefault(i=> i.LocationInfo.Equals(rr4XPortLocInfo));
                if (rrlvi != null)
                {
                    HighlightXPortConfig(nodeSetup, rrlvi);
                }
            }));            
        }

        private static void HighlightXPortConfig(NodeSetup nodeSetup, ListViewItem rrlvi)
        {
            // Red marks a device whose setup could not be read (null) or is not configured
            // correctly; black marks one that is.
            if (nodeSetup == null || !nodeSetup.ConfigOK)
                rrlvi.ForeColor = System.Drawing.Color.Red;
            else
                rrlvi.ForeColor = System.Drawing.Color.Black;  
        }
        
        /// <summary>
        /// Reads the XPort setup data. Any failure is shown as an error and becomes a null return:
        /// the window and configure paths stop on null, and the highlighter shows it as red.
        /// </summary>
        protected NodeSetup LoadNodeSetup(ObvaRo4XPortLocationInfo rr4LocInfo)
        {
            NodeSetup ns = new NodeSetup(rr4LocInfo);
            try
            {
                ns.GetSetupData();
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Problem reading Setup Information",
                    CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                return null;
            }
            return ns;
        }

        /// <summary>
        /// populate the ListView with found devices
        /// </summary>
        internal void SetListView()
        {
            // Clearing the items also drops the current selection; callers that change the list
            // follow with ResetGuiComponents or a selection refresh.
            deviceListView.Items.Clear();
            lock (locInfoListLock)
            {
                // Creates one DeviceListViewItem per LocationInfo, in list order, while holding
                // the lock so a hotplug change can't alter the list mid-loop.
                foreach (DeviceListViewItem rrlvi in locInfoList.Select(locInfo => new DeviceListViewItem(locInfo)))
                    deviceListView.Items.Add(rrlvi);
            }
        }

        public void UsbPlugEventHandler(object sender, UsbHotPlugHandler.UsbPlugHandlerEventArgs usbPlugEventArgs)
        {
            // Attach and detach events carry the device serial number; other event types are
            // ignored.
            switch (usbPlugEventArgs.plugEventType)
            {
                case UsbHotPlugHandler.DevicePlugEventEnum.DeviceAttached:
                    AddUsbRR(usbPlugEventArgs.deviceSerialNumber);
                    break;
                case UsbHotPlugHandler.DevicePlugEventEnum.DeviceDetached:
                    RemoveUsbRR(usbPlugEventArgs.deviceSerialNumber);
                    break;
            }
        }

        private void AddUsbRR(int sn)
        {
            // Example: serial 1234 is attached. If no XmosUsbLocationInfo with 1234 is listed, the
            // ObvaRoX USB devices and module adaptors are enumerated again, and the first entry
            // with serial 1234 is appended. If that enumeration doesn't find it, nothing changes.
            lock (locInfoListLock)
            {
                // The list can still be null if no search has published one yet.
                if (locInfoList == null)
                    locInfoList = new List<LocationInfo>();
                XmosUsbLocationInfo usbLi;
                // A serial already in the list returns early, so repeated attach events don't
                // create duplicate rows.
                if (locInfoList.OfType<XmosUsbLocationInfo>().Any(li => li.SerialNumber == sn))
                        return; // it's already there, no need to add
                // It's not already there - found it!
                var foundDevices        = new List<LocationInfo>();
                foundDevices.AddRange(ObvaRoXUsbDevice.FindDevices());
                foundDevices.AddRange(ModuleAdaptor.FindDevices());
                usbLi = foundDevices.OfType<XmosUsbLocationInfo>().FirstOrDefault(li => li.SerialNumber == sn);
                if (usbLi == null) return;
                locInfoList.Add(usbLi);
            }
            // The rows are rebuilt on the UI thread and the controls reset, since the rebuild
            // clears the selection.
            if (IsHandleCreated)
            {
                Invoke(new Action(SetListView));
                Invoke(new Action(ResetGuiComponents));
            }
        }

        private void RemoveUsbRR(int sn)
        {
            lock (locInfoListLock)
            {
                // Only XmosUsbLocationInfo entries are matched by serial; an unknown serial
                // returns with no UI change.
                XmosUsbLocationInfo usbLi = locInfoList.OfType<XmosUsbLocationInfo>().SingleOrDefault(li => li.SerialNumber == sn);
                if (usbLi == null) return;
                locInfoList.Remove(usbLi);
            }
            // Windows for the removed serial are closed on the UI thread before the list is
            // rebuilt.
            if (DeviceWindowOpen) Invoke(new Action(() => CloseAUsbDevice(sn)));

            if (IsHandleCreated)
            {
                Invoke(new Action(SetListView));
                // Runs after the rebuild, so the selection handler sees the new rows.
                Invoke(new Action(() => CompleteUsbRemove(sn)));
            }
        }

        // CloseAllWindows and CloseAUsbDevice name the WPF windows (not loadable under Mono): reached only when one is open
        private bool DeviceWindowOpen => irIOWins.Count + hwFwInfoWins.Count > 0;

        private void CloseAUsbDevice(int sn)
        {
            // Looks for the window whose key equals the serial number's decimal string, e.g.
            // serial 1234 matches key 1234. A missing entry gives a default DictionaryEntry with a
            // null Value, so the as-cast yields null.
            var win = hwFwInfoWins.Cast<DictionaryEntry>().SingleOrDefault(item => item.Key.Equals(sn.ToString())).Value as RRXHwFwInfoWindow;
            if (win != null)
            {
                // The flag is raised only around CloseDlg, so the Closed handler skips Disconnect
                // for this unplugged device.
                rrxUnplugged = true;
                win.CloseDlg();
                rrxUnplugged = false;
            }
            else
            {
                // When the entry is not an ObvaRoX window, the module adaptor window for the same
                // key, if any, is closed.
                var modAdptWin = hwFwInfoWins.Cast<DictionaryEntry>().SingleOrDefault(item => item.Key.Equals(sn.ToString())).Value as ModAdptHwFwInfoWindow;
                modAdptWin?.CloseDlg();
            }
            // The IR window gets the same flag treatment; only ObvaRoX IR windows are matched.
            var rrxIrIoWin = irIOWins.Cast<DictionaryEntry>().SingleOrDefault(item => item.Key.Equals(sn.ToString())).Value as RRXIrIOWindow;
            if (rrxIrIoWin == null)
                return;
            rrxUnplugged = true;
            rrxIrIoWin.CloseDlg();
            rrxUnplugged = false;
        }

        private void CompleteUsbRemove(int sn)
        {
            // If the unplugged device was selected, rerunning the selection handler finds no
            // selected row in the rebuilt list. It then drops the property subscription, sets
            // currentLocationInfo to null and resets the controls. Otherwise only the controls are
            // reset.
            if (currentLocationInfo is XmosUsbLocationInfo li && li.SerialNumber == sn)
                DeviceListViewSelectedIndexChanged(null, null); // simulate the select event as properties are hidden
            else
                ResetGuiComponents();
        }

        /// <summary>
        /// Find button pressed on Menu Bar
        /// </summary>
        private void FindMenuItemClick(object sender, EventArgs e)
        {
            // Find, also bound to F5, runs a full new search.
            NewDeviceSearch();
        }

        /// <summary>
        /// Close all open windows
        /// </summary>
        private void CloseAllWindows()
        {
            // The keys are copied to an array first because each CloseDlg can run a Closed handler
            // that removes entries from the same table. The lookup in Select then returns null for
            // any key already removed, and null matches none of the type tests.
            object[] keys = new object[irIOWins.Count];
            irIOWins.Keys.CopyTo(keys, 0);
            foreach (var irIoWin in keys.Select(key => irIOWins[key]))
            {
                if (irIoWin is RR4IrIOWindow w)
                  w.CloseDlg();
                else
                {
                    if (irIoWin is RRXIrIOWindow rrxWin)
                        rrxWin.CloseDlg();
                    else
                    {
                        if (irIoWin is RR3IrIOWindow rr3Win)
                            rr3Win.CloseDlg();
                    }
                }
            }
            keys = new object[hwFwInfoWins.Count];
            hwFwInfoWins.Keys.CopyTo(keys, 0);
            // Hardware/firmware windows are closed the same way, using a fresh copy of this
            // table's keys.
            foreach (var win in keys.Select(key => hwFwInfoWins[key]))
            {
                if (win is RR4HwFwInfoWindow w)
                    w.CloseDlg();
                else if (win is RRXHwFwInfoWindow xHwFwInfoWindow)
                {
                    xHwFwInfoWindow.CloseDlg();
                }
                else if (win is ModAdptHwFwInfoWindow modHwFwInfoWindow)
                {
                    modHwFwInfoWindow.CloseDlg();
                }
            }
        }

        /// <summary>
        /// Reset the gui components - no device list item selected
        /// </summary>
        private void ResetGuiComponents()
        {
            // Clears the grid and disables the context menu and every device-specific menu item;
            // currentLocationInfo is left unchanged.
            devicePropertyGrid.SelectedObject   = null;
            deviceContextMenuStrip.Enabled      = false;
            irIOMenuItem.Enabled                = false;
            hwFwMenuItem.Enabled                = false;
            configXPortMenuItem.Enabled         = false;
            webpageMenuItem.Enabled             = false;
        }

        /// <summary>
        /// Device ListView item selected
        /// </summary>
        private void DeviceListViewSelectedIndexChanged(object sender, EventArgs e)
        {
            // Detaches the handler from the previous property wrapper. The fields are checked in
            // the order RR4, RR3, module adaptor, ObvaRoX, and the check stops at the first
            // non-null one.
            if (rr4Properties != null)
            {
                rr4Properties.PropertyChanged -= OnDevicePropertyChanged;
                rr4Properties = null;
            }
            else
            {
                if (rr3Properties != null)
                {
                    rr3Properties.PropertyChanged -= OnDevicePropertyChanged;
                    rr3Properties = null;
                }
                else
                {
                    if (modAdptProperties != null)
                    {
                        modAdptProperties.PropertyChanged -= OnDevicePropertyChanged;
                        modAdptProperties = null;
                    }
                    else
                    {
                        if (rrxProperties != null)
                        {
                            rrxProperties.PropertyChanged -= OnDevicePropertyChanged;
                            rrxProperties = null;
                        }
                    }
                }
            }
            
            // Also reached with null arguments from CompleteUsbRemove; the result depends only on
            // the list view's selection.
            currentLocationInfo = GetLocationInfo();

            
            if (currentLocationInfo != null)
            {
                SetProperties(currentLocationInfo);
                deviceContextMenuStrip.Enabled = true;
                // Menu rules: RR3 gets IR only; a module adaptor gets hardware/firmware only;
                // every other type gets both, plus Configure for XPort, or Webpage for XS and
                // ObvaRoX IP devices.
                if (currentLocationInfo is ObvaRo3LocationInfo)
                {
                    irIOMenuItem.Enabled          = true;
                    hwFwMenuItem.Enabled          = false;
                }
                else
                {
                    if (currentLocationInfo is ModuleAdaptorLocationInfo)
                    {
                        irIOMenuItem.Enabled      = false;
                        hwFwMenuItem.Enabled      = true;
                    }
                    else
                    {
                        irIOMenuItem.Enabled      = true;
                        hwFwMenuItem.Enabled      = true;
                        if (currentLocationInfo is ObvaRo4XPortLocationInfo)
                        {
                            configXPortMenuItem.Enabled = true;                            
                        }
                        else
                        {
                            if (currentLocationInfo is ObvaRo4XSLocationInfo || currentLocationInfo is ObvaRoXIpLocationInfo)
                            {
                                webpageMenuItem.Enabled = true;
                            }
                        }
                    }
                }
            }
            else
            {
                ResetGuiComponents();
            }
           
        }


        /// <summary>
        /// Clever stuff here - get the ListView items to display the same info as
        /// in the PropertyGrid - a nice bit of interaction.
        /// </summary>
        private void OnDevicePropertyChanged()
        {
            // Refreshes every row, not just the selected one, so whichever row shows the edited
            // device picks up the new values.
            var listViewItems = deviceListView.Items;
            for (int i = 0; i < listViewItems.Count; i++)
            {
                var item = (DeviceListViewItem)listViewItems[i];
                item.UpdateDisplay();
            }
        }

        private void OnNameChanged(object sender)
        {
            // A rename from an ObvaRo4 or ObvaRoX hardware/firmware window rebuilds the grid for
            // that window's device. An IR window open for the same key then refreshes its title.
            if (sender is RR4HwFwInfoWindow rr4HwFwInfoWindow)
            {
                SetProperties(rr4HwFwInfoWindow.ObvaRo4.LocationInformation);
                string key = rr4HwFwInfoWindow.ObvaRo4.LocationInformation.GetUniqueKey();
                RR4IrIOWindow irIo = (RR4IrIOWindow) irIOWins[key];
                irIo?.UpdateWindowTitle();
            }
            else
            {
                if (sender is RRXHwFwInfoWindow rrxHwFwInfoWindow)
                {
                    SetProperties(rrxHwFwInfoWindow.ObvaRoX.LocationInformation); // properties of ObvaRoX device
                    string key = rrxHwFwInfoWindow.ObvaRoX.LocationInformation.GetUniqueKey();
                    RRXIrIOWindow rrxIrIoWindow = (RRXIrIOWindow) irIOWins[key];
                    rrxIrIoWindow?.UpdateWindowTitle();
                }
            }
            // Row text is refreshed here on every rename, whichever branch ran.
            OnDevicePropertyChanged();  // wasted effort if called twice..
        }

        /// <summary>
        /// Help-About button clicked
        /// </summary>
        private void AboutMenuItemClick(object sender, EventArgs e)
        {
            // The about box reads the executing assembly's details and is disposed once its modal
            // display ends.
            AboutBox aboutDlg = new AboutBox(Assembly.GetExecutingAssembly());
            aboutDlg.ShowDialog();
            aboutDlg.Dispose();
        }

        /// <summary>
        /// Double-click to start the IrIO window
        /// </summary>
        private void DeviceListViewItemActivate(object sender, EventArgs e)
        {
            // Activation with Ctrl held is ignored because DeviceListViewKeyUp handles Ctrl+Enter
            // and opens the hardware/firmware window instead.
            if (ModifierKeys == Keys.Control)
                return;
            // if it's a ModAdaptor, open the firmware window
            if (currentLocationInfo is ModuleAdaptorLocationInfo)
            {
                // Module adaptors have no IR window, so activation opens their firmware window.
                HwFwInfoWindowOpening();
            }
            else
            {
                IrIOWindowOpening();
            }
        }

        /// <summary>
        /// Get the selected LocationInfo object
        /// </summary>
        private LocationInfo GetLocationInfo()
        {
            // No selection returns null, and the caller then resets the controls.
            if (deviceListView.SelectedItems.Count == 0)
            {
                return null;
            }

            // With more than one row selected, the user is warned and no device becomes current.
            if (deviceListView.SelectedItems.Count > 1)
            {
                CustomMessageBox.ShowDialog(SELECT_MSG, "Multiple RedRats selected", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                return null;
            }
            return ((DeviceListViewItem)deviceListView.SelectedItems[0]).LocationInfo;
        }

        /// <summary>
        /// Window has closed - tidy things up
        /// </summary>
        private void IrInputOutputWinClosed(object sender, EventArgs e)
        {
            // Removes the closed window from irIOWins and, when it has drag-drop data, keeps that
            // data and its learn flag for the next IR window.
            if (sender is RR3IrIOWindow rr3Win)
            {
                // close RR3 Input/Output window
                string key = rr3Win.ObvaRo3.LocationInformation.GetUniqueKey();
                irIOWins.Remove(key);
                // For RR3 the handler stops here when there is no drag-drop data; this handler
                // never disconnects an RR3 device.
                if (rr3Win.irpdo == null)
                    return;
                Irpdo = rr3Win.irpdo;
                learnedIrSig = rr3Win.learnSig;
            }
            else
            {
                if (sender is RR4IrIOWindow rr4Win)
                {
                    // close RR4 Input/Output window
                    string key = rr4Win.ObvaRo4.LocationInformation.GetUniqueKey();
                    irIOWins.Remove(key);
                    if (rr4Win.irpdo != null)
                    {
                        Irpdo = rr4Win.irpdo;
                        learnedIrSig = rr4Win.LearnSig;
                    }
                    // Only disconnect from the device if there are no open firmware windows
                    if (!hwFwInfoWins.Contains(key))
                    {
                        // Disconnects only when no hardware/firmware window with the same key is
                        // still open, because that window uses the same device object.
                        if (rr4Win.ObvaRo4.IsConnected())
                        {
                            rr4Win.ObvaRo4.Disconnect();
                        }
                    }
                }
                else
                {
                    if (sender is RRXIrIOWindow rrxWin)
                    {
                        // close ObvaRoX Input/Output window
                        string key = rrxWin.ObvaRoX.LocationInformation.GetUniqueKey();
                        irIOWins.Remove(key);
                        if (rrxWin.irpdo != null)
                        {
                            Irpdo = rrxWin.irpdo;
                            learnedIrSig = rrxWin.LearnSig;
                        }
                        // Only disconnect from the device if there are no open firmware windows
                        if (!hwFwInfoWins.Contains(key))
                        {
                            if (rrxWin.ObvaRoX.IsConnected())
                            {
                                // Skipped while rrxUnplugged is set by CloseAUsbDevice.
                                if (!rrxUnplugged)
                                {
                                    rrxWin.ObvaRoX.Disconnect();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Window has closed - tidy things up
        /// </summary>
        private void HwFwInfoWinClosed(object sender, EventArgs e)
        {
            // Mirrors the IR handler: remove the entry from the table, and disconnect unless an IR
            // window for the same device is open.
            if (sender is RR4HwFwInfoWindow rr4Win)
            {
                string id = rr4Win.ObvaRo4.LocationInformation.GetUniqueKey();
                hwFwInfoWins.Remove(id);
                // Only disconnect from the device if there are no open Input/Output windows
                if (!irIOWins.Contains(id))
                {
                    if (rr4Win.ObvaRo4.IsConnected())
                    {
                        rr4Win.ObvaRo4.Disconnect();
                    }
                }
                // If the window reset the device, the rest follows: close the device's IR window,
                // wait for the restart, then run a new search.
                if (!rr4Win.DeviceReset)
                    return;

                if (irIOWins.Count > 0)
                {
                    // SingleOrDefault returns a default DictionaryEntry with a null Value when no
                    // IR window has this key, so the as-cast and ?. skip the close.
                    DictionaryEntry irIoEntry = irIOWins.Cast<DictionaryEntry>().SingleOrDefault(item => item.Key.Equals(id));
                    (irIoEntry.Value as RR4IrIOWindow)?.CloseDlg();
                }
                // RunWait gets 15000 for MKIV types and 10000 otherwise, and the dialog is then
                // shown modally before the search.
                pbDlg = new ProgressBarDialog(this, "Device Restart", "Waiting for restart...", false);
                pbDlg.RunWait(LocationInfo.IsMKIV(rr4Win.ObvaRo4.LocationInformation.RRType)?15000:10000);
                pbDlg.ShowDialog();


                // The new search closes any remaining windows and rebuilds the list with the
                // restarted device.
                NewDeviceSearch();
            }
            else
            {
                if (sender is RRXHwFwInfoWindow rrxWin)
                {
                    string id = rrxWin.ObvaRoX.LocationInformation.GetUniqueKey();
                    hwFwInfoWins.Remove(id);
                    // Only disconnect from the device if there are no open Input/Output windows
                    if (!irIOWins.Contains(id))
                    {
                        if (rrxWin.ObvaRoX.IsConnected())
                        {
                            if (!rrxUnplugged)
                            {
                                rrxWin.ObvaRoX.Disconnect();
                            }
                        }
                    }
                    if (!rrxWin.DeviceReset)
                        return;

                    if (irIOWins.Count > 0)
                    {
                        DictionaryEntry irIoEntry = irIOWins.Cast<DictionaryEntry>().SingleOrDefault(item => item.Key.Equals(id));
                        (irIoEntry.Value as RRXIrIOWindow)?.CloseDlg();
                    }

                    // USB-connected ObvaRoX devices get a further 2-second Thread.Sleep on the UI
                    // thread before the search.
                    if (rrxWin.ObvaRoX.CommMethod == ObvaRoX.CommMethodEnum.USB)
                        Thread.Sleep(2000);

                    NewDeviceSearch();
                }
                else
                {
                    if (sender is ModAdptHwFwInfoWindow modAdptWin)
                    {
                        string id = modAdptWin.ModuleAdaptor.LocationInformation.GetUniqueKey();
                        hwFwInfoWins.Remove(id);
                        // Module adaptor windows disconnect on close, with no check for other
                        // windows and no reset handling.
                        modAdptWin.ModuleAdaptor.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// IR I/O button selected
        /// </summary>
        private void IrIoMenuItemClick(object sender, EventArgs e)
        {
            IrIOWindowOpening();
        }

        /// <summary>
        /// H/W & F/W button selected
        /// </summary>
        private void HwFwMenuItemClick(object sender, EventArgs e)
        {
            HwFwInfoWindowOpening();
        }

        /// <summary>
        /// Exit button selected
        /// </summary>
        private void ExitMenuItemClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Options button selected
        /// </summary>
        private void OptionsMenuItemClick(object sender, EventArgs e)
        {
            // Only OK copies the search and type-change options back; any open hardware/firmware
            // windows are then told to update their options.
            OptionsDialog optDlg = new OptionsDialog(options);
            if (optDlg.ShowDialog() == DialogResult.OK)
            {
                nonRrXPortSearch = options.NonRRSearch;
                allowRr4TypeChange = options.AllowXRR4TypeChange;
                if (hwFwInfoWins.Count > 0) optDlg.UpdateWindowOptions();
            }
        }

        /// <summary>
        /// Add IP button selected - the user can specify a single IP number to look for
        /// (typically as a shortcut)
        /// </summary>
        private void AddIpMenuItemClick(object sender, EventArgs e)
        {
            // Ask user to type an IP number
            IPAddressDialog ipDlg       = new IPAddressDialog(Icon);
            // Nothing happens if the address dialog is cancelled.
            if (ipDlg.ShowDialog() != DialogResult.OK)
                return;

            ObvaRo4IpLocationInfo foundLocInfo = null;

            // The connection attempt runs on a BackgroundWorker. Because it is started from the UI
            // thread, RunWorkerCompleted is raised back on the UI thread, where adding a list view
            // row is allowed.
            BackgroundWorker bw = new BackgroundWorker();
            // An unparsable address makes IPAddress.Parse throw inside DoWork; BackgroundWorker
            // catches it, foundLocInfo stays null and nothing is added. A result that is not an
            // ObvaRo4IpLocationInfo also becomes null through the as-cast.
            bw.DoWork += (_, __) =>
            {
                //Try to obtain a ObvaRo4 object at the IP address
                foundLocInfo = FindObvaRoAtIp(IPAddress.Parse(ipDlg.IPAddressString)) as ObvaRo4IpLocationInfo;
            };
            bw.RunWorkerCompleted += (_, __) =>
            {
                if (foundLocInfo != null)
                {
                    AddIpToList(foundLocInfo);
                }
            };
            
            bw.RunWorkerAsync();
        }

        private LocationInfo FindObvaRoAtIp(IPAddress ipAddr)
        {
            // Returns null after a timeout, which is reported as information, or after any other
            // error, which is shown in an exception box.
            LocationInfo locInfo = null;
            try
            {
                locInfo = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(ipAddr, true);
            }
            catch (StreamIOTimeoutException)
            {
                CustomMessageBox.ShowDialog("Unable to connect to host at IP address: " + ipAddr, "Unable to Connect", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
            }
            catch( Exception ex )
            {
                ShowDialogExceptionBox("Error Connecting", ex);
            }

            return locInfo;
        }

        private void AddIpToList(ObvaRo4IpLocationInfo locInfo)
        {
            // Check it's not already in the list
            foreach (var lvi in deviceListView.Items)
            {
                // First check: a row whose ObvaRo4 IP location has an equal IPAddress rejects the
                // new entry, and the list stays unchanged.
                if (((DeviceListViewItem)lvi).LocationInfo is ObvaRo4IpLocationInfo li && li.IPAddress.Equals(locInfo.IPAddress))
                {
                    CustomMessageBox.ShowDialog("A device with this IP address already exists in the list: " + locInfo.IPAddress,
                        "Already in List", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
                    return;
                }
            }
            // Check to make sure it's not already in the list as a USB device - unlikely, but just in case they sent us new firmware via network at some point in the past they could be the same device
            lock (locInfoListLock)
            {
                // Second check: an ObvaRoX IP device whose serial number matches a listed ObvaRoX
                // USB device is rejected, the same rule FindRRs applies.
                if (locInfo is ObvaRoXIpLocationInfo rrXIpLocInfo && locInfoList.OfType<ObvaRoXUsbLocationInfo>().Any(li => li.SerialNumber == rrXIpLocInfo.SerialNumber))
                {
                    CustomMessageBox.ShowDialog("A device with this IP address already exists in the list as a USB device: " + locInfo.Name,
                        "Already in List", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information);
                    return;
                }
            }

            // Ok to add it to the list
            lock (locInfoListLock) locInfoList.Add(locInfo);
            // The new row is appended instead of rebuilding the list, so the current selection
            // survives.
            var rrlvi = new DeviceListViewItem(locInfo);
            deviceListView.Items.Add(rrlvi);
        }

        /// <summary>
        /// Set IP via MAC address button
        /// </summary>
        private void SetIpViaMacMenuItemClick(object sender, EventArgs e)
        {
            // Open windows are closed before the dialog, since a confirmed change ends in a new
            // search.
            if (DeviceWindowOpen) CloseAllWindows();
            IPConfigDialog ipConfigDlg = new IPConfigDialog();
            if (ipConfigDlg.ShowDialog() != DialogResult.OK)
                return;

            // After OK, RunWait is passed 15000 and the wait dialog is shown modally before the
            // new search.
            pbDlg = new ProgressBarDialog(this, "Device Search", "Currently preparing for new device search...", false );
            pbDlg.RunWait(15000);
            pbDlg.ShowDialog();

            NewDeviceSearch();
        }

        /// <summary>
        /// H/W & F/W menu item clicked
        /// </summary>
        private void HwFwContextMenuItemClick(object sender, EventArgs e)
        {
            HwFwInfoWindowOpening();
        }

        private void HwFwInfoWindowOpening()
        {
            // Dispatches on the current device type. An XPort must have readable setup with
            // ConfigOK true, and that setup is passed on to the window. RR3 and unmatched types do
            // nothing.
            if (currentLocationInfo is ObvaRo4XPortLocationInfo rr4XPortLocInfo)
            {
                NodeSetup nodeSetup = LoadNodeSetup(rr4XPortLocInfo);
                if (nodeSetup == null)
                    return;

                if (!nodeSetup.ConfigOK)
                {
                    CustomMessageBox.ShowDialog(XPORT_MSG, "XPort Configuration Problem", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                    return;
                }
                ShowRr4HwFwInfoWindow(nodeSetup);
            }
            else
            {
                if (currentLocationInfo is ObvaRo4USBLocationInfo)
                {
                    ShowRr4HwFwInfoWindow();
                }
                else
                {
                    if (currentLocationInfo is ObvaRo4XSLocationInfo)
                    {
                        ShowRr4HwFwInfoWindow();
                    }
                    else
                    {
                        if (currentLocationInfo is ModuleAdaptorLocationInfo)
                        {
                            ShowModAdptHwFwInfoWindow();
                        }
                        else
                        {
                            if (currentLocationInfo is ObvaRoXIpLocationInfo)
                            {
                                ShowRrxHwFwInfoWindow();
                            }
                            else
                            {
                                if (currentLocationInfo is ObvaRoXUsbLocationInfo)
                                {
                                    ShowRrxHwFwInfoWindow();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IR Input/Output item selected
        /// </summary>
        private void IrIoContextMenuItemClick(object sender, EventArgs e)
        {
            IrIOWindowOpening();
        }

        private void IrIOWindowOpening()
        {
            // Factory mode blocks the IR window for every device type before dispatch.
            if (currentLocationInfo.IsFactoryMode)
            {
                CustomMessageBox.ShowDialog("The device is in factory mode.", "Unable to open IR I+O window",
                                            CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                return;
            }

            if (currentLocationInfo is ObvaRo3LocationInfo)
            {
                ShowRr3IrIOWindow();
            }
            else
            {
                if (currentLocationInfo is ObvaRo4XPortLocationInfo rr4XPortLocInfo)
                {
                    // The XPort setup is read here only to check ConfigOK; ShowRr4IrIOWindow does
                    // not receive it.
                    var ns = LoadNodeSetup(rr4XPortLocInfo);
                    if (ns == null)
                        return;

                    if (!ns.ConfigOK)
                    {
                        CustomMessageBox.ShowDialog(XPORT_MSG, "XPort Configuration Problem",
                            CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                        return;
                    }
                    ShowRr4IrIOWindow();
                }
                else
                {
                    if (currentLocationInfo is ObvaRo4USBLocationInfo)
                    {
                        ShowRr4IrIOWindow();
                    }
                    else
                    {
                        if (currentLocationInfo is ObvaRo4XSLocationInfo)
                        {
                            ShowRr4IrIOWindow();
                        }
                        else
                        {
                            if (currentLocationInfo is ObvaRoXIpLocationInfo)
                            {
                                ShowRrxIrIOWindow();
                            }
                            else
                            {
                                if (currentLocationInfo is ObvaRoXUsbLocationInfo)
                                {
                                    ShowRrxIrIOWindow();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// "Check for updates" clicked
        /// </summary>
        private void UpdateSearchMenuItemClick(object sender, EventArgs e)
        {
            // Manual check, with autoCheck false.
            DoSoftwareUpdateSearch(false);
        }

        /// <summary>
        /// Online documentation item selected
        /// </summary>
        private void OnlineDocMenuItemClick(object sender, EventArgs e)
        {
            // Opens the documentation page in the system's default handler through Process.Start.
            System.Diagnostics.Process.Start("http://www.vendor.example/software/device-manager/");
        }

        /// <summary>
        /// Middle mouse button opens firmware window
        /// </summary>
        private void DeviceListViewMouseUp(object sender, MouseEventArgs e)
        {
            // Only the middle button acts, and not while Ctrl is held.
            if (e.Button != MouseButtons.Middle) return;
            if (ModifierKeys == Keys.Control)
                return;
            if (deviceListView.GetItemAt(e.X, e.Y) == null)
                return;

            // Selecting the row under the pointer raises the selection handler, which sets the
            // currentLocationInfo that the type test below reads.
            int index = deviceListView.GetItemAt(e.X, e.Y).Index;
            deviceListView.Items[index].Selected = true;

            // RR3 has no hardware/firmware window, so it opens the IR window instead.
            if (currentLocationInfo is ObvaRo3LocationInfo)
            {
                IrIOWindowOpening();
            }
            else
            {
                HwFwInfoWindowOpening();
            }
        }

        /// <summary>
        /// Control-enter opens firmware window
        /// </summary>
        private void DeviceListViewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Ctrl+Enter with no other modifier acts; plain Enter is left to item activation.
            if (e.KeyCode != Keys.Return || ModifierKeys != Keys.Control) return;
            if (currentLocationInfo is ObvaRo3LocationInfo)
            {
                IrIOWindowOpening();
            }
            else
            {
                HwFwInfoWindowOpening();
            }
        }

        private void WebpageContextMenuItemClick(object sender, EventArgs e)
        {
            // Only XS and ObvaRoX IP devices have a webpage; other types do nothing.
            if (currentLocationInfo is ObvaRo4XSLocationInfo rr4XSLocInfo)
            {
                LoadWebpage(rr4XSLocInfo);
            }
            else
            {
                if (currentLocationInfo is ObvaRoXIpLocationInfo rrXIpLocInfo)
                {
                    LoadWebpage(rrXIpLocInfo);
                }
            }
        }

        private void LoadWebpage(ObvaRo4IpLocationInfo rr4IpLocInfo)
        {

            // Factory-mode devices get an error; otherwise the device's IP address is opened as a
            // plain http address in the default handler.
            if (currentLocationInfo.IsFactoryMode)
            {
                CustomMessageBox.ShowDialog("The device is in factory mode.", "Unable to display webpage",
                                            CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                return;
            }
            System.Diagnostics.Process.Start("http://" + rr4IpLocInfo.IPAddress);
        }

        private void ConfigXPortContextMenuItemClick(object sender, EventArgs e)
        {
            // Does nothing unless the current device is an XPort.
            if (!(currentLocationInfo is ObvaRo4XPortLocationInfo locInfo))
                return;

            ConfigureXPort(locInfo);
        }


        /// <summary>
        /// Dialogue to change the values
        /// </summary>
        protected internal void ConfigureXPort(ObvaRo4XPortLocationInfo locInfo)
        {
            // Confirm the operation with the user
            if (CustomMessageBox.ShowDialog("Are you sure you want to update the settings of this irNetBox?", "Configure irNetBox",
                    CustomMessageBox.Buttons.YesNo, CustomMessageBox.Icon.Question) != DialogResult.Yes)
                return;

            // Load it up
            NodeSetup ns                                            = LoadNodeSetup(locInfo);
            // Stops if the setup could not be read; LoadNodeSetup has already shown the error.
            if (ns == null)
                return;

            // Get the firmware version (which we need later)
            ObvaRo4XPortLocationInfo.XPORT_FIRMWARE xpFw  = locInfo.XPortFirmwareVersion;
            // When the location info carries no firmware version, the one from the setup data is
            // used. If that is also NONE, the operation stops with an error.
            if (xpFw == ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.NONE )    // No info in the DID, so it must be an old one - this will update the DID
            {
                xpFw = ns.XPortFirmware;
                if (xpFw == ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.NONE) // There is no information available so we can't update it - rare, but possible
                {
                    CustomMessageBox.ShowDialog("Unable to determine the XPort's firmware version.", 
                        "Configure irNetBox", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
                    return;
                }
            }

            // Check with the user if it's not a ObvaRo XPort
            string errmsg = "It is not possible for Device Manager to verify that this XPort is part of an irNetBox and not some other hardware.\n\n" + 
                "Please verify that the device with the IP number " + locInfo.IPAddress + " is an irNetBox.\n\n" + 
                "Attempting to change the configuration of a device which is not an irNetBox may cause it to stop working.\n\n" + 
                "Do you want to continue?";

            // newLocInfo stays null when the user declines, when the type dialog is cancelled, or
            // when the firmware value matches no case; only a non-null result updates the list.
            ObvaRo4XPortLocationInfo newLocInfo = null;
            switch (xpFw)
            {
                /* RR1 XPort recognised, RR+/RR4 config info not present, user says proceed */
                case ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.UNKNOWN:
                case ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.RR1:
                {
                        // For UNKNOWN and RR1 firmware the device can't be verified, so the
                        // warning question must be answered Yes before SetConfig runs.
                        if (CustomMessageBox.ShowDialog(errmsg, "Configure irNetBox",
                                                             CustomMessageBox.Buttons.YesNo, CustomMessageBox.Icon.Question) ==
                            DialogResult.Yes)
                        {
                            newLocInfo = SetConfig(ns, locInfo);
                        }
                    break;
                }
                /* RR1+/RR4 XPort recognised, perform the TCP listen port test as well */
                case ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.RR1_PLUS:
                case ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.RR4:
                {
                    // With RR1_PLUS or RR4 firmware, XPortRRIDOK lets the change proceed without
                    // the warning; otherwise the same confirmation is needed.
                    if (ns.XPortRRIDOK)
                    {
                        newLocInfo = SetConfig(ns, locInfo);
                    }
                    else
                    {
                        if (CustomMessageBox.ShowDialog(errmsg, "Configure irNetBox",
                                                        CustomMessageBox.Buttons.YesNo,
                                                        CustomMessageBox.Icon.Question) == DialogResult.Yes)
                        {
                            newLocInfo = SetConfig(ns, locInfo);
                        }
                    }
                    break;
                }
            }

            if (newLocInfo == null)
                return;

            // Replaces the old entry in the list and refreshes the view.
            XPortLocInfoChanged(newLocInfo);
        }

        private void XPortLocInfoChanged(LocationInfo newXPortConfig)
        {
            
            lock (locInfoListLock)
            {
                // Each entry equal to currentLocationInfo is replaced with the new location info;
                // the list view is then rebuilt and the controls reset, since the rebuild clears
                // the selection.
                for (int i = 0; i < locInfoList.Count; i++)
                {
                    if (locInfoList[i].Equals(currentLocationInfo))
                    {
                        locInfoList[i] = newXPortConfig;
                    }
                }
            }
            SetListView();
            ResetGuiComponents();
        }

        /// <summary>
        /// Actually set the config
        /// </summary>
        /// <param name="ns">node setup</param>
        /// <param name="rr4LocInfo">RR4 locationinfo</param>
        protected ObvaRo4XPortLocationInfo SetConfig(NodeSetup ns, ObvaRo4XPortLocationInfo rr4LocInfo)
        {
            // Chooses the type, writes it with SetConfiguration, waits for the restart, and
            // returns a new location info. It returns null if the type dialog is cancelled, and
            // the unchanged input if a type change is declined; in both cases nothing is written.
            var rrt         = rr4LocInfo.RRType;

            // Check for RR4 type count
            allowRr4TypeChange = options.AllowXRR4TypeChange;
            // Ask the user to provide the RR4 type count if it is missing (ie. ambiguous RR1 config)
            if (rrt == LocationInfo.ObvaRoType.RR1 || allowRr4TypeChange)
            {
                // Ask user to select it
                RR4TypeSelectionDialog rr4TypeSelDlg = new RR4TypeSelectionDialog();
                // The type dialog is shown for an RR1 device, or for any device when the
                // type-change option is on.
                rr4TypeSelDlg.ShowDialog();
                if (rr4TypeSelDlg.DialogResult != DialogResult.OK)
                    return null;

                var newRrt                  = rr4TypeSelDlg.ObvaRo4Type;
                
                // The extra confirmation applies only to a non-RR1 device whose type is being
                // changed; an RR1 device takes the selected type without asking.
                if (rrt != LocationInfo.ObvaRoType.RR1)
                {
                     if ( newRrt != rrt )
                     {
                        if (CustomMessageBox.ShowDialog("This will change the type of irNetBox, and if incorrect may stop it working. Do you want to proceed?", 
                            "Configure irNetBox", CustomMessageBox.Buttons.YesNo,
                            CustomMessageBox.Icon.Question) != DialogResult.Yes)
                        {
                            // Returning the input makes ConfigureXPort rebuild the list with the
                            // same entry, and no configuration is written.
                            return rr4LocInfo;
                        }
                    }
                }
                rrt = newRrt;
            }
            // Set the configuration
            ns.SetConfiguration(rrt);
            // Reset the XPort
            XPortRestart();
            // Example: location info with NONE as its firmware, and setup data reporting RR4,
            // gives a new location info built with the text RR4 as its firmware.
            var xpFw = rr4LocInfo.XPortFirmwareVersion == ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.NONE ? ns.XPortFirmware : rr4LocInfo.XPortFirmwareVersion;   // as read from the setup when the DID had none
            // The new object keeps the MAC and IP addresses and carries the chosen type.
            return new ObvaRo4XPortLocationInfo(rr4LocInfo.MACAddress, rr4LocInfo.IPAddress, xpFw.ToString(), rrt );
        }

        private void XPortRestart()
        {
            // RunWait is passed 10000, then ShowDialog blocks the caller while the dialog is open.
            pbDlg = new ProgressBarDialog(this, "Device Restart", "Configuration reset. Waiting for restart...", false );
            pbDlg.RunWait(10000);
            pbDlg.ShowDialog();
        }

        /// <summary>
        /// Sort the Device ListView
        /// </summary>
        private int sortColumn = -1;
        /// <summary>
        /// sortColumn starts at -1, so the first click on any column counts as a new column. A new
        /// column sorts ascending; clicking the same column again flips the order. Example: click 2
        /// gives ascending, click 2 again gives descending, click 0 gives ascending. The comparer
        /// receives the column index and the chosen order.
        /// </summary>
        private void DeviceListViewColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column != sortColumn) {
            // Set the sort column to the new one.
                sortColumn = e.Column;
            // Set the sort order to ascending by default.
                deviceListView.Sorting = SortOrder.Ascending;
            } else
            {
            // Determine what the last sort order was and change it.
                deviceListView.Sorting = deviceListView.Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;                
            }

        // Call the sort method to manually sort.
            deviceListView.Sort();
        // Set the ListViewItemSorter property to a new ListViewItemComparer
        // object.
            this.deviceListView.ListViewItemSorter = new ListViewItemComparer(e.Column,
                                                              deviceListView.Sorting );
        }

        private void BulkFwUpdateMenuItemClick(object sender, EventArgs e)
        {
            // Open windows are closed first. The dialog receives locInfoList and the firmware
            // source option, and a new search runs if the dialog asks for one.
            if (DeviceWindowOpen) CloseAllWindows();
            BulkInstallDialog bulkDlg = new BulkInstallDialog(locInfoList, options.FwUpdateSource);
            bulkDlg.ShowDialog();
            if (bulkDlg.NewDeviceSearch)
            {
                NewDeviceSearch();
            }
        }

        private void DeviceManagerFormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs whenever the main form starts closing, whether from Exit or from the window
            // frame.
            RRUtil.ApplicationExit();
        }

        private void ConfigXPortMenuItemClick(object sender, EventArgs e)
        {
            // Does nothing unless the current device is an XPort; the same path as the context
            // menu item.
            if (!(currentLocationInfo is ObvaRo4XPortLocationInfo locInfo))
                return;

            ConfigureXPort(locInfo);
        }

        private void WebpageMenuItemClick(object sender, EventArgs e)
        {
            // Same dispatch as the context menu: XS and ObvaRoX IP devices open their webpage, and
            // other types do nothing.
            if (currentLocationInfo is ObvaRo4XSLocationInfo rr4XSLocInfo)
            {
                LoadWebpage(rr4XSLocInfo);
            }
            else
            {
                if (currentLocationInfo is ObvaRoXIpLocationInfo rrXIpLocInfo)
                {
                    LoadWebpage(rrXIpLocInfo);
                }
            }
        }

    }
}
