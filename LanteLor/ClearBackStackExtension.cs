/*
 * Extends a navigation Frame with a method that removes every entry from its back history.
 */
using System.Windows.Controls;

namespace LanteLor
{
    public static class FrameExtensions
    {
        public static void ClearBackStack(this Frame frame)
        {
            while (frame.CanGoBack)
            {
                frame.RemoveBackEntry();
            }
        }
    }
}
