using AbApi.Models;
using Talteto.Gui.Patterns;

namespace Talteto.Gui.AbApi.Handler
{
    internal class AbApiDownloadUpdateManuallyHandler : AbApiEventHandler
    {
        public override void ExecuteInternal()
        {
            // The whole Data payload goes to colleagues unchanged. Nothing is prepared or checked
            // first.
            Mediator.NotifyColleagues(MediatorToken.ManualUpdateAvailable, Data);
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
