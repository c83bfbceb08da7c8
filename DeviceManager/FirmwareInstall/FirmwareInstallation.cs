/*
 * Installs a firmware package from a zip archive onto a connected device while a modal progress
 * dialog is shown. Run stores the device and the message flag in static fields and starts a
 * BackgroundWorker. The worker runs three steps in order: a prelude that detaches USB plug events,
 * shows an installing indication on the device and sizes the archive entries; a write that checks
 * Info.xml against the device, writes the image as bin or hex, writes web data for MKIII and
 * soft-resets; and a tidy-up that restores the display or LED and re-attaches plug events. The
 * completion handler closes the dialog and then reports success or runs failure handling, all
 * through the same static state.
 */
using ObvaRo.DeviceManager.MainWindow;
using ObvaRo.DeviceManager.Structs;
using ObvaRo.FlashLib.Flash;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.Gui;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.USB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;


namespace ObvaRo.DeviceManager.FirmwareInstall
{
    /// <summary>
    /// Holds all state in static fields set by Run and read by every later step, so one
    /// installation's values are shared across the worker thread and the completion handler.
    /// </summary>
    public class FirmwareInstallation
    {
        /// <summary>
        /// Device being updated; for RRX over USB it can be replaced by a fresh instance after a
        /// reset (see RebootOutOfFactory and InstallationTidyUp), and later steps use the
        /// replacement.
        /// </summary>
        private static IObvaRo     obvaRo;
        /// <summary>
        /// When true, a successful install shows no message; a failed install always shows its
        /// error box.
        /// </summary>
        private static bool        hideMsg;
        /// <summary>
        /// Created anew by each Run and closed by InstallationWorkerCompleted, which also ends the
        /// blocking ShowDialog in Run.
        /// </summary>
        private static ProgressBarDialog  pbDlg;
        /// <summary>
        /// RRX LED colour read before installing so tidy-up or failure handling can restore it;
        /// RebootOutOfFactory overwrites it with a fixed value, and that value is then what gets
        /// restored.
        /// </summary>
        private static byte[]      rrxLedColour;

        //---

        public enum FileFormat { bin, hex }

        public enum FwUpdateResult
        {
            NULL,
            FAIL,
            SUCCESS
        }

        //---

        public static bool Run(IObvaRo rr, object parent, string pbDlgTitle, (DeviceProperties, string, FileFormat) fwArgs, bool hideSuccessMsg = false)
        {
            // Checked before any static field is touched, so a null device leaves the previous
            // state unchanged.
            if (rr == null)
            {
                throw new ArgumentNullException(nameof(rr));
            }

            obvaRo = rr;
            hideMsg = hideSuccessMsg;

            // Captured by the completion lambda; it stays false unless the worker finished without
            // an exception.
            var success = false;
            pbDlg = new ObvaRo.Gui.ProgressBarDialog(parent, pbDlgTitle, "Currently installing firmware...", false);

            var worker = new BackgroundWorker();
            worker.DoWork             += InstallationWork;
            // An exception thrown in DoWork is not rethrown; BackgroundWorker hands it to this
            // handler as e.Error, which decides the result.
            worker.RunWorkerCompleted += (_, e) => { success = InstallationWorkerCompleted(e.Error); };
            worker.RunWorkerAsync(fwArgs);
            // Blocks until the completion handler closes the dialog, and that handler assigns
            // success first, so the value returned below is final.
            pbDlg.ShowDialog();

            return success;
        }

        private static void InstallationWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the tuple passed to RunWorkerAsync in Run; any other shape would
            // make this cast throw, and the worker would report that as a failure.
            var (devProps, fileFullNameZip, fileFormat) = ((DeviceProperties, string, FileFormat))e.Argument;

            var (totalImageBytes, totalWebDataBytes) = InstallationPrelude(fileFullNameZip);
            // Only the two MKV product ids count; the flag is used both as the module target for
            // writing and as the isModule input to tidy-up.
            var isMkv = devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR_MKV           ||
                        devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR_MKV_BLUETOOTH;
            // The image byte count is passed alone and summed with the web data bytes, e.g. 900000
            // + 100000 gives a 1000000-byte total that both progress callbacks scale against.
            WriteZipFile(devProps, fileFullNameZip, fileFormat, totalImageBytes, totalImageBytes + totalWebDataBytes, isMkv);
            InstallationTidyUp(isMkv);
        }

