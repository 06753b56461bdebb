/*
 * Data classes for a track resource and its location, compared by value. TrackResource checks name
 * and uri with ordinal string equality and passes the location comparison to
 * TrackResourceLocation.Equals. Both classes build hash codes by multiply-then-xor over their
 * non-blank strings, so objects that are equal under Equals also hash alike.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Talteto.Streaming.Desktop.Spotify.LocalApi {
    public class TrackResource {

        public string name { get; set; }

        public string uri { get; set; }

        public TrackResourceLocation location { get; set; }

        /// <summary>
        /// Starts with an empty location, so a new instance has a non-null location until one is
        /// assigned.
        /// </summary>
        public TrackResource() {
            this.location = new TrackResourceLocation();
        }

        public override bool Equals(object obj) {
            TrackResource otherObject = obj as TrackResource;

            if (otherObject == null) {
                return false;
            }

            if (!string.Equals(otherObject.name, this.name)) {
                return false;
            } else if (!string.Equals(otherObject.uri, this.uri)) {
                return false;
            } else if (this.location != null) {
                return this.location.Equals(otherObject.location);
            } else {
                if (otherObject.location == null) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        public override int GetHashCode() {
            const int p = 16777619;
            // The constant exceeds int.MaxValue, so unchecked wraps it to a negative int seed.
            int hash = unchecked((int)2166136261);

            // Null, empty and whitespace-only names are skipped, so "" and " " hash the same even
            // though Equals tells them apart.
            if (!string.IsNullOrWhiteSpace(this.name)) {
                hash = (hash * p) ^ this.name.GetHashCode();
            }

            if (!string.IsNullOrWhiteSpace(this.uri)) {
                hash = (hash * p) ^ this.uri.GetHashCode();
            }

            if (this.location != null) {
                hash = (hash * p) ^ this.location.GetHashCode();
            }

            return hash;
        }
    }

    public class TrackResourceLocation {

        public string og { get; set; }

        public override bool Equals(object obj) {
            TrackResourceLocation otherObject = obj as TrackResourceLocation;

            if (otherObject == null) {
                return false;
            }

            if (this.og == null) {
                if (otherObject.og == null) {
                    return true;
                } else {
                    return false;
                }
            } else {
                return string.Equals(otherObject.og, this.og);
            }
        }

        public override int GetHashCode() {
            const int p = 16777619;
            int hash = unchecked((int)2166136261);

            if (!string.IsNullOrWhiteSpace(this.og)) {
                hash = (hash * p) ^ this.og.GetHashCode();
            }

            return hash;
        }
    }
}
