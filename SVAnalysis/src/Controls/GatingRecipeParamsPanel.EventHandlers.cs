/*
 * Declares three delegates with the standard sender-and-EventArgs signature for gate-rule and
 * axis-check change events.
 */
using System;

namespace ValbeVio.SVAnalysis.Controls
{
    public delegate void GateRuleChangedEventHandler(object sender, EventArgs e);

    public delegate void XAxisCheckedChangedEventHandler(object sender, EventArgs e);
    public delegate void YAxisCheckedChangedEventHandler(object sender, EventArgs e);
}
