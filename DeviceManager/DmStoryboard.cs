using System.Windows;
using System.Windows.Media.Animation;

namespace ObvaRo.DeviceManager
{
    /// <summary>
    /// Storyboard for the button hover animations: aims its animations at a named element of a window, then runs
    /// controllably so that Pause/Stop on the same window work.
    /// </summary>
    public class DmStoryboard : Storyboard
    {
        /// <summary>
        /// Every child timeline is retargeted to the same name before each start, so one storyboard
        /// can serve several elements.
        /// </summary>
        public void StartAnimation(FrameworkElement containingObject, string targetName)
        {
            foreach (Timeline child in Children)
            {
                SetTargetName(child, targetName);
            }
            // Starting it as controllable is what lets Pause and Stop act on it later for the same
            // containing element.
            Begin(containingObject, true);
        }

        /// <summary>
        /// Clones of a Freezable are made through this override, so copies keep the derived type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DmStoryboard();
        }
    }
}
