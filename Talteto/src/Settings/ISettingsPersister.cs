/*
 * Creates settings through Init, saves or force-saves them, and reports their source. Reload takes
 * a ref parameter, so it can replace the caller's object.
 */
namespace Talteto.Settings
{
    public interface ISettingsPersister
    {
        ITaltetoSettings Init();

        void Save(ITaltetoSettings settings);
        void ForceSave(ITaltetoSettings settings);
        void Reload(ref ITaltetoSettings settings);
        string GetSettingsSource();
    }
}
