/*
 * Genre model with a new Guid as its Id and value equality over Id, Name and ImageUrl. Null, empty
 * and whitespace-only strings all count as the same value. GetHashCode follows the same rules, so
 * equal genres hash alike, and ToString shows Name.
 */
using System;

namespace Talteto.Radio.Commons.Models
{
    public class Genre
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ImageUrl { get; set; }

        public Genre()
        {
            // Every instance gets a distinct Id, so two genres built separately with the same Name
            // are unequal until one Id is copied to the other.
            Id = Guid.NewGuid();
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var castedObj = obj as Genre;
            if (castedObj == null) return false;
            // Two blank values match even when they differ, for example null against "  ".
            var nameMatches = string.IsNullOrWhiteSpace(castedObj.Name) && string.IsNullOrWhiteSpace(Name);
            var imageUrlMatches = string.IsNullOrWhiteSpace(castedObj.ImageUrl) && string.IsNullOrWhiteSpace(ImageUrl);
            if (!nameMatches)
            {
                // Otherwise an ordinal, case-sensitive comparison, so "Rock" and "rock" do not
                // match.
                nameMatches = Name == castedObj.Name;
            }
            if (!imageUrlMatches)
            {
                imageUrlMatches = ImageUrl == castedObj.ImageUrl;
            }

            return Id == castedObj.Id && nameMatches && imageUrlMatches;
        }
        /// <summary>
        /// Chosen instead of Equals(object) when the argument is typed as Genre, and applies the
        /// same rules.
        /// </summary>
        public bool Equals(Genre genre)
        {
            if (genre == null) return false;
            var nameMatches = string.IsNullOrWhiteSpace(genre.Name) && string.IsNullOrWhiteSpace(Name);
            var imageUrlMatches = string.IsNullOrWhiteSpace(genre.ImageUrl) && string.IsNullOrWhiteSpace(ImageUrl);
            if (!nameMatches)
            {
                nameMatches = Name == genre.Name;
            }
            if (!imageUrlMatches)
            {
                imageUrlMatches = ImageUrl == genre.ImageUrl;
            }

            return Id == genre.Id && nameMatches && imageUrlMatches;
        }

        public override int GetHashCode()
        {
            var result = 13;
            result = result * 7 + Id.GetHashCode();
            // Blank strings are skipped, so null, "" and " " add nothing and hash alike, which
            // matches how Equals treats them.
            if (!string.IsNullOrWhiteSpace(Name)) result = result * 7 + Name.GetHashCode();
            if (!string.IsNullOrWhiteSpace(ImageUrl)) result = result * 7 + ImageUrl.GetHashCode();
            return result;
        }
    }
}
