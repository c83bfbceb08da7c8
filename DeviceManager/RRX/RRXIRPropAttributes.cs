/*
 * Infrared capture setting names for one device family, under a single category.
 */
namespace ObvaRo.DeviceManager.RRX
{
    public enum rrxIrIOPropCat {SignalCaptureParameters }
    public enum rrxIrIOProp { SignalMemorySize, NoofPeriodsForModFreq, LengthDelta, EndofSignalTimeout, MinimumPauseSize }
}
