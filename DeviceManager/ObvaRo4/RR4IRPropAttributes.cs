/*
 * Infrared setting names for another device family, grouped into two categories: capture and
 * display.
 */
namespace ObvaRo.DeviceManager.ObvaRo4
{
    public enum rr4IrIOPropCat { SignalCaptureParameters, DisplayConfiguration }
    public enum rr4IrIOProp { MaxNumberofLengths, SignalMemorySize, NoofPeriodsForModFreq, LengthDelta, EndofSignalTimeout, MinimumPauseSize, IRDisplayMode }
}
