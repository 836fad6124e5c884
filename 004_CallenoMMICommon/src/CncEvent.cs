/*
 * Passes notifications raised by Cnc on to UI subscribers from a 50 ms Windows Forms timer. Each
 * Cnc handler only sets a pending flag; the register handler also stores the address. On every
 * tick CheckCncPendingEvent raises the public event for each set flag and then clears that flag.
 * Init must run before Enable, so that the tick handler and the Cnc subscriptions exist before the
 * timer starts. Several notifications of one kind that arrive between two ticks become a single
 * event, and only the last register address is kept.
 */
using System;
using System.Windows.Forms;

using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public static class CncEvent
    {
        /// <summary>
        /// Pending flag for alarm changes. Cnc_OnAlarmChanged sets it, and CheckCncPendingEvent
        /// clears it after raising CncAlarmChanged. The other m_b flags below follow the same
        /// pattern for their own events.
        /// </summary>
        private static bool m_bCncAlaramChanged = false;
        public static event EventHandler CncAlarmChanged = null;

        private static bool m_bCncParamChanged = false;
        public static event EventHandler CncParamChanged = null;

        private static bool m_bCncShutdown = false;
        public static event EventHandler CncShutdown = null;

        private static bool m_bCncResetHappen = false;
        public static event EventHandler CncResetHappen = null;

        private static bool m_bCncModeChanged = false;
        public static event EventHandler CncModeChanged = null;

        private static bool m_bCncStatusChanged = false;
        public static event EventHandler CncStatusChanged = null;

        /// <summary>
        /// If two register changes arrive within one 50 ms tick, the flag is set once and
        /// m_CheckedRegisterAddress keeps only the second address, so subscribers see a single
        /// event for the later register.
        /// </summary>
        private static bool m_bCncCheckedRegisterValueChanged = false;
        private static int m_CheckedRegisterAddress = 0;
        public static event CheckedRegisterEventHandler CncCheckedRegisterValueChanged = null;

        /// <summary>
        /// Because this is a Windows Forms timer, its Tick runs on the message loop of the thread
        /// that created it, so subscribers are called from there and not from inside the Cnc
        /// callbacks.
        /// </summary>
        private static Timer m_tmr50 = new Timer();

        /// <summary>
        /// Only wires the tick handler and subscribes to Cnc; the timer stays stopped until Enable
        /// is called.
        /// </summary>
        public static void Init()
        {
            // Keeps the timer off so no tick can fire before Enable. Cnc notifications that arrive
            // in the meantime only set flags.
            m_tmr50.Enabled = false;
            m_tmr50.Tick += new EventHandler(m_tmr50_Tick);
            m_tmr50.Interval = 50;

            Cnc.OnAlarmChanged += new EventHandler(Cnc_OnAlarmChanged);
            Cnc.OnParamChanged += new EventHandler(Cnc_OnParamChanged);
            Cnc.OnCncShutdown += new EventHandler(Cnc_OnCncShutdown);
            Cnc.OnResetHappen += new EventHandler(Cnc_OnResetHappen);
            Cnc.OnCncModeChanged += new EventHandler(Cnc_OnCncModeChanged);
            Cnc.OnCncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);
            Cnc.OnCheckedRegisterValueChanged += new CheckedRegisterEventHandler(Cnc_OnCheckedRegisterValueChanged);
        }

        /// <summary>
        /// Flags set before this call are still pending and are delivered on the first tick.
        /// </summary>
        public static void Enable()
        {
            m_tmr50.Enabled = true;
        }

        static void Cnc_OnCheckedRegisterValueChanged(RegisterValueChangeArgs e)
        {
            m_bCncCheckedRegisterValueChanged = true;
            // A later change before the next tick overwrites this address.
            m_CheckedRegisterAddress = e.RegisterAddress;

        }

        static void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            m_bCncStatusChanged = true;
        }

        static void Cnc_OnCncModeChanged(object sender, EventArgs e)
        {
            m_bCncModeChanged = true;
        }

        static void Cnc_OnResetHappen(object sender, EventArgs e)
        {
            m_bCncResetHappen = true;
        }

        static void Cnc_OnCncShutdown(object sender, EventArgs e)
        {
            m_bCncShutdown = true;
        }

        static void Cnc_OnParamChanged(object sender, EventArgs e)
        {
            m_bCncParamChanged = true;
        }

        static void Cnc_OnAlarmChanged(object sender, EventArgs e)
        {
            m_bCncAlaramChanged = true;
        }

        static void m_tmr50_Tick(object sender, EventArgs e)
        {
            CheckCncPendingEvent();
        }

        /// <summary>
        /// Checks the flags in a fixed order: alarm, parameter, shutdown, reset, mode, status,
        /// register. When several are pending in one tick, subscribers are called in that order.
        /// </summary>
        private static void CheckCncPendingEvent()
        {
            if (m_bCncAlaramChanged)
            {
                if (CncAlarmChanged != null)
                {
                    // Sender and event args are both passed as null, so subscribers cannot tell
                    // anything from them beyond which event fired.
                    CncAlarmChanged(null, null);
                }
                // The flag is cleared even when no one subscribed, so the notification is dropped
                // rather than kept for later. If a subscriber throws, this line is not reached and
                // the flag is still set on the next tick.
                m_bCncAlaramChanged = false;
            }

            if (m_bCncParamChanged)
            {
                if (CncParamChanged != null)
                {
                    CncParamChanged(null, null);
                }
                m_bCncParamChanged = false;
            }

            if (m_bCncShutdown)
            {
                if (CncShutdown != null)
                {
                    CncShutdown(null, null);
                }
                m_bCncShutdown = false;
            }

            if (m_bCncResetHappen)
            {
                if (CncResetHappen != null)
                {
                    CncResetHappen(null, null);
                }
                m_bCncResetHappen = false;
            }

            if (m_bCncModeChanged)
            {
                if (CncModeChanged != null)
                {
                    CncModeChanged(null, null);
                }
                m_bCncModeChanged = false;
            }

            if (m_bCncStatusChanged)
            {
                if (CncStatusChanged != null)
                {
                    CncStatusChanged(null,null);
                }
                m_bCncStatusChanged = false;
            }

            if (m_bCncCheckedRegisterValueChanged)
            {
                if (CncCheckedRegisterValueChanged != null)
                {
                    // Builds a fresh argument object from the stored address. It is the only event
                    // here that carries data.
                    CncCheckedRegisterValueChanged(new RegisterValueChangeArgs(m_CheckedRegisterAddress));
                }
                m_bCncCheckedRegisterValueChanged = false;
            }
        }
    }
}
