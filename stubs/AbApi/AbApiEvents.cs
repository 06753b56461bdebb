// Stand-in for the maker's AbApi library (not served by any registry): the events a reply carries and their handlers.
using AbApi.Models.DataTransferObjects;
using AbLog.Commons.Interfaces;
using Newtonsoft.Json.Linq;

namespace AbApi.Models.DataTransferObjects
{
    /// <summary>One event of a reply: the program it is meant for and its free-form data.</summary>
    public class AbApiEventData
    {
        public string AppName { get; set; }

        public JObject Data { get; set; }
    }
}

namespace AbApi.Models
{
    /// <summary>The event types a reply can carry.</summary>
    public enum ApiEventHandler
    {
        /// <summary>A new version to download in the background; data: "url", "version".</summary>
        DownloadUpdate,

        /// <summary>A new version the user downloads; data: "url".</summary>
        DownloadUpdateManually
    }

    /// <summary>
    /// Base of an event handler: Execute runs Prepare, then ExecuteInternal if Validate agrees.
    /// </summary>
    public abstract class AbApiEventHandler : AbApi.Interfaces.IAbApiEventHandler
    {
        public AbApiEventData Data { get; set; }

        public IAbLog Logger { get; set; }

        public bool Execute()
        {
            Prepare();
            if (!Validate())
            {
                Logger?.Warn("AbApi event for " + Data?.AppName + " rejected by " + GetType().Name + ".");
                return false;
            }
            ExecuteInternal();
            return true;
        }

        public abstract void Prepare();

        public abstract bool Validate();

        public abstract void ExecuteInternal();
    }
}

namespace AbApi.Interfaces
{
    public interface IAbApiEventHandler
    {
        AbApiEventData Data { get; set; }

        IAbLog Logger { get; set; }

        /// <summary>Handles Data; false when the handler rejected it.</summary>
        bool Execute();
    }
}
