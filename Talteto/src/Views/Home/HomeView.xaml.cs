/*
 * Hosts the home screen and owns its HomeViewModel. The view model is rebuilt each time the view
 * loads and torn down when the mediator announces application shutdown. Shutdown also disposes the
 * embedded PlayerView, which stops its animation.
 */
using AbDefault;
using Talteto.Core.Converter;
using Talteto.Patterns;
using Talteto.ViewModels;
using System;
using System.Windows;
using AbCommons.Models;
using Talteto.Converter.Commons.Interfaces;

namespace Talteto.Views.Home
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView
    {
        private HomeViewModel _homeViewModel;
        private AppInformation _appInformation;
        private bool _recordAds;

        public HomeView()
        {
            InitializeComponent();

            // Subscribing in the constructor rather than on Loaded gives one registration per view
            // instance, however often the view is loaded.
            Mediator.Instance.Register(MediatorToken.ApplicationShutdown, ApplicationShutdown);

        }

        private void ApplicationShutdown(object obj)
        {
            try
            {
                // Nulling the field after Dispose stops a later Loaded from disposing the same
                // view model a second time.
                if (_homeViewModel != null)
                {
                    _homeViewModel.Dispose();
                    _homeViewModel = null;
                }

                if (PlayerView != null) PlayerView.Dispose();
                

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that a failing dispose is not thrown back to
                // whoever raised the shutdown message.
                AbstractApplication.Log?.Error("Crashed while shutting down...", ex);
            }
        }

        /// <summary>
        /// A new HomeViewModel is built on every Loaded, using the converter named by the current
        /// settings; the one it replaces is disposed.
        /// </summary>
        private void HomeView_OnLoaded(object sender, RoutedEventArgs e)
        {
            _homeViewModel?.Dispose();
            _appInformation = AbstractApplication.AppInformation;
            ISongConverter currentSongConverter = SongConverterFactory.GetSongConverterBy(App.TaltetoSettings.CurrentConverterPlugin, App.TaltetoSettings.ConverterPluginsSettings, AbstractApplication.Language);
            // Ad recording is switched on only when the TipScreen feature is enabled.
            if (_appInformation.Features.TipScreen) _recordAds = true; else _recordAds = false;            
            _homeViewModel = new HomeViewModel(App.TaltetoSettings, App.TaltetoSettingsPersister, AbstractApplication.Log, currentSongConverter, Mediator.Instance, _recordAds, AbstractApplication.Language);
            DataContext = _homeViewModel;

            // Init runs after DataContext is set, so anything it raises reaches bindings that are
            // already attached to this view model.
            _homeViewModel?.Init();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