        private static (long, long) InstallationPrelude(string fileFullNameZip)
        {
            // Plug events are detached for the whole install; tidy-up and both paths of
            // InstallationFailed attach them again.
            HookUsbPlugEvent(false);
            // In factory mode the device gets no installing indication and retry polling is left
            // as it is.
            if (obvaRo.LocationInformation.IsFactoryMode == false)
            {
                if (LocationInfo.IsObvaRo4(obvaRo.LocationInformation.RRType) && // <-------------------- MKIV
                    LocationInfo.IsMKIV(obvaRo.LocationInformation.RRType))              // <-------------------- MKIV
                {
                    ((IObvaRo4_IV)obvaRo).DisplayText("Installing" + new string(' ', 6) + "firmware...");                                        // <-------------------- MKIV
                }
                else if (LocationInfo.IsObvaRoX(obvaRo.LocationInformation.RRType))                          // <-------------------- RRX
                {
                    // Saved before the LED is turned white, so it can be put back after
                    // installing.
                    rrxLedColour = ((ObvaRoX)obvaRo).GetLedColor();                                          // <-------------------- RRX
                    // White is sent with pausePulse set to true; the restore call in tidy-up omits
                    // it, so it falls back to false.
                    SetRrxLedColour(new[] {Color.White.R, Color.White.G, Color.White.B}, true); // <-------------------- RRX
                }

                (obvaRo as ObvaRo4StreamIOImpl)?.DisableRetryPolling(true);
            }
            // Runs through the dialog's Dispatcher because this code is on the worker thread. It
            // raises Maximum by 5%, e.g. 100 becomes 105, so the write steps, which report
            // percentages up to 100, stop short of full and tidy-up fills the rest.
            pbDlg.Dispatcher.Invoke(delegate { pbDlg.ProgressBar.Maximum = pbDlg.ProgressBar.Maximum * 1.05; });

            // Returns (image bytes, web data bytes); an entry that is not found counts as 0 here
            // and is rejected later by GetFiles.
            return GetFileSizes(fileFullNameZip);
        }

        /// <summary>
        /// Non-USB devices return at once, so hooking and unhooking are no-ops for them.
        /// </summary>
        private static void HookUsbPlugEvent(bool hook)
        {
            if (LocationInfo.IsUSB(obvaRo.LocationInformation.RRType) == false) // <-------------------- USB
            {
                return;
            }

            if (hook)
            {
                UsbDeviceFactory.UsbHotplugHandler.UsbPlugEvent += MainWindow.DeviceManager.DmInstance.UsbPlugEventHandler;
            }
            else
            {
                // Removing a handler that is not attached leaves the event unchanged, so a
                // repeated unhook does no harm.
                UsbDeviceFactory.UsbHotplugHandler.UsbPlugEvent -= MainWindow.DeviceManager.DmInstance.UsbPlugEventHandler;
            }
        }

        /// <summary>
        /// Anything other than exactly three bytes (R, G, B) is ignored without error.
        /// </summary>
        private static void SetRrxLedColour(IReadOnlyList<byte> colourBytes, bool pausePulse = false)
        {
            if (colourBytes.Count != 3)
            {
                return;
            }

            var rrx = (ObvaRoX)obvaRo;                                                              // <-------------------- RRX
            // A disconnected RRX is connected only for this one LED command and disconnected
            // again, so its connection state is left as it was found.
            if (!rrx.IsConnected())                                                                 // <-------------------- RRX
            {
                rrx.Connect();                                                                      // <-------------------- RRX
                rrx.SetLedColor(colourBytes[0], colourBytes[1], colourBytes[2], pausePulse);        // <-------------------- RRX
                rrx.Disconnect();                                                                   // <-------------------- RRX
            }
            else
            {
                rrx.SetLedColor(colourBytes[0], colourBytes[1], colourBytes[2], pausePulse);        // <-------------------- RRX
            }
        }

