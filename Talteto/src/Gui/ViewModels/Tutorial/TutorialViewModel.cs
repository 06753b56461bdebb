/*
 * Drives the tutorial as a linear sequence of five named views, tracking the current position in
 * _views and exposing its name through SelectedView. Previous and Next step one page at a time,
 * the table-of-contents command returns to the first page, and names sent through the mediator
 * under ShowTutorialPage jump to a matching view. After each move, UpdateControls raises change
 * notifications for the computed button states and rewrites the step counter.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using Talteto.Gui.Patterns;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Talteto.Gui.ViewModels.Tutorial
{
	    public class TutorialViewModel : BaseViewModel
	    {
	        #region fields

	        private string _selectedView;
	        private int _currentViewIndex;
	        private List<string> _views;
	        private bool _isNextEnabled;
	        private bool _isPreviousEnabled;
	        private string _stepCounter;
	        private string _stepCounterTemplate;

	        #endregion

	        #region commands

	        public ICommand PreviousCommand { get; set; }
	        public ICommand NextCommand { get; set; }
	        public ICommand TOCCommand { get; set; }
	        #endregion

	        #region properties
	        public string SelectedView
	        {
	            get { return _selectedView; }
	            set
	            {
	                _selectedView = value;
                    InvokePropertyChanged();
	            }
	        }

	        public bool IsPreviousEnabled
	        {
	            // Computed from the current index alone. It changes only when the index does, and
	            // bindings learn of that change through the notifications raised in
	            // UpdateControls.
	            get { return _currentViewIndex > 0; }
	            set
	            {
	                _isPreviousEnabled = value;
                    InvokePropertyChanged();
                    InvokePropertyChanged(nameof(IsNextEnabled));
                }
	        }
	        public bool IsNextEnabled
	        {
	            // With five views the last index is 4. At index 4 the test 4 < 4 fails, so Next is
	            // disabled.
	            get { return _currentViewIndex < _views.Count-1; }
	            set
	            {
	                _isNextEnabled = value;
                    InvokePropertyChanged();
                }
	        }

            public string StepCounter
	        {
	            get {return _stepCounter; }
	            set
	            {
	                _stepCounter = value;
	                InvokePropertyChanged();
	            }
	        }

	        public string StepCounterTemplate
	        {
	            get { return _stepCounterTemplate; }
	            set { _stepCounterTemplate = value; }
	        }

	        #endregion

        public TutorialViewModel()
	        {
	            _currentViewIndex = 0;
	            // Must be set before SetStepCounterValue runs below, because string.Format throws
	            // on a null format string.
	            StepCounterTemplate = "Page {0} of {1}";
	            // The order of this list is the page order. TutorialIntroViewModel's commands
	            // address pages by these exact strings.
	            _views = new List<string>()
	            {
	                "TutorialIntroView",
	                "TutorialIdeaView",
	                "TutorialSpotifyView",
	                "TutorialGooglePlayMusicView",
	                "TutorialStereomixView"
	            };

	            PreviousCommand = new RelayCommand(Previous);
	            NextCommand = new RelayCommand(Next);
	            TOCCommand = new RelayCommand(ShowToc);

	            SelectedView = _views[_currentViewIndex];
	            SetStepCounterValue();

	            // This registration lets other view models, such as the intro page, move the
	            // tutorial to a page by name.
	            Mediator.Register(MediatorToken.ShowTutorialPage, ShowTutorialPage);
	        }

	        private void ShowToc(object obj)
	        {
	            _currentViewIndex = 0;
	            SelectedView = _views[_currentViewIndex];
	            UpdateControls();
            }

	        /// <summary>
	        /// A non-string or null payload is ignored entirely. A string that is not in _views
	        /// keeps the current page but still refreshes the controls.
	        /// </summary>
	        private void ShowTutorialPage(object obj)
	        {
	            string viewName = obj as string;
	            if(viewName == null) return;

                if (_views.IndexOf(viewName) > -1)
                {
	                _currentViewIndex = _views.IndexOf(viewName);
	                SelectedView = _views[_currentViewIndex];
	            }

	            UpdateControls();
	        }

	        public void SetStepCounterValue()
	        {
	            // The index is zero-based, so the first page reads "Page 1 of 5" and the last
	            // reads "Page 5 of 5".
	            StepCounter = string.Format(StepCounterTemplate, _currentViewIndex+1, _views.Count);
	        }

	        private void Previous(object obj)
	        {
	            // The guard keeps the index at 0 or above, so pressing Previous on the first page
	            // does nothing.
	            if (_currentViewIndex > 0)
	            {
                    _currentViewIndex--;
                    SelectedView = _views[_currentViewIndex];
                    UpdateControls();
	            }
	        }

	        private void Next(object obj)
	        {
	            if (_currentViewIndex < _views.Count-1)
	            {
                    _currentViewIndex++;
	                SelectedView = _views[_currentViewIndex];
                    UpdateControls();
                }
            }

	        /// <summary>
	        /// Must follow every index change. Without it, the buttons' enabled state and the
	        /// counter would keep showing the previous page.
	        /// </summary>
	        private void UpdateControls()
	        {
	            InvokePropertyChanged(nameof(IsPreviousEnabled));
	            InvokePropertyChanged(nameof(IsNextEnabled));
	            SetStepCounterValue();
            }
    }
}
