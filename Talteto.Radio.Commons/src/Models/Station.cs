/*
 * Mutable station model. Each property reads and writes its backing field with no checks. Only Id
 * gets a value at construction, and Station keeps reference equality because it does not override
 * Equals.
 */
using System;
using System.Collections.Generic;

namespace Talteto.Radio.Commons.Models
{
    public class Station
    {


        #region Private Fields

        private Guid _id;
        private int _externalId;
        private string _name;
        /// <summary>
        /// No list is created here, so Streams stays null until assigned.
        /// </summary>
        private List<Uri> _streams;
        private Uri _logo;
        private Uri _uri;
        private Genre _genre;
        private string _currentTitle;
        private string _currentArtist;
        private string _languageCode;
        private string _countryCode;
        #endregion

        #region Public Fields


        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int ExternalId
        {
            get { return _externalId; }
            set { _externalId = value; }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }


        /// <summary>
        /// The getter returns the stored list itself, so callers that add to it change this
        /// station.
        /// </summary>
        public List<Uri> Streams
        {
            get { return _streams; }
            set { _streams = value; }
        }

        public Uri Logo
        {
            get
            {
                return _logo;
            }
            set
            {
                _logo = value;
            }
        }



        /// <summary>
        /// CurrentTitle is what StationCollection.GetTitle reads.
        /// </summary>
        public string CurrentTitle
        {
            get { return _currentTitle; }
            set
            {
                _currentTitle = value;
            }
        }

        public string CurrentArtist
        {
            get { return _currentArtist; }
            set { _currentArtist = value; }
        }
        /// <summary>
        /// Holds a reference, so a Genre object used by several stations is shared by all of them.
        /// </summary>
        public Genre Genre
        {
            get { return _genre; }
            set { _genre = value; }
        }

        public string LanguageCode
        {
            get { return _languageCode; }
            set { _languageCode = value; }
        }
        public string CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }

        public Uri Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

        #endregion

        #region Constructors

        public Station()
        {
            _id = Guid.NewGuid();
        }

        /// <summary>
        /// Returns null when Name was never set.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }

        #endregion
    }
}
