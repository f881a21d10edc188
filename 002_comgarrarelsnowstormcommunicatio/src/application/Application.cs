/*
 * Represents an immutable name and version pair that identifies an application, with value
 * equality over both strings. The object Equals, the typed Equals and the == operator all compare
 * Name and Version by ordinal string equality, and GetHashCode combines the same two fields so
 * equal instances hash alike.
 */
using System;

namespace com.garrarel.snowstorm.communication.application
{
    /// <summary>
    /// Describes an application (applications can for example map to game/versions or a server's webservice interface.
    /// </summary>
    public class Application
    {
        public readonly string Name;
        public readonly string Version;

        public Application(string name, string version)
        {
            // An empty string is rejected just like null, so both fields are always non-empty.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(version)) throw new ArgumentNullException("version");

            Name = name;
            Version = version;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }

            Application application = obj as Application;
            // Cast to object so the overloaded == operator below is not called recursively.
            if ((object)application == null)
            {
                return false;
            }

            return Name == application.Name && Version == application.Version;
        }

        public bool Equals(Application other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            return Name == other.Name && Version == other.Version;
        }

        public override int GetHashCode()
        {
            // XOR of both string hashes; the constructor ensures neither field is null here.
            return Name.GetHashCode() ^ Version.GetHashCode();
        }

        public static bool operator ==(Application lhs, Application rhs)
        {
            // Also covers both sides being null, which compares as equal.
            if (object.ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if ((object)lhs == null || (object)rhs == null)
            {
                return false;
            }

            return lhs.Name == rhs.Name && lhs.Version == rhs.Version;
        }

        public static bool operator !=(Application lhs, Application rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            return string.Format("[{0} Name='{1}', Version='{2}']", GetType().Name, Name, Version);
        }
    }
}
