/*
 * Pairs a success flag with a pointer to a native, zero-terminated byte message. Msg copies the
 * bytes into a new string on every read, so the native buffer must stay valid for as long as Msg
 * is used.
 */
using System;
using DravoNia.Utility;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GarraNor
{
    public class ResultMessageWrapper
    {
        private bool m_success;
        private unsafe sbyte* m_msg;

        public bool Success
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool clone = m_success;
                return clone;
            }
        }

        public unsafe string Msg
        {
            get
            {
                string clone = new string(m_msg);
                return clone;
            }
        }

        public unsafe ResultMessageWrapper(sbyte* msg, [MarshalAs(UnmanagedType.U1)] bool succeeded)
        {
            m_success = succeeded;
            // Only the pointer is kept, and no copy of the message is made here.
            m_msg = msg;
        }

        public void SuppressAndFinalize()
        {
            GC.SuppressFinalize(this);
        }
    }
}
