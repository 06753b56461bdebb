/*
 * A named conversion quality: Name is also the text ToString returns, and Value holds the setting
 * itself. Two qualities are equal only when both name and value match.
 */
using System;

namespace Talteto.Converter.Commons.Models
{
    public class SongConversionQuality
    {
        private string _name;
        private string _value;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name  = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public SongConversionQuality()
        {

        }

        public SongConversionQuality(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return _name;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // Starts from a fixed seed and, for each non-null field in turn, multiplies by a
                // constant and XORs in that field's hash, so equal name and value always give
                // equal hashes, as Equals requires.
                int hash = (int)2166136261;

                if (_name != null)
                    hash = (hash * 16777619) ^ _name.GetHashCode();

                if (_value != null)
                    hash = (hash * 16777619) ^ _value.GetHashCode();

                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as SongConversionQuality;

            if (other == null)
                return false;

            return string.Equals(this._name, other._name) && string.Equals(this._value, other._value);
        }
    }
}
