/*
 * Extends the base API response execution with the given handlers and adds two of its own, for
 * automatic and manual update downloads, under their event keys.
 */
using System.Collections.Generic;
using AbApi.Helper;
using AbApi.Interfaces;
using AbApi.Models;
using Talteto.Gui.AbApi.Handler;

namespace Talteto.Gui
{
  internal class TaltetoResponseExecution : AbApiResponseExecution
  {
    public TaltetoResponseExecution(Dictionary<ApiEventHandler, IAbApiEventHandler> eventHandlers)
      : base(eventHandlers)
    {
      RegisterEventHandler(ApiEventHandler.DownloadUpdate, new AbApiDownloadUpdateHandler());
      RegisterEventHandler(ApiEventHandler.DownloadUpdateManually, new AbApiDownloadUpdateManuallyHandler());
    }
  }
}
