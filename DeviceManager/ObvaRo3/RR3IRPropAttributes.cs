/*
 * Names the infrared capture settings of one device family, and their single category.
 */
namespace ObvaRo.DeviceManager.ObvaRo3
{
    public enum rr3IrIOPropCat { SignalCaptureParameters}
    public enum rr3IrIOProp { MaxNumberofLengths, SignalMemorySize, NoofPeriodsForModFreq, LengthDelta, EndofSignalTimeout, MinimumPauseSize, HighSpeedCapture }
}
