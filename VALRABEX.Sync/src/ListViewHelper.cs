/*
 * Turns on, or clears, extended styles of a Win32 list view by sending it window messages through
 * user32 SendMessage. Each method reads the control's current extended style mask, changes only
 * the bits it cares about and writes the whole mask back, so bits set elsewhere are kept.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace VALRABEX.Sync
{
    public class ListViewHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr handle, int messg, int wparam, int lparam);

        /// <summary>
        /// The private constructor keeps the class from being created; all of its members are
        /// static.
        /// </summary>
        private ListViewHelper() { }

        /// <summary>
        /// Bits are only ORed in, so this can add styles but never clear them. Reading
        /// control.Handle creates the window handle if it does not exist yet.
        /// </summary>
        public static void SetExtendedStyle(Control control, ListViewExtendedStyles exStyle)
        {
            ListViewExtendedStyles styles;
            styles = (ListViewExtendedStyles)SendMessage(control.Handle, ListViewMessages.LVM_GETEXTENDEDLISTVIEWSTYLE, 0, 0);
            styles |= exStyle;
            SendMessage(control.Handle, ListViewMessages.LVM_SETEXTENDEDLISTVIEWSTYLE, 0, (int)styles);
        }

        public static void EnableDoubleBuffer(Control control)
        {
            ListViewExtendedStyles styles;
            // read current style
            styles = (ListViewExtendedStyles)SendMessage(control.Handle, ListViewMessages.LVM_GETEXTENDEDLISTVIEWSTYLE, 0, 0);
            // enable double buffer and border select
            styles |= ListViewExtendedStyles.DoubleBuffer | ListViewExtendedStyles.BorderSelect;
            // write new style
            SendMessage(control.Handle, ListViewMessages.LVM_SETEXTENDEDLISTVIEWSTYLE, 0, (int)styles);
        }


        public static void DisableDoubleBuffer(Control control)
        {
            ListViewExtendedStyles styles;
            // read current style
            styles = (ListViewExtendedStyles)SendMessage(control.Handle, ListViewMessages.LVM_GETEXTENDEDLISTVIEWSTYLE, 0, 0);
            // disable double buffer and border select
            styles -= styles & ListViewExtendedStyles.DoubleBuffer;
            // Subtracting the masked bit clears it only when it is set. When it is absent the
            // subtraction is zero, so the other bits stay as they were.
            styles -= styles & ListViewExtendedStyles.BorderSelect;
            // write new style
            SendMessage(control.Handle, ListViewMessages.LVM_SETEXTENDEDLISTVIEWSTYLE, 0, (int)styles);
        }
    }
}