        /// <summary>
        /// The image entry must be named like the archive without ".zip", e.g. "C:\fw\app.bin.zip"
        /// looks for "app.bin"; Replace removes every ".zip" in the path, not just the extension.
        /// </summary>
        private static (long, long) GetFileSizes(string fileFullNameZip)
        {
            long imageSize, webDataSize;
            using (var archive = ZipFile.OpenRead(fileFullNameZip))
            {
                // Entry Name has no folder part, so two entries with the same file name in
                // different folders make SingleOrDefault throw InvalidOperationException.
                var image   = archive.Entries.SingleOrDefault(im  => im.Name.Equals(Path.GetFileName(fileFullNameZip.Replace(".zip", ""))));
                var webData = archive.Entries.SingleOrDefault(web => web.Name.Equals("web_data.bin"));

                imageSize   = GetFileSize(image);
                webDataSize = GetFileSize(webData);
            }

            return (imageSize, webDataSize);
        }

        /// <summary>
        /// The size is measured by decompressing the whole entry into memory, so the count is the
        /// uncompressed byte count; a null entry yields 0.
        /// </summary>
        private static long GetFileSize(ZipArchiveEntry file)
        {
            if (file == null)
            {
                return 0;
            }
            using (Stream stream = file.Open())
            using (var ms = new MemoryStream()) 
            {
                stream.CopyTo(ms);

                return ms.Length;
            }
        }

        /// <summary>
        /// Byte totals arrive as doubles so the progress callbacks divide without integer
        /// truncation; isModule selects whether the firmware service targets the module with
        /// devProps.ModuleId.
        /// </summary>
        private static void WriteZipFile(DeviceProperties           devProps,
                                         string                     fileFullNameZip,
                                         FileFormat                 fileFormat,
                                         double                     totalImageBytes,
                                         double                     totalBytes,
                                         bool                       isModule)
        {
            var moduleTarget = new ModuleTarget
            {
                IsTarget = isModule,
                ModuleId = devProps.ModuleId
            };

            // Reopens the archive rather than reusing the one sized in the prelude, and the same
            // ".zip"-stripped name is used to find the image.
            using (var archive = ZipFile.OpenRead(fileFullNameZip))
            {
                var (image, webData, info) = GetFiles(devProps, archive, fileFullNameZip.Replace(".zip", ""));
                // Runs before anything is written, so a package that is wrongly formed or
                // incompatible throws and leaves the current firmware in place.
                CompatibilityCheck(devProps, info);
                WriteFirmware(moduleTarget, devProps, image, fileFormat, progress => { SetWriteImageProgress(progress, totalBytes, devProps); });

                // Web data is written only for the two MKIII product ids, matching the ids for
                // which GetFiles requires web_data.bin.
                if (devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR31_MK_III || // <-------------------- MKIII
                    devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR31_III_BT)   // <-------------------- MKIII
                {
                    WriteWebData(moduleTarget, webData, progress => { SetWriteWebDataProgress(progress, totalImageBytes, totalBytes); });
                }

                // A separate firmware service is opened just for the final soft reset, after the
                // image and any web data are written.
                using (FirmwareService firmwareService = FirmwareServiceFactory.CreateFirmwareService(obvaRo.LocationInformation, moduleTarget))
                {
                    firmwareService.SoftReset(false);
                }
            }
            // Waits for the device to restart before tidy-up talks to it: 5 s in factory mode, 2 s
            // otherwise.
            Thread.Sleep(obvaRo.LocationInformation.IsFactoryMode ? 5000 : 2000);
        }

