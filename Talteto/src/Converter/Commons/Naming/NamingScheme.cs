/*
 * Describes one file-naming scheme: a numeric id, a display text and the ordered tag fields that a
 * generated name is built from. Equality and hashing use the id alone, so two schemes with the
 * same id count as equal even if their texts or fields differ. ToString yields the description, so
 * a list of schemes can show it directly.
 */
using System.Collections.Generic;

namespace Talteto.Converter.Commons.Naming
{
#pragma warning disable
    #region using directive

    /// <summary>
    /// FileNaming
    /// </summary>

    #endregion

    public class NamingScheme
    {
        #region properties

        public int Id { get; set; }

        public string Description { get; set; }

        public List<NamingFeaturesFlags> NamingFeatures { get; set; }

        #endregion
        
        #region constructor

        public NamingScheme()
        {
        }

        public NamingScheme(int id, string description, List<NamingFeaturesFlags> namingFeaturesFlags)
        {
            this.Id = id;
            this.Description = description;
            this.NamingFeatures = namingFeaturesFlags;
        }

        #endregion

        #region overrides
        
        public override int GetHashCode()
        {
            return this.Id;
        }

        
        public override string ToString()
        {
            return this.Description;
        }

        public override bool Equals(object obj)
        {
            NamingScheme other = obj as NamingScheme;
            if (other == null)
            {
                return false;
            }
            return (this.Id == other.Id);
        }

        #endregion
    }

#pragma warning restore
}
