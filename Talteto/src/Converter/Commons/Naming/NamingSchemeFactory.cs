/*
 * Keeps one static, shared list of the twelve predefined naming schemes, each with a translated
 * description and its ordered fields. The list is built lazily: the first read of NamingSchemes or
 * the first call to GetNamingSchemeById runs Init, which fills the collection and sets the
 * initialized flag, so later reads return it unchanged. Refresh runs Init again to pick up the
 * current language. Because the ObservableCollection is refilled in place, views bound to it
 * receive the change notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Linq;
using AbDefault;

using AbLanguage;

namespace Talteto.Converter.Commons.Naming
{
#pragma warning disable

    #region using directive

    /// <summary>
    /// FileNamingFactory
    /// </summary>

    #endregion


    public class NamingSchemeFactory
    {
        #region private variables

        private static ObservableCollection<NamingScheme> _namingScheme;

        /// <summary>
        /// Stays true once Init has run. Assigning NamingSchemes leaves it alone, so a collection
        /// assigned before the first read gets cleared and refilled by Init.
        /// </summary>
        private static bool _isInitialized = false;

        #endregion

        #region properties

        public static ObservableCollection<NamingScheme> NamingSchemes
        {
            get
            {
                if (!_isInitialized)
                    Init();

                return _namingScheme;
            }
            set { _namingScheme = value; }
        }
        #endregion

        /// <summary>
        /// Returns the first scheme with a matching id, or null when none matches. Only ids 1 to 12
        /// exist, so for example id 0 or 13 gives null.
        /// </summary>
        public static NamingScheme GetNamingSchemeById(int id)
        {
            if (!_isInitialized)
                Init();

            return NamingSchemes.Where(p => p.Id == id).FirstOrDefault();
        }

        #region private methods

        private static void Init()
        {

            //// Init File naming descriptions
            // The list is refilled in place, so whoever already holds it sees the new schemes.
            _namingScheme?.Clear();
            // Only the very first Init creates the collection. Later runs keep the cleared
            // instance, so existing references and bindings still point at the live list.
            _namingScheme = _namingScheme ?? new ObservableCollection<NamingScheme>();

            // Each description is looked up by key in the application's current language. The
            // order of the flag list is the order in which TaltetoFileNaming joins artist, title
            // and album. A TrackNumber entry always becomes a prefix, whatever its position.
            _namingScheme.Add(new NamingScheme(1, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.ArtistTitle"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(2, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.ArtistAlbumTitle"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Artist, NamingFeaturesFlags.Album, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(3, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TitleArtist"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Title, NamingFeaturesFlags.Artist }));
            _namingScheme.Add(new NamingScheme(4, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TitleAlbum"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));
            _namingScheme.Add(new NamingScheme(5, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.Title"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(6, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.ArtistTitleAlbum"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));
            // Ids 7 to 12 repeat the layouts of 1 to 6 with a leading track number; for example,
            // scheme 7 produces names like '003. Artist - Title'.
            _namingScheme.Add(new NamingScheme(7, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TrackNumberArtistTitle"),
               new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(8, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TrackNumberArtistAlbumTitle"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Artist, NamingFeaturesFlags.Album, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(9, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TrackNumberTitleArtist"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Title, NamingFeaturesFlags.Artist }));
            _namingScheme.Add(new NamingScheme(10, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TrackNumberTitleAlbum"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));
            _namingScheme.Add(new NamingScheme(11, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TrackNumberTitle"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Title }));
            _namingScheme.Add(new NamingScheme(12, AbstractApplication.Language.GetTranslation("Talteto.Converter.Naming.TrackNumberArtistTitleAlbum"),
                new List<NamingFeaturesFlags>() { NamingFeaturesFlags.TrackNumber, NamingFeaturesFlags.Artist, NamingFeaturesFlags.Title, NamingFeaturesFlags.Album }));

            _isInitialized = true;
        }

        /// <summary>
        /// Refills the list without condition, picking up descriptions in the current language.
        /// </summary>
        public static void Refresh()
        {
            // Init also sets the initialized flag, so calling Refresh before any read is enough,
            // and a later read will not rebuild the list again.
            Init();
        }

        #endregion
    }


#pragma warning restore
}