        /// <summary>
        /// Secondary MKV devices report their progress already as a percentage, which is used as
        /// is; all others report bytes, e.g. 450000 of 1000000 total gives 45.
        /// </summary>
        private static void SetWriteImageProgress(int progress, double totalBytes, DeviceProperties deviceProperties)
        {
            int percentageComplete;
            if (deviceProperties.ProductDescriptor.Pid != ProductDescriptor.ProductId.RR_MKV || // <-------------------- MKV
                deviceProperties.IsSecondary == false)                                          // <-------------------- MKV
            {
                percentageComplete = Convert.ToInt32((progress / totalBytes) * 100);
            }
            else                                                                                // <-------------------- MKV
            {                                                                                   // <-------------------- MKV
                percentageComplete = progress;                                                  // <-------------------- MKV
            }                                                                                   // <-------------------- MKV
            pbDlg.SetProgress(percentageComplete);
        }

        /// <summary>
        /// Web data progress is shifted by the finished image bytes, e.g. image 900000 plus 50000
        /// web bytes of 1000000 total gives 95.
        /// </summary>
        private static void SetWriteWebDataProgress(int progress, double totalImageBytes, double totalBytes)
        {
            int percentageComplete = Convert.ToInt32(((totalImageBytes + progress) / totalBytes) * 100);
            pbDlg.SetProgress(percentageComplete);
        }

        /// <summary>
        /// Image and Info.xml are always required; web_data.bin is required only for MKIII ids. Any
        /// missing file throws, and that message is what the user sees in the failure box.
        /// </summary>
        private static (ZipArchiveEntry, ZipArchiveEntry, ZipArchiveEntry) GetFiles(DeviceProperties devProps, ZipArchive zipFile, string fileFullName)
        {
            var image   = zipFile.Entries.SingleOrDefault(im  => im.Name.Equals(Path.GetFileName(fileFullName)));
            var webData = zipFile.Entries.SingleOrDefault(web => web.Name.Equals("web_data.bin"));
            var info    = zipFile.Entries.SingleOrDefault(e   => e.Name.Equals("Info.xml"));

            if (image == null || info == null ||
                (devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR31_MK_III && webData == null) ||    // <-------------------- MKIII
                (devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR31_III_BT   && webData == null))    // <-------------------- MKIII
            {
                throw new Exception("Firmware version: " + Path.GetFileName(fileFullName) + " is not in the correct format - please contact ObvaRo support - support@vendor.example");
            }

            return (image, webData, info);
        }

        /// <summary>
        /// Chooses one check: MKIII devices compare product id, major version and the flash id read
        /// from the device; bootloader packages compare product id and major version; a device with
        /// major version 0 compares product id and micro type; all others compare product id, major
        /// version and micro type.
        /// </summary>
        private static void CompatibilityCheck(DeviceProperties devProps, ZipArchiveEntry file)
        {
            var firmwareInfo = DeserializeXml(file);
            if (LocationInfo.IsObvaRo4(obvaRo.LocationInformation.RRType) &&
                LocationInfo.IsMKIII(obvaRo.LocationInformation.RRType)) // <-------------------- MKIII
            {
                // Flash info is always read with a non-module target, whatever the module flag of
                // the install is.
                var flashInfo = GetFlashInfo(obvaRo.LocationInformation, false, null);
                CompatibilityCheck(firmwareInfo, devProps.ProductDescriptor, flashInfo.FlashId);
            }
            else if (firmwareInfo.Target == DeviceInfo.MicroTypeEnum.Bootloader)
            {
                CompatibilityCheck(firmwareInfo, devProps.ProductDescriptor);
            }
            else if (devProps.ProductDescriptor.Version.Major == 0)
            {
                CompatibilityCheck(firmwareInfo, (int)devProps.ProductDescriptor.Pid, devProps.MicroType);
            }
            else
            {
                CompatibilityCheck(firmwareInfo, devProps.ProductDescriptor, devProps.MicroType);
            }
        }

