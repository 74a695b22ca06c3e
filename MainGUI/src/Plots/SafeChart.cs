/*
 * Wraps the chart's window-message handling so an exception thrown while handling a message is
 * logged instead of escaping. The control's non-public painting-error state is then read and
 * cleared through delegates bound at construction to Control's GetState and SetState methods. Each
 * time the flag is found set, an error counter grows and the plot is repaired in escalating steps:
 * reset its configuration, then clear it, then hide it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Plots {
    public class SafeChart : Chart {
        static internal LogMessenger Msg = new LogMessenger("SafeChart");
        private Plot plot;
        private Func<int, bool> getStateFunc;
        private Action<int, bool> setStateFunc;
        private int paintErrors;
        private bool repairing;

        public SafeChart(Plot plot) {
            this.plot = plot;
            try {
                // If either method lookup or binding fails, the exception is logged and that
                // delegate stays null, and Check then does nothing.
                BindingFlags bf = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod;
                //Enable the C# Func delegate to call Control.GetState
                this.getStateFunc = (Func<int, bool>)
                    Delegate.CreateDelegate(
                    typeof(Func<int, bool>),
                    this,
                    typeof(Control).GetMethod("GetState", bf));

                //Enable the C# Action delegate to call Control.SetState
                this.setStateFunc = (Action<int, bool>)
                    Delegate.CreateDelegate(
                    typeof(Action<int, bool>),
                    this,
                    typeof(Control).GetMethod("SetState", bf));
            } catch (Exception e) {
                Msg.Debug(e);
            }
        }

        /// <summary>
        /// Handles messages received from the operating system.
        /// </summary>
        /// <param name="m">The <see cref="Message"/> to process.</param>
        protected override void WndProc(ref Message m) {
            try {
                // Exceptions from the base handler stop here so the message loop keeps running;
                // Check then decides whether the painting state needs repair.
                base.WndProc(ref m);
            } catch (Exception e) {
                Msg.Debug(e);
                Check();
            }
        }

        private void Check() {
            try {
                if (getStateFunc != null && setStateFunc != null)
                if (getStateFunc(4194304)) { //State.EXCEPTIONWHILEPAINTING flag
                    setStateFunc(4194304, false);
                    Msg.Debug("Killed EXCEPTIONWHILEPAINTING flag.");
                    paintErrors++;
                    // While a repair is under way, a nested call only clears the flag and counts
                    // the error, leaving the guard set.
                    if (repairing) return;
                    repairing = true;
                    // Worked example: errors 1 and 2 reset the configuration, 3 to 5 clear the
                    // plot, and 6 or more hide it.
                    if (paintErrors >= 6) {
                        plot.Visible = false;
                        Msg.Debug("Chart hidden after {0} EXCEPTIONWHILEPAINTING flags.", paintErrors);
                    } else if (paintErrors >= 3) {
                        plot.Clear();
                        Msg.Debug("Chart cleared after {0} EXCEPTIONWHILEPAINTING flags.", paintErrors);
                    } else {
                        plot.ClearConfig();
                        Msg.Debug("Chart reset after EXCEPTIONWHILEPAINTING flagged.");
                    }
                    plot.Invalidate();
                }
                // Also reached when the flag was not set, so the guard is released after each
                // completed check.
                repairing = false;
            } catch (Exception e) {
                Msg.Debug(e);
                repairing = false;
            }
        }
    }
}
