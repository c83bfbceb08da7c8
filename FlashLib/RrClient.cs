/*
 * Sends native commands and resets either to a device or to one module behind it, and owns the
 * device connection only when it opened that connection itself. Every Write and SoftReset first
 * calls Connect, which opens an unconnected IObvaRo device and records that this client now
 * manages it. Dispose then disconnects and disposes only that device. For a module target, Write
 * registers a handler, sends through the module host and blocks until the handler fills an
 * NResponse. For a device target, Write sends directly and copies the reply. TargetDescription
 * builds a readable name from whichever device type is wrapped.
 */
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.Usb.Xmos;
using System;
using System.Linq;
using System.Threading;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.Module;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4;
using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.FlashLib {
    public class RrClient: IDisposable {

        private readonly IFlashLibDevice flashLibDevice;

        private readonly IModuleHost moduleHost;

        private readonly ModuleTarget moduleTarget;

        /// <summary>
        /// Set only by Connect, when it opened the connection, and never cleared. Dispose therefore
        /// tears down only a connection this client created.
        /// </summary>
        private bool manageConnection;

        /// <summary>
        /// Fails early when a module is targeted but the device is not an IModuleHost. Otherwise
        /// moduleHost may stay null, and it is used only on the module paths.
        /// </summary>
        public RrClient(IFlashLibDevice flashLibDevice, ModuleTarget moduleTarget)
        {
            this.flashLibDevice = flashLibDevice;
            this.moduleTarget = moduleTarget;
            this.moduleHost = flashLibDevice as IModuleHost;
            if (this.moduleHost == null && moduleTarget.IsTarget)
            {
                throw new Exception("The ObvaRo device does not support modules.");
            }
            
        }

        public void Dispose()
        {
            if (this.manageConnection)
            {
                this.Disconnect();
                // Disconnect and disposal both go through IObvaRo, so a device that does not
                // implement it is left untouched.
                var disposableDevice = flashLibDevice as IObvaRo;
                if (disposableDevice != null)
                {
                    disposableDevice.Dispose();
                }
            }
            

        }

        private void Connect()
        {
            var device = flashLibDevice as IObvaRo;
            // A device that is already connected is left as found, and manageConnection stays
            // false, so the caller keeps ownership of it.
            if (device != null && device.IsConnected() == false)
            {
                device.Connect();
                this.manageConnection = true;
            }
        }

        private void Disconnect()
        {
            var device = flashLibDevice as IObvaRo;
            if(device != null)
            {
                device.Disconnect();    
            }            
        }

        /// <summary>
        /// Checks device types in a fixed order: IP stream device, then module adaptor, then
        /// ObvaRoX. Anything else reads UNKNOWN. A module target prefixes the result, so ModuleId 3
        /// gives "Module 3 on " followed by the device text.
        /// </summary>
        public string TargetDescription
        {
            get
            {
                string deviceType = "UNKNOWN";
                var ipDev = flashLibDevice as ObvaRo4IPStreamIO;
                if (ipDev != null)
                {
                    // The direct cast needs the IP device's location info to be
                    // ObvaRo4IpLocationInfo; any other type throws InvalidCastException.
                    var loc = (ObvaRo4IpLocationInfo)ipDev.LocationInformation;
                    deviceType = $"{loc.RRType} '{loc.Name}' at {loc.IPAddress}";
                    
                }
                else
                {
                    var moduleAdaptor = flashLibDevice as ModuleAdaptor;
                    if (moduleAdaptor != null)
                    {
                        deviceType = $"{moduleAdaptor.LocationInformation.RRType} '{moduleAdaptor.LocationInformation.Name}'";
                    }
                    else
                    {
                        var rrx = flashLibDevice as ObvaRoX;
                        if (rrx != null)
                        {
                            deviceType = $"{rrx.LocationInformation.RRType} '{rrx.LocationInformation.Name}'";
                        }
                    }
                }

                if (this.moduleTarget.IsTarget)
                {
                    return $"Module {this.moduleTarget.ModuleId} on {deviceType}";
                }
                return deviceType;
            }
        }

        public ModuleTarget ModuleTarget => this.moduleTarget;

        public IFlashLibDevice ObvaRo => this.flashLibDevice;

        public NResponse Write(NativeMessageType command, byte[] data = null)
        {
            // A null payload becomes an empty array, so neither send path receives null.
            if (data == null) data = new byte[0];
            this.Connect();
            NResponse response = null;
            if (this.moduleTarget.IsTarget)
            {
                
                // The handler stores the reply in response and then sets this event. WaitOne below
                // has no timeout, so the call waits for as long as the module sends no reply.
                var moduleReadWait = new ManualResetEvent(false);
                var moduleId = Convert.ToInt32(this.moduleTarget.ModuleId);
                moduleHost.ModuleHostProtocolHandler.AddModuleMessageHandler(moduleId, (ModuleResponse modResp) =>
                {
                    if (modResp.Status == ModuleResponse.StatusEnum.Success)
                    {
                        // Skip the first two bytes, the next is the status. Then take the rest (which could be nothing)
                        response = new NResponse { 
                                        Status = modResp.Data.Skip(2).First(), 
                                        Data = modResp.Data.Skip(3).ToArray() 
                        };
                    }
                    else
                    {
                        // A non-success module status is kept in Error and turned into an
                        // exception after the branch.
                        response = new NResponse { Error = (int) modResp.Status };
                    }
                    moduleReadWait.Set();

                });
                moduleHost.ModuleHostProtocolHandler.SendNativeModuleMessage(moduleId, command, data);
                moduleReadWait.WaitOne();
                moduleHost.ModuleHostProtocolHandler.AddIncomingMessageHandler();
                moduleReadWait.Dispose();
            } 
            else
            {
               
                ObvaRo4ProtocolHandler.ReturnMsg retMsg = flashLibDevice.SendNativeCommand(command, data, true);
                // The device's native message type becomes the status, which VerifyConnection and
                // Erase then compare with fixed values.
                response = new NResponse() {Status = retMsg.nativeMsgType, Data = retMsg.data};
            }

            // Error is set only on the module path, inside the failure branch of the handler.
            if (response.Error != 0)
            {
                // Error is cast back through a byte to ModuleResponse.StatusEnum, so the message
                // shows the status name.
                throw new Exception("Error from module: " + (ModuleResponse.StatusEnum) (byte) response.Error);
            }
            return response;
        }

        /// <summary>
        /// A module is reset through the host, and the host's result is returned. A device is
        /// matched against IObvaRo4_IV, IObvaRoX, IObvaRo4_III, then XmosUsbDevice, and the first
        /// match wins. The method returns true even when no type matched.
        /// </summary>
        public bool SoftReset(bool factory)
        {
            this.Connect();
            
            // Check for module first
            if (this.moduleTarget.IsTarget)
            {
                var moduleId = Convert.ToInt32(this.moduleTarget.ModuleId);
                return this.moduleHost.ResetModule(moduleId, factory);
            }

            var deviceIV = flashLibDevice as IObvaRo4_IV;
            if (deviceIV != null)
            {
                deviceIV.ResetDevice(factory);
            }
            else
            {
                var obvaRoX = flashLibDevice as IObvaRoX;
                if (obvaRoX != null)
                {
                    obvaRoX.ResetDevice(factory);
                }
                else
                {
                    var deviceIII = flashLibDevice as IObvaRo4_III;
                    if (deviceIII != null)
                    {
                        // Only this branch also records the requested mode in the location info
                        // before resetting.
                        deviceIII.LocationInformation.IsFactoryMode = factory;
                        deviceIII.ResetDevice(factory);
                    }
                    else
                    {
                        var xmos = this.flashLibDevice as XmosUsbDevice;
                        if (xmos != null)
                        {
                            // A factory boot is refused for this device type before any reset is
                            // sent.
                            if (factory) {
                                throw new NotSupportedException("Can't boot this device into the factory image.");
                            }
                            xmos.ResetDevice(false);
                        }
                    }
                }
            }
            return true;
        }
    }
}