        /// <summary>
        /// Copies the entry into memory and deserializes it into FirmwareInfo; XML that does not
        /// match the type makes XmlSerializer throw InvalidOperationException, which ends the
        /// install as a failure.
        /// </summary>
        private static FirmwareInfo DeserializeXml(ZipArchiveEntry file)
        {
            using (Stream                     stream = file.Open())
            using (var                             ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // Without rewinding, the stream would sit at its end after CopyTo and the reader
                // would find no XML.
                ms.Position = 0;

                var     serializer = new XmlSerializer(typeof(FirmwareInfo));
                var         reader = XmlReader.Create(ms);

                return (FirmwareInfo)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Opens a firmware service for the given location and module target, reads its flash info
        /// and disposes the service before returning.
        /// </summary>
        public static FlashInfo GetFlashInfo(LocationInfo locInfo, bool isModule = false, int? moduleId = null)
        {
            var moduleTarget = new ModuleTarget
            {
                IsTarget = isModule,
                ModuleId = moduleId
            };
            using (FirmwareService firmwareService = FirmwareServiceFactory.CreateFirmwareService(locInfo, moduleTarget))
            {
                return firmwareService.GetFlashInfo();
            }
        }

        /// <summary>
        /// The device's major version must appear in the package's list of supported versions;
        /// every overload throws the same generic message, so the user is not told which field
        /// differed.
        /// </summary>
        private static void CompatibilityCheck(FirmwareInfo newFi, ProductDescriptor pd)
        {
            if (newFi.Product.ID != (int)pd.Pid                      ||
                newFi.Product.Versions.Contains(pd.Version.Major) == false)
            {
                throw new Exception("The selected firmware is not compatible with the current firmware.");
            }
        }

        /// <summary>
        /// Used when the device's major version is 0, so the version list is not consulted; only
        /// product id and micro type must match.
        /// </summary>
        private static void CompatibilityCheck(FirmwareInfo newFi, int pid, DeviceInfo.MicroTypeEnum microType)
        {
            if (newFi.Product.ID != pid        ||
                newFi.Target     != microType)
            {
                throw new Exception("The selected firmware is not compatible with the current firmware.");
            }
        }

        private static void CompatibilityCheck(FirmwareInfo newFi, ProductDescriptor pd, DeviceInfo.MicroTypeEnum microType)
        {
            if (newFi.Product.ID != (int)pd.Pid                      ||
                newFi.Product.Versions.Contains(pd.Version.Major) == false ||
                newFi.Target     != microType)
            {
                throw new Exception("The selected firmware is not compatible with the current firmware.");
            }
        }

        /// <summary>
        /// flashId is nullable, so a package FlashID is compared as-is to the value read from the
        /// device, including when either has no value.
        /// </summary>
        private static void CompatibilityCheck(FirmwareInfo newFi, ProductDescriptor pd, int? flashId)
        {
            if (newFi.Product.ID != (int)pd.Pid                      ||
                newFi.Product.Versions.Contains(pd.Version.Major) == false ||
                newFi.FlashID    != flashId)
            {
                throw new Exception("The selected firmware is not compatible with the current firmware.");
            }
        }

        private static void WriteFirmware(ModuleTarget moduleTarget, DeviceProperties devProps, ZipArchiveEntry file, FileFormat fileFormat, Action<int> writeProgress)
        {
            using (FirmwareService firmwareService = FirmwareServiceFactory.CreateFirmwareService(obvaRo.LocationInformation, moduleTarget))
            {
                // Only MKV Bluetooth gets a soft reset with true before writing, inside the same
                // service that then writes the image.
                if (devProps.ProductDescriptor.Pid == ProductDescriptor.ProductId.RR_MKV_BLUETOOTH) // <-------------------- MKV
                {
                    firmwareService.SoftReset(true);
                }
                
                switch (fileFormat)
                {
                    case FileFormat.bin:
                        WriteImage(firmwareService, file, writeProgress);
                        // A 500 ms pause follows a bin write only; hex writes continue at once.
                        Thread.Sleep(500);
                        break;
                    case FileFormat.hex:
                        // The module id is passed as text and parsed to a byte in WriteHex, so it
                        // must be a number from 0 to 255.
                        WriteHex(firmwareService, file, devProps.ModuleId.ToString(), writeProgress);
                        break;
                    default:
                        // Reached only for a value outside the two defined formats, e.g. one
                        // produced by a cast.
                        throw new ArgumentOutOfRangeException(nameof(fileFormat), fileFormat, null);
                }

                // In factory mode the reboot runs while this service is still open, before it is
                // disposed.
                if (obvaRo.LocationInformation.IsFactoryMode)
                {
                    RebootOutOfFactory(firmwareService);
                }
            }
        }

        private static void WriteImage(FirmwareService firmwareService, ZipArchiveEntry file, Action<int> writeProgress = null)
        {
            using (Stream stream = file.Open())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // Rewinds after CopyTo so the whole image is read from its first byte.
                ms.Position = 0;

                firmwareService.WriteImage(1, ms, writeProgress);
            }
        }

        private static void WriteHex(FirmwareService firmwareService, ZipArchiveEntry file, string moduleId, Action<int> writeProgress = null)
        {
            using (Stream         stream = file.Open())
            using (var reader = new StreamReader(stream))
            {
                // byte.Parse throws FormatException or OverflowException for text that is not a
                // number from 0 to 255, which ends the install as a failure.
                byte id = byte.Parse(moduleId);

                firmwareService.WriteHex(reader, id, writeProgress);
            }
        }

        /// <summary>
        /// Soft-resets, then waits 2 s and takes a fresh instance for RRX over USB, or waits 15 s
        /// for other devices, before reconnecting. It then shows the installing indication again
        /// and disables retry polling once more.
        /// </summary>
        private static void RebootOutOfFactory(FirmwareService firmwareService)
        {
            firmwareService.SoftReset(false);
            if (LocationInfo.IsObvaRoX_USB(obvaRo.LocationInformation.RRType))
            {
                Thread.Sleep(2000);
                obvaRo = ObvaRoX.GetInstance(obvaRo.LocationInformation);
            }
            else
            {
                Thread.Sleep(15000);
            }

            obvaRo.Connect();
            if (LocationInfo.IsObvaRo4(obvaRo.LocationInformation.RRType) && // <-------------------- MKIV
                LocationInfo.IsMKIV(obvaRo.LocationInformation.RRType))      // <-------------------- MKIV
            {
                ((IObvaRo4_IV)obvaRo).DisplayText("Installing" + new string(' ', 6) + "firmware...");                                   // <-------------------- MKIV
            }
            else if (LocationInfo.IsObvaRoX(obvaRo.LocationInformation.RRType))                    // <-------------------- RRX
            {
                // Replaces the colour saved in the prelude, so tidy-up restores this fixed value
                // instead of the colour read before installing.
                rrxLedColour = new byte[] {50, 0, 0};                                              // <-------------------- RRX
                SetRrxLedColour(new[] {Color.White.R, Color.White.G, Color.White.B}, true);       // <-------------------- RRX
            }

            // Ensure disconnected devices are not reconnected.
            (obvaRo as ObvaRo4StreamIOImpl)?.DisableRetryPolling(true);
        }

        /// <summary>
        /// Opens its own firmware service, separate from the one used to write the image, and
        /// streams the web data from memory after rewinding.
        /// </summary>
        private static void WriteWebData(ModuleTarget moduleTarget, ZipArchiveEntry file, Action<int> writeProgress)
        {
            using (FirmwareService firmwareService = FirmwareServiceFactory.CreateFirmwareService(obvaRo.LocationInformation, moduleTarget))
            using (Stream stream = file.Open())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Position = 0;

                firmwareService.WriteWebData(ms, writeProgress);
            }
        }

