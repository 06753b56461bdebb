/*
 * Holds a process-wide list of twelve naming schemes, built lazily on the first use of
 * NamingSchemes or GetNamingSchemeById. Each scheme's description is looked up in the current WPF
 * application's resources, so the first access needs Application.Current with those resource keys
 * available. Refresh rebuilds the list with fresh resource lookups as a new collection object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Talteto.Converter.Commons.Naming
{
    public class NamingSchemeFactory
    {
        private static ObservableCollection<NamingScheme> _namingScheme;
        public static ObservableCollection<NamingScheme> NamingSchemes
        {
            get
            {
                if (!isInitialized)
                {
                    Init();
                }

                return _namingScheme;
            }
            set
            {
                _namingScheme = value;
            }
        }

        /// <summary>
        /// Guards the lazy build; both public entry points check it before reading _namingScheme.
        /// </summary>
        private static bool isInitialized = false;

        public static NamingScheme GetNamingSchemeById(int id)
        {
            if (!isInitialized)
            {
                Init();
            }

            // Returns null when no scheme has the id; for example, id 7 yields track number,
            // artist, title.
            return NamingSchemes.Where(p => p.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Always creates a new collection rather than clearing the old one, so code holding the
        /// previous collection keeps the old schemes and descriptions after Refresh.
        /// </summary>
        private static void Init()
        {
            _namingScheme = new ObservableCollection<NamingScheme>();

            // FindResource throws when a key is missing, and the as-cast gives a null description
            // when the resource is not a string.
            _namingScheme.Add(new NamingScheme(1, Application.Current.FindResource("Talteto.Converter.Naming.ArtistTitle") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(2, Application.Current.FindResource("Talteto.Converter.Naming.ArtistAlbumTitle") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Artist, NamingFeaturesFlags.Album, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(3, Application.Current.FindResource("Talteto.Converter.Naming.TitleArtist") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Title, NamingFeaturesFlags.Artist }));
            _namingScheme.Add(new NamingScheme(4, Application.Current.FindResource("Talteto.Converter.Naming.TitleAlbum") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));
            _namingScheme.Add(new NamingScheme(5, Application.Current.FindResource("Talteto.Converter.Naming.Title") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(6, Application.Current.FindResource("Talteto.Converter.Naming.ArtistTitleAlbum") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));

            // Ids 7 to 12 repeat the layouts of ids 1 to 6 in the same order, with the track
            // number put first.
            _namingScheme.Add(new NamingScheme(7, Application.Current.FindResource("Talteto.Converter.Naming.TrackNumberArtistTitle") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(8, Application.Current.FindResource("Talteto.Converter.Naming.TrackNumberArtistAlbumTitle") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Artist, NamingFeaturesFlags.Album, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(9, Application.Current.FindResource("Talteto.Converter.Naming.TrackNumberTitleArtist") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Title, NamingFeaturesFlags.Artist }));
            _namingScheme.Add(new NamingScheme(10, Application.Current.FindResource("Talteto.Converter.Naming.TrackNumberTitleAlbum") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));
            _namingScheme.Add(new NamingScheme(11, Application.Current.FindResource("Talteto.Converter.Naming.TrackNumberTitle") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(12, Application.Current.FindResource("Talteto.Converter.Naming.TrackNumberArtistTitleAlbum") as string
                , new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));

            // Set only after all twelve schemes are added; if a resource lookup throws, the flag
            // stays false and the next access runs Init again.
            isInitialized = true;
        }


        /// <summary>
        /// Rebuilds regardless of isInitialized, reading every description from the application
        /// resources again.
        /// </summary>
        public static void Refresh()
        {
            Init();
        }
    }
}
