using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ObroVik.AddIns.Common.WinAPI
{
    /// <summary>
    /// A window message registered by its name: one name, one id. PostMessage delivers it to the
    /// window's WndProc on the window's own thread, without waiting.
    /// </summary>
    internal class CustomAPIMessage
    {
        private static readonly Dictionary<string, int> registered = new Dictionary<string, int>();
        private static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly int id;

        internal CustomAPIMessage(string AName)
        {
            lock (registered)
            {
                // Registered messages take ids from 0xC000 on, as Windows gives them.
                if (!registered.TryGetValue(AName, out id))
                {
                    id = 0xC000 + registered.Count;
                    registered.Add(AName, id);
                }
            }
        }

        public static implicit operator int(CustomAPIMessage AMessage)
        {
            return AMessage.id;
        }

        internal void PostMessage(IntPtr AHandle, IntPtr AWParam, IntPtr ALParam)
        {
            Control window = Control.FromHandle(AHandle);
            if (window == null || !window.IsHandleCreated)
                return;

            window.BeginInvoke(new MethodInvoker(delegate
            {
                wndProc.Invoke(window, new object[] { Message.Create(AHandle, id, AWParam, ALParam) });
            }));
        }
    }
}

namespace ObroVik.AddIns.Common.Windows
{
    internal static class WinAPI
    {
        /// <summary>
        /// The user's locale id: the culture a thread starts with before any code sets one (the
        /// add-in sets its own thread to Excel's language).
        /// </summary>
        internal static int GetUserDefaultLCID()
        {
            int lcid = 0;
            Thread thread = new Thread(delegate() { lcid = Thread.CurrentThread.CurrentCulture.LCID; });
            thread.Start();
            thread.Join();
            return lcid;
        }
    }
}
