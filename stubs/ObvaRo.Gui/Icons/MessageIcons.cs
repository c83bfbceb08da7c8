// Stands in for the GUI library's icon set (ObvaRo.Gui.Icons.Office): the message dialog icons.
using System.Drawing;

namespace ObvaRo.Gui.Icons.Office
{
    /// <summary>The icon a message dialog shows for each <see cref="CustomMessageBox.Icon"/>.</summary>
    public static class MessageIcons
    {
        public static Icon For(CustomMessageBox.Icon icon)
        {
            switch (icon)
            {
                case CustomMessageBox.Icon.Information: return SystemIcons.Information;
                case CustomMessageBox.Icon.Warning:     return SystemIcons.Warning;
                case CustomMessageBox.Icon.Error:       return SystemIcons.Error;
                case CustomMessageBox.Icon.Question:    return SystemIcons.Question;
                case CustomMessageBox.Icon.Exclamation: return SystemIcons.Exclamation;
                default:                                return null;
            }
        }
    }
}
