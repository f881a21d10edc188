/*
 * Wraps a non-empty access token and gives sessions value equality on that token alone. Two
 * separate instances with the same token compare equal and hash alike.
 */
using System;

namespace com.garrarel.snowstorm.communication.session
{
    public sealed class Session
    {
        public Session(string accessToken)
        {
            // Empty tokens are rejected as well, but the thrown type is still
            // ArgumentNullException.
            if (string.IsNullOrEmpty(accessToken))
                throw new ArgumentNullException("accessToken");

            AccessToken = accessToken;
        }

        public string AccessToken { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else
            {
                var otherSession = obj as Session;
                // The cast to object makes this a plain reference check, so the overloaded ==
                // operator is not called and cannot recurse.
                if ((object)otherSession == null)
                {
                    return false;
                }

                return AccessToken == otherSession.AccessToken;
            }
        }

        public bool Equals(Session other)
        {
            if ((object)other == null)
            {
                return false;
            }

            return AccessToken == other.AccessToken;
        }

        /// <summary>
        /// This agrees with Equals because both use only AccessToken, and the constructor
        /// guarantees that AccessToken is non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return AccessToken.GetHashCode();
        }
        
        public static bool operator ==(Session first, Session second)
        {
            // This covers the same instance and the case where both are null; after it, a single
            // null side means the two are unequal.
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (((object) first == null) || ((object) second == null))
            {
                return false;
            }

            return first.AccessToken == second.AccessToken;
        }

        public static bool operator !=(Session first, Session second)
        {
            return !(first == second);
        }
    }
}
