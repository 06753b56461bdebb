/*
 * Adapts the shared settings base view model by passing its arguments straight through without an
 * export/import configuration.
 */
using AbCommons.Interfaces;
using AbCommons.Models;
using AbDefault.Model;
using AbDefault.ViewModel.ViewModels.Settings;
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Settings;

namespace Talteto.ViewModels
{
    public class TaltetoSettingsViewModelBase : SettingsViewModelBase
    {
        /// <summary>
        /// The cast on null picks the base constructor overload that takes the export/import
        /// configuration.
        /// </summary>
        public TaltetoSettingsViewModelBase(AppInformation appInfo, ISettings settings, IAbLog logger,
            Language language, string userEmail) : base(appInfo, settings,
            logger, language, userEmail, (SettingsExportImportConfiguration)null)
        {

        }
    }
}
