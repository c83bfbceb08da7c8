/*
 * Mutable value type grouping a device's product and module identity; ModuleId is nullable, so it
 * can be left without a value.
 */
using ObvaRo.Module;

namespace ObvaRo.DeviceManager.Structs
{
    public struct DeviceProperties
    {
        public ProductDescriptor ProductDescriptor { get; set; }
        public DeviceInfo.MicroTypeEnum MicroType { get; set; }
        public ModuleType ModuleType { get; set; }
        public int? ModuleId { get; set; }
        public bool IsSecondary { get; set; }
    }
}