        /// <summary>
        /// MKIV display text is cleared only when the module flag is set. RRX over USB that is not
        /// a module gets a fresh instance before its LED is restored. The bar is then filled to its
        /// raised Maximum, a 500 ms pause follows, and plug events are attached again.
        /// </summary>
        private static void InstallationTidyUp(bool isModule)
        {
            if (LocationInfo.IsObvaRo4(obvaRo.LocationInformation.RRType) && // <-------------------- MKIV
                LocationInfo.IsMKIV(obvaRo.LocationInformation.RRType)    && // <-------------------- MKIV
                isModule)                                                    // <-------------------- MKIV (MASTER)
            {
                ((IObvaRo4_IV)obvaRo).ClearDisplayText();                                         // <-------------------- MKIV
            }
            else if (LocationInfo.IsObvaRoX(obvaRo.LocationInformation.RRType))                  // <-------------------- RRX
            {                                                                                    // <-------------------- RRX
                if (LocationInfo.IsObvaRoX_USB(obvaRo.LocationInformation.RRType) && isModule == false)
                {
                    obvaRo = ObvaRoX.GetInstance(obvaRo.LocationInformation);                    // <-------------------- RRX USB  Cleanup
                }
                SetRrxLedColour(rrxLedColour);                                                   // <-------------------- RRX
            }                                                                                    // <-------------------- RRX

            // Called through the Dispatcher because this still runs on the worker thread; it fills
            // the 5% headroom added in the prelude.
            pbDlg.Dispatcher.Invoke(delegate { pbDlg.SetProgress(Convert.ToInt32(pbDlg.ProgressBar.Maximum)); });
            Thread.Sleep(500);
            HookUsbPlugEvent(true);
        }

