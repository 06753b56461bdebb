/*
 * Switches the Analyzer element's animation on or off to match the ShowAnimation setting. The
 * setting is applied when the view loads and again whenever the view model raises
 * OnSettingsChanged. Dispose stops the animation, and HomeView calls it at shutdown.
 */
using System.Windows;
using Talteto.Settings;
using Talteto.ViewModels;
using AbDefault;

namespace Talteto.Views.Home
{
    public partial class PlayerView
    {
        private ITaltetoSettings _settings;

        /// <summary>
        /// True while the animation is off. It starts true because the Analyzer is not told to play
        /// until a setting asks for it.
        /// </summary>
        private bool _animationIsStopped;
        
        public PlayerView()
        {
            InitializeComponent();
            _animationIsStopped = true;

            var playerViewModel = new PlayerViewModel(App.TaltetoSettings, AbstractApplication.Log, Patterns.Mediator.Instance);
            playerViewModel.OnSettingsChanged += PlayerViewModel_OnSettingsChanged;

            DataContext = playerViewModel;
        }

        private void PlayerViewModel_OnSettingsChanged(ITaltetoSettings settings)
        {
            _settings = settings;
            // Null settings leave the animation in its current state.
            if (_settings != null)
            {
                if (_settings.ShowAnimation)
                    StartAnimation();
                else
                    StopAnimation();
            }
        }

        public void Dispose()
        {
            StopAnimation();
        }

        public void StartAnimation()
        {
            // A repeated start is ignored while the animation is already playing. Stopping has no
            // such guard and always clears PlayAnimation.
            if (!_animationIsStopped) return;

            _animationIsStopped = false;
            Analyzer.PlayAnimation = true;
        }

        public void StopAnimation()
        {
            Analyzer.PlayAnimation = false;
            _animationIsStopped = true;
        }
        

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var playerViewModel = DataContext as PlayerViewModel;
            if (playerViewModel != null)
            {
                if (playerViewModel.TaltetoSettings.ShowAnimation)
                    StartAnimation();
                else
                    StopAnimation();
                // Init runs on every Loaded, after the animation state has been applied.
                playerViewModel.Init();
            }
        }
    }
}
