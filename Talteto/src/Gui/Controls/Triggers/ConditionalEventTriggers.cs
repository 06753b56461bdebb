/*
 * Names a list of ConditionalEventTrigger items; adds no members.
 */
using System.Collections.Generic;

namespace Talteto.Gui.Controls.Triggers
{
    public class ConditionalEventTriggers : List<ConditionalEventTrigger>
    {
        public ConditionalEventTriggers()
        {
        }
    }
}
