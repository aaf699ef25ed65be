using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Utils
{
    /// <summary>
    /// Reads key state through Win32 GetKeyState for the calling thread.
    /// </summary>
    public abstract class KeyboardUtil
    {
        [DllImport("user32.dll", EntryPoint = "GetKeyState", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern short GetKeyState(int keyCode);

        /// <summary>
        /// use to test the status of the Keys we are interested in
        /// </summary>
        [Flags]
        private enum KeyStates
        {
            None = 0,
            Down = 1,
            Toggled = 2
        }

        /// <summary>
        /// is the key currently pressed
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsKeyDown(Keys key)
        {
            return (KeyboardUtil.KeyState(key) & KeyStates.Down) == KeyStates.Down;
        }

        /// <summary>
        /// is the key currently on
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsKeyToggled(Keys key)
        {
            return (KeyboardUtil.KeyState(key) & KeyStates.Toggled) == KeyStates.Toggled;
        }

        /// <summary>
        /// Returns Down, Toggled, both, or None.
        /// </summary>
        private static KeyStates KeyState(Keys key)
        {
            KeyStates return_value = KeyStates.None;
            short keyState = GetKeyState((int)key);

            if ((keyState & 0x80) == 0x80) return_value = KeyStates.Down;
            // Down is assigned first, so Toggled is OR-ed onto it instead of replacing it.
            if ((keyState & 1) == 1) return_value |= KeyStates.Toggled;

            return return_value;
        }
    }
} 
