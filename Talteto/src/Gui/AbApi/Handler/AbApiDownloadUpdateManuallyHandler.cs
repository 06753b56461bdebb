/*
 * Passes the incoming message data unchanged to mediator colleagues as a manual-update notice,
 * with no preparation or validation.
 */
using AbApi.Models;
using Talteto.Patterns;

namespace Talteto.Gui.AbApi.Handler
{
    internal class AbApiDownloadUpdateManuallyHandler : AbApiEventHandler
    {
        public override void ExecuteInternal()
        {
            Mediator.Instance.NotifyColleagues(MediatorToken.ManualUpdateAvailable, Data);
        }

        public override void Prepare()
        {
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
