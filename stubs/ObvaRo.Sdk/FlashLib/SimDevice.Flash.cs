// Stands in for a device's flash, module host and reboot (simulated device; the rest of SimDevice is in Simulation/).
using System.Linq;
using System.Threading;
using ObvaRo.Module;

namespace ObvaRo.Simulation
{
    public partial class SimDevice
    {
        SimFlash flash;
        ModuleHostProtocolHandler moduleHost;

        public SimFlash Flash => LazyInitializer.EnsureInitialized(ref flash, () => new SimFlash(this));

        public ModuleHostProtocolHandler ModuleHost => LazyInitializer.EnsureInitialized(ref moduleHost, () => new ModuleHostProtocolHandler(this));

        public bool ResetModule(int moduleId, bool factory)
        {
            var module = Modules.FirstOrDefault(m => m.PositionId == moduleId);
            module?.Reboot(factory);
            return module != null;
        }

        // Soft reset: the device boots the image in its flash and runs that image's version.
        public void Reboot(bool factoryMode)
        {
            Flash.Boot(factoryMode);
            IsFactoryMode = factoryMode;
        }
    }
}
