/*
 * Builds the rows of the IR input/output property list from an IrIOProperties, turning each value
 * into a string for editing. The set of rows depends on the runtime type: RRX omits the
 * max-lengths row, RR3 adds a high-speed capture row, and MK-IV XS adds a display-mode row in its
 * own category. The last argument of each row is the help text shown for it.
 */
using System.Collections.ObjectModel;
using ObvaRo.DeviceManager.ObvaRo3;
using ObvaRo.DeviceManager.ObvaRo4;
using ObvaRo.DeviceManager.RRX;

namespace ObvaRo.DeviceManager.ObvaRoProperties
{
    /// <summary>
    /// The rows of an IR Input + Output window's property list, read from the device. Labels are the window's enum
    /// names once everything but letters is removed, e.g. "End of Signal Timeout" -> EndofSignalTimeout.
    /// </summary>
    public class IrIOPropertyItems : ObservableCollection<RRProp>
    {
        /// <summary>
        /// Category shared by every row except the XS display mode.
        /// </summary>
        private const string SignalCapture = "Signal Capture Parameters";

        public IrIOPropertyItems(IrIOProperties props)
        {
            // RRX devices get no max-lengths row; every other IrIOProperties does.
            if (!(props is RRXIrIOProperties))
            {
                Add(new RRProp(SignalCapture, "Max Number of Lengths", props.MaxLengths.ToString(), RRProp.PropTypeEnum.Editable, "Maximum number of different mark/space lengths in a captured signal."));
            }
            Add(new RRProp(SignalCapture, "Signal Memory Size", props.SignalMemSize.ToString(), RRProp.PropTypeEnum.Editable, "Size of the memory holding a captured signal."));
            Add(new RRProp(SignalCapture, "No. of Periods For Mod Freq", props.PeriodsForModFreq.ToString(), RRProp.PropTypeEnum.Editable, "Number of carrier periods measured to find the modulation frequency."));
            Add(new RRProp(SignalCapture, "Length Delta", props.LengthDelta.ToString(), RRProp.PropTypeEnum.Editable, "Largest difference (us) between lengths counted as the same length."));
            // Timeouts are shown with one decimal place, for example 12.5, using the current
            // culture's decimal separator.
            Add(new RRProp(SignalCapture, "End of Signal Timeout", props.EndOfSignalTimeout.ToString("F1"), RRProp.PropTypeEnum.Editable, "Silence (ms) that ends a signal."));
            Add(new RRProp(SignalCapture, "Minimum Pause Size", props.MinPauseSize.ToString("F1"), RRProp.PropTypeEnum.Editable, "Shortest space (ms) counted as a pause between repeats."));
            if (props is RR3IrIOProperties rr3Props)
            {
                // Shown as the bool's text, "True" or "False".
                Add(new RRProp(SignalCapture, "High Speed Capture", rr3Props.HiSpeedMode.ToString(), RRProp.PropTypeEnum.Editable, "True to capture with high time resolution."));
            }
            if (props is RR4XSIrIOProperties xsProps)
            {
                // Shown by its enum name, which is Off, Outputs or Signal.
                Add(new RRProp("Display Configuration", "IR Display Mode", xsProps.DisplayMode.ToString(), RRProp.PropTypeEnum.Editable, "What the front panel display shows during IR activity."));
            }
        }
    }
}