        /// <summary>
        /// Runs in the completion handler. If the device is still connected and not in factory
        /// mode, it shows a failure indication on the device and re-enables retry polling. The
        /// indication stays until the user dismisses the error box, after which the display is
        /// cleared or the LED restored.
        /// </summary>
        private static void InstallationFailed(string exMsg)
        {
            if (obvaRo.IsConnected() && obvaRo.LocationInformation.IsFactoryMode == false)
            {
                if (LocationInfo.IsObvaRo4(obvaRo.LocationInformation.RRType) && // <-------------------- MKIV
                    LocationInfo.IsMKIV(obvaRo.LocationInformation.RRType)     ) // <-------------------- MKIV
                {
                    ((IObvaRo4_IV)obvaRo).DisplayText("Installation" + new string(' ', 4) + "failed");                                   // <-------------------- MKIV
                }
                else if (LocationInfo.IsObvaRoX(obvaRo.LocationInformation.RRType))                         // <-------------------- RRX
                {
                    ((ObvaRoX)obvaRo).SetLedSos();                                                          // <-------------------- RRX
                }

                (obvaRo as ObvaRo4StreamIOImpl)?.DisableRetryPolling(false);
            }

            // Modal, so the device restore below waits until the user closes the box.
            CustomMessageBox.ShowDialog(exMsg, "Firmware Installation Failed", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);

            // A disconnected or factory-mode device skips the restore, but plug events are still
            // attached again before returning.
            if (obvaRo.IsConnected() == false || obvaRo.LocationInformation.IsFactoryMode) {
                HookUsbPlugEvent(true); return;
            }
            if (LocationInfo.IsObvaRo4(obvaRo.LocationInformation.RRType) && // <-------------------- MKIV
                LocationInfo.IsMKIV(obvaRo.LocationInformation.RRType))      // <-------------------- MKIV
            {
                ((IObvaRo4_IV)obvaRo).ClearDisplayText();                                            // <-------------------- MKIV
            }
            else if (LocationInfo.IsObvaRoX(obvaRo.LocationInformation.RRType)) // <-------------------- RRX
            {                                                                   // <-------------------- RRX
                // Puts back the colour saved earlier; in factory mode this line is never reached
                // because of the early return above.
                SetRrxLedColour(rrxLedColour); // <-------------------- RRX
            }                                                                   // <-------------------- RRX

            HookUsbPlugEvent(true);
        }

        /// <summary>
        /// Closes the dialog first, then reports: an error goes to InstallationFailed and yields
        /// false, otherwise retry polling is re-enabled and true is returned.
        /// </summary>
        private static bool InstallationWorkerCompleted(Exception ex)
        {
            pbDlg.Close(true);

            bool success;
            if (ex != null)
            {
                InstallationFailed(ex.Message);
                success = false;
            }
            else
            {
                (obvaRo as ObvaRo4StreamIOImpl)?.DisableRetryPolling(false);
                // Only the success message depends on hideMsg; failure messages are shown whatever
                // its value.
                if (hideMsg == false)
                {
                    CustomMessageBox.ShowDialog("Installation complete.", "Information", CustomMessageBox.Buttons.OK);
                }
                success = true;
            }

            return success;
        }

    }
}
