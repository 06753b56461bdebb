namespace Talteto.Gui.Settings
{
    /// <summary>
    /// Aggregates methods to initialize, load and save ISettings instances.
    /// </summary>
    public interface ISettingsPersister
    {
        ISettings Init();
        void Save(ISettings settings);
        void ForceSave(ISettings settings);
        /// <summary>
        /// Takes ref so the caller's reference can be replaced with another instance.
        /// </summary>
        void Reload(ref ISettings settings);
    }
}
