/*
 * Shows a list of stations through a sorted, filtered collection view and exposes the filter
 * inputs as bindable dependency properties. Each input's change callback copies the new value into
 * a plain field and calls RefreshView, which recomputes the IsSearching and IsCustomView flags and
 * reassigns the view's filter so every item is tested again. InitViewSource builds a new view
 * whenever a non-null Stations collection is assigned, including the empty one the constructor
 * creates. The filter, the view build and the refresh all take the locky lock. Loading state is
 * passed through to the progress animation, and save requests from the detail control are
 * forwarded to subscribers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Talteto.Radio.Commons.Models;
using Talteto.Radio.Gui.ViewModels;

namespace Talteto.Radio.Gui.Controls
{
    /// <summary>
    ///     Interaction logic for StationListControl.xaml
    /// </summary>
    public partial class StationListControl : UserControl, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Assigning a new collection builds a fresh view for it; items later added to or removed
        /// from that same collection are handled by the view, not by this callback.
        /// </summary>
        public static readonly DependencyProperty StationsProperty =
            DependencyProperty.Register(
                nameof(Stations),
                typeof(ObservableCollection<StationViewModel>),
                typeof(StationListControl),
                new PropertyMetadata(null, StationsChangedCallback));

        public static readonly DependencyProperty ShowFavouritesOnlyProperty =
            DependencyProperty.Register(
                nameof(ShowFavouritesOnly),
                typeof(bool),
                typeof(StationListControl),
                new PropertyMetadata(false, ShowFavouritesOnlyChanged));

        /// <summary>
        /// Besides filtering, CurrentGenre decides whether the custom-station detail area is
        /// visible, by comparing the genre's Id with CustomStationsGuid.
        /// </summary>
        public static readonly DependencyProperty CurrentGenreProperty =
            DependencyProperty.Register(
                nameof(CurrentGenre),
                typeof(Genre),
                typeof(StationListControl),
                new PropertyMetadata(null, GenrePropertyChanged));

        /// <summary>
        /// Has no change callback, so changing it alone does not update
        /// CustomStationDetailVisibility; that is recomputed only when CurrentGenre changes.
        /// </summary>
        public static readonly DependencyProperty CustomStationsGuidProperty =
            DependencyProperty.Register(
                nameof(CustomStationsGuid),
                typeof(Guid),
                typeof(StationListControl),
                new PropertyMetadata(Guid.Empty));

        public static readonly DependencyProperty CustomGenreProperty
            = DependencyProperty.Register(
                nameof(CustomGenre),
                typeof(Genre),
                typeof(StationListControl),
                new PropertyMetadata(null, CustomGenreChanged));

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register(
                nameof(SearchText),
                typeof(string),
                typeof(StationListControl),
                new PropertyMetadata(null, SearchTextChanged));

        public static readonly DependencyProperty CustomLogoUriProperty =
            DependencyProperty.Register(
                nameof(CustomLogoUri),
                typeof(Uri),
                typeof(StationListControl),
                new PropertyMetadata());

        /// <summary>
        /// IsSearching and IsCustomView are outputs: RefreshView sets them from SearchText and from
        /// the current and custom genres.
        /// </summary>
        public static readonly DependencyProperty IsSearchingProperty =
            DependencyProperty.Register(
                nameof(IsSearching),
                typeof(bool),
                typeof(StationListControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsCustomViewProperty =
            DependencyProperty.Register(
                nameof(IsCustomView),
                typeof(bool),
                typeof(StationListControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty StationCountryProperty =
            DependencyProperty.Register(
                nameof(StationCountry),
                typeof(StationCountry),
                typeof(StationListControl),
                new PropertyMetadata(null, StationCountryChanged));

        /// <summary>
        /// Its callback sets InternalIsLoading, which switches the progress animation and the
        /// covering panel together.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(
            nameof(IsLoading), typeof(bool),
            typeof(StationListControl), new PropertyMetadata(false, IsLoadingChanged));

        #endregion

        #region PROPERTYCHANGED

        private bool _internalIsLoading;

        /// <summary>
        /// The Internal fields hold the latest values copied in by the change callbacks; the filter
        /// reads the search text, favourites flag and genre from them, but reads the country from
        /// the StationCountry property itself.
        /// </summary>
        public Genre InternalCurrentGenre;

        public StationCountry InternalStationCountry;
        public ObservableCollection<StationViewModel> InternalStations;

        private Visibility _customStationDetailVisibility;

        private Genre _internalCustomGenre;

        public ObservableCollection<StationViewModel> Stations
        {
            get => (ObservableCollection<StationViewModel>) GetValue(StationsProperty);
            set => SetValue(StationsProperty, value);
        }

        public bool ShowFavouritesOnly
        {
            get => (bool) GetValue(ShowFavouritesOnlyProperty);
            set => SetValue(ShowFavouritesOnlyProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Genre CurrentGenre
        {
            get => (Genre) GetValue(CurrentGenreProperty);
            set => SetValue(CurrentGenreProperty, value);
        }

        public Guid CustomStationsGuid
        {
            get => (Guid) GetValue(CustomStationsGuidProperty);
            set => SetValue(CustomStationsGuidProperty, value);
        }

        public Genre CustomGenre
        {
            get => (Genre) GetValue(CustomGenreProperty);
            set => SetValue(CustomGenreProperty, value);
        }

        public string SearchText
        {
            get => (string) GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public Uri CustomLogoUri
        {
            get => (Uri) GetValue(CustomLogoUriProperty);
            set => SetValue(CustomLogoUriProperty, value);
        }

        public bool IsSearching
        {
            get => (bool) GetValue(IsSearchingProperty);
            set => SetValue(IsSearchingProperty, value);
        }

        public bool IsCustomView
        {
            get => (bool) GetValue(IsCustomViewProperty);
            set => SetValue(IsCustomViewProperty, value);
        }

        public StationCountry StationCountry
        {
            get => (StationCountry) GetValue(StationCountryProperty);
            set => SetValue(StationCountryProperty, value);
        }

        public bool IsLoading
        {
            get => (bool) GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        /// <summary>
        /// Setting this starts or stops the progress animation, shows or collapses the hiding
        /// panel, and raises PropertyChanged so bindings to it update.
        /// </summary>
        public bool InternalIsLoading
        {
            get => _internalIsLoading;
            set
            {
                _internalIsLoading = value;
                CircularProgressAnimation.IsActive = value;
                HidingPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged(nameof(InternalIsLoading));
            }
        }

        private static void IsLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StationListControl sl))
                return;

            var value = (bool) e.NewValue;

            sl.InternalIsLoading = value;

            // Also sets the animation element's own Visibility, which the InternalIsLoading setter
            // leaves unchanged.
            if (value)
            {
                sl.CircularProgressAnimation.Visibility = Visibility.Visible;
                sl.HidingPanel.Visibility = Visibility.Visible;
            }
            else
            {
                sl.CircularProgressAnimation.Visibility = Visibility.Collapsed;
                sl.HidingPanel.Visibility = Visibility.Collapsed;
            }
        }

        public Genre InternalCustomGenre
        {
            get => _internalCustomGenre;
            set
            {
                _internalCustomGenre = value;

                OnPropertyChanged(nameof(InternalCustomGenre));
            }
        }

        private static void StationCountryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StationListControl sl))
                return;

            var stationCountry = e.NewValue as StationCountry;

            sl.InternalStationCountry = stationCountry;

            sl.RefreshView();
        }

        private static void SearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StationListControl sl))
                return;

            sl.InternalSearchText = e.NewValue as string;

            sl.RefreshView();
        }

        private static void CustomGenreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StationListControl sl))
                return;

            // A null genre is ignored here: InternalCustomGenre keeps its previous value and no
            // refresh runs, though RefreshView reads CustomGenre directly the next time it runs.
            var genre = e.NewValue as Genre;

            if (genre == null)
                return;

            sl.InternalCustomGenre = genre;

            sl.RefreshView();
        }

        private static void GenrePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StationListControl sl))
                return;

            var genre = e.NewValue as Genre;

            // Example: with CustomStationsGuid equal to the custom genre's Id, selecting that
            // genre shows the detail area, and selecting any other genre or none hides it.
            if (genre == null)
                sl.CustomStationDetailVisibility = Visibility.Collapsed;
            else
            {
                if (genre.Id == sl.CustomStationsGuid)
                    sl.CustomStationDetailVisibility = Visibility.Visible;
                else
                    sl.CustomStationDetailVisibility = Visibility.Collapsed;
            }

            sl.InternalCurrentGenre = e.NewValue as Genre;

            sl.RefreshView();
        }

        private static void StationsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StationListControl sl)) return;

            // RefreshView runs first, while _stationsCollectionView still refers to the previous
            // collection's view; the new view is then built with its sort and filter already
            // attached, so its items are filtered from the start.
            sl.RefreshView();
            sl.InternalStations = e.NewValue as ObservableCollection<StationViewModel>;

            sl.InitViewSource(e.NewValue as ObservableCollection<StationViewModel>);
        }

        private static void ShowFavouritesOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StationListControl sl)) return;

            sl.InternalShowFavouritesOnly = (bool) e.NewValue;

            sl.RefreshView();
        }

        /// <summary>
        /// A view is built whenever a non-null collection is assigned, even an empty one, so items
        /// added to it later are sorted and filtered by that view.
        /// </summary>
        private void InitViewSource(ObservableCollection<StationViewModel> stations)
        {
            lock (locky)
            {
                if (stations == null)
                {
                    return;
                }

                var collectionViewSource = new CollectionViewSource
                {
                    Source = stations
                };

                _stationsCollectionView = collectionViewSource.View;

                EditableStationsCollectionView = _stationsCollectionView as IEditableCollectionView;

                // Sorting by IsFavourite descending puts favourites (true) ahead of other
                // stations; the order among stations with the same flag is left to the view.
                _stationsCollectionView.SortDescriptions.Add(new
                    SortDescription(nameof(StationViewModel.IsFavourite), ListSortDirection.Descending));

                // Attaching the filter here makes the new view filter immediately, before any
                // RefreshView call.
                _stationsCollectionView.Filter = FilterForGenreCountryAndFavourite;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Raises PropertyChanged because XAML binds to it, with this control as its own
        /// DataContext.
        /// </summary>
        public Visibility CustomStationDetailVisibility
        {
            get => _customStationDetailVisibility;
            set
            {
                _customStationDetailVisibility = value;
                OnPropertyChanged(nameof(CustomStationDetailVisibility));
            }
        }

        private ICollectionView _stationsCollectionView;

        public IEditableCollectionView EditableStationsCollectionView
        {
            get => _editableStationsCollectionView;
            set
            {
                _editableStationsCollectionView = value;
                OnPropertyChanged(nameof(EditableStationsCollectionView));
            }
        }

        #endregion

        /// <summary>
        /// Monitor locks are re-entrant, so the filter can take this lock on the same thread while
        /// RefreshView already holds it and setting Filter triggers a re-evaluation.
        /// </summary>
        public object locky = new object();

        private string InternalSearchText;

        private IEditableCollectionView _editableStationsCollectionView;

        public bool InternalShowFavouritesOnly;

        /// <summary>
        /// Starts with an empty handler so Invoke can be called without a null check even when
        /// nobody has subscribed.
        /// </summary>
        public event Action<Station> OnSaveRequested = (d) => { };

        public StationListControl()
        {
            InitializeComponent();

            CustomStationDetailVisibility = Visibility.Collapsed;
            // This fires StationsChangedCallback, which builds the view for the still empty
            // collection.
            Stations = new ObservableCollection<StationViewModel>();

            (Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// Decides whether one item is shown; the checks run in order and the first one that fails
        /// hides the station.
        /// </summary>
        private bool FilterForGenreCountryAndFavourite(object obj)
        {
            lock (locky)
            {
                try
                {
                    var stationViewModel = obj as StationViewModel;

                    if (stationViewModel == null)
                        return false;

                    // A non-blank search text overrides every other criterion: the station is
                    // shown only if its name contains the text, ignoring case. Example: searching
                    // "jazz" matches "Smooth JAZZ FM" even when favourites-only is on or a
                    // different genre is selected.
                    if (!string.IsNullOrWhiteSpace(InternalSearchText))
                        return stationViewModel.Name.ToLower().Contains(InternalSearchText.ToLower());

                    // The country test applies only when both the selected country and the station
                    // have a non-blank code, so a station without a code passes. Codes are
                    // compared case-insensitively, so "de" matches "DE".
                    if (StationCountry != null && !string.IsNullOrWhiteSpace(StationCountry.CountryCode) &&
                        !string.IsNullOrWhiteSpace(stationViewModel.CountryCode))
                        if (!string.IsNullOrWhiteSpace(StationCountry.CountryCode) &&
                            !stationViewModel.CountryCode.ToLowerInvariant().Equals(StationCountry.CountryCode.ToLowerInvariant()))
                            return false;

                    if (InternalShowFavouritesOnly)
                        if (!stationViewModel.IsFavourite)
                            return false;

                    // A null genre lets every genre pass; otherwise the station's genre Id must
                    // equal the selected genre's Id.
                    return InternalCurrentGenre == null || stationViewModel.Genre.Id == InternalCurrentGenre.Id;
                }
                catch
                {
                    // Any exception while testing, for example from a station whose Name or Genre
                    // is null, hides that station instead of propagating into the view.
                    return false;
                }
            }
        }

        public void RefreshView()
        {
            lock (locky)
            {
                // These flags are recomputed on every refresh, even when the list is empty and the
                // refresh stops below.
                IsSearching = !string.IsNullOrWhiteSpace(SearchText);

                if (CurrentGenre == null || CustomGenre == null)
                    IsCustomView = false;
                else
                    IsCustomView = CurrentGenre.Id == CustomGenre.Id;

                // With no stations there is nothing to filter, so the view is left untouched.
                if (Stations == null || Stations.Count == 0)
                {
                    return;
                }

                if (_stationsCollectionView != null)
                {
                    try
                    {
                        // Setting Filter, even to the same method, makes the view test every item
                        // again against the current Internal values.
                        _stationsCollectionView.Filter = FilterForGenreCountryAndFavourite;
                    }
                    catch (Exception)
                    {
                        // A failure while re-filtering is swallowed, leaving the view with
                        // whatever contents it had.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Editing and committing the item makes the view re-sort and re-filter it: a station that
        /// just became a favourite moves up, and one unfavourited while favourites-only is on
        /// disappears. The item must belong to the viewed collection.
        /// </summary>
        public void UpdateStationViewModel(StationViewModel stationViewModel)
        {
            _editableStationsCollectionView.EditItem(stationViewModel);
            _editableStationsCollectionView.CommitEdit();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Forwards a save request from the station detail control to this control's
        /// OnSaveRequested subscribers.
        /// </summary>
        private void StationDetailControl_OnStationSaveRequested(Station station)
        {
            OnSaveRequested.Invoke(station);
        }
    }
}
