/*
 * Describes a file naming layout: an integer Id, a display Description and the ordered list of
 * name parts. Equality and hashing use only Id, so two schemes with the same Id but different
 * parts compare equal.
 */
using System.Collections.Generic;

namespace Talteto.Converter.Commons.Naming
{
    public class NamingScheme
    {
        public int Id { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The order of the entries sets the order of the name parts that TaltetoFileNaming builds.
        /// </summary>
        public List<NamingFeaturesFlags> NamingFeatures { get; set; }

        public NamingScheme() { }

        public NamingScheme(int id, string description, List<NamingFeaturesFlags> namingFeaturesFlags)
        {
            Id = id;
            Description = description;
            NamingFeatures = namingFeaturesFlags;
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public override string ToString()
        {
            return Description;
        }

        public override bool Equals(object obj)
        {
            var other = obj as NamingScheme;
            if (other == null)
                return false;

            return this.Id == other.Id;
        }
    }
}
