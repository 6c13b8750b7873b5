/*
 * Sets and reads the grey placeholder (cue banner) text of Windows edit controls by sending
 * EM_SETCUEBANNER and EM_GETCUEBANNER through user32 SendMessage. A ComboBox is not itself the
 * edit control, so for it the code first asks GetComboBoxInfo for the handle of the inner edit box
 * and sends the message there. Reading control.Handle creates the native window if it does not
 * exist yet.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AyaNova.Plugin.QuickNotification
{
    public static class Win32Utility
    {
        private const int EM_SETCUEBANNER = 0x1501;
        private const int EM_GETCUEBANNER = 0x1502;


        /// <summary>
        /// The three SendMessage overloads marshal their arguments differently. This one passes a
        /// UTF-16 string as lParam for setting, and the StringBuilder ones pass a buffer for
        /// reading.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 SendMessage(IntPtr hWnd, int msg, int wParam, [MarshalAs(UnmanagedType.LPWStr)]string lParam);  

        [DllImport("user32.dll")]
        private static extern bool SendMessage(IntPtr hWnd, int msg, int wParam, StringBuilder lParam);    

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SendMessage(IntPtr hWnd, int msg, StringBuilder wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern bool GetComboBoxInfo(IntPtr hWnd, ref ComboBoxInfo pcbi);


        /// <summary>
        /// For a ComboBox the banner goes to its inner edit box, and any other control receives the
        /// message directly. The result of SendMessage is not used.
        /// </summary>
        public static void SetCueText(Control control, string text)
        {


            if (control is ComboBox)
            {
                ComboBoxInfo combo_box_info = GetComboBoxInfo((ComboBox)control);
                
                Int32 result = SendMessage(combo_box_info.EditHandle, EM_SETCUEBANNER, 0, text);

            }
            else
            {
                Int32 result = SendMessage(control.Handle, EM_SETCUEBANNER, 0, text);

            }
        }

        public static string GetCueText(Control control)
        {
            StringBuilder text = new StringBuilder();

            if (control is ComboBox)
            {
                ComboBoxInfo combo_box_info = GetComboBoxInfo((ComboBox)control);

                // wParam is the buffer to fill and lParam is its size in characters, which is the
                // argument order EM_GETCUEBANNER expects.
                bool success = SendMessage(combo_box_info.EditHandle, EM_GETCUEBANNER, text, text.Capacity);

            }
            else
            {
                bool success = SendMessage(control.Handle, EM_GETCUEBANNER, text, text.Capacity);
            }

            return text.ToString();
        }
        

        private static ComboBoxInfo GetComboBoxInfo(Control cb)
        {
            ComboBoxInfo combo_box_info = new ComboBoxInfo();
            // The Size field must hold the struct's own byte size before the native call.
            combo_box_info.Size = Marshal.SizeOf(combo_box_info);

            GetComboBoxInfo(cb.Handle, ref combo_box_info);

            return combo_box_info;
        }

        /// <summary>
        /// Field order and types mirror the native COMBOBOXINFO layout, and Sequential layout keeps
        /// that order when marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ComboBoxInfo
        {
            public Int32 Size;
            public Rect ItemBounds;
            public Rect ButtonBounds;
            public Int32 ButtonState;
            public IntPtr ComboHandle;
            public IntPtr EditHandle;
            public IntPtr ListHandle;
        }

        /// <summary>
        /// Matches the native RECT: four 32-bit edges in left, top, right, bottom order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        }
    }
}
