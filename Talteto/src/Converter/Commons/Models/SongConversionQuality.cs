/*
 * Names a bitrate choice for display and holds the value passed to ffmpeg; equality and hashing
 * use both fields, so an XML-deserialized copy still matches its entry in a converter's list.
 */
namespace Talteto.Converter.Commons.Models
{
    public class SongConversionQuality
    {
        private string _name;
        private string _value;

        public string Name { get { return _name; } set { _name = value; } }
        public string Value { get { return _value; } set { _value = value; } }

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
            int hash = unchecked((int)2166136261);

            // Null fields are skipped, so objects with equal name and value always produce the
            // same hash.
            if (_name != null) hash = (hash * 16777619) ^ _name.GetHashCode();
            if (_value != null) hash = (hash * 16777619) ^ _value.GetHashCode();

            return hash;
        }

        public override bool Equals(object obj)
        {
            SongConversionQuality other = obj as SongConversionQuality;

            if (other == null) return false;

            return _name.Equals(other._name) && _value.Equals(other._value);
        }
    }
}
