using System;

namespace com.garrarel.snowstorm.communication.contenttype
{
    /// <summary>
    /// This class describes a ContentType. A content type is simply identified by a header representation. The class being
    /// sealed, you cannot add some content types. Use some methods provided by <see cref="EContentType" />.
    /// </summary>
    public sealed class ContentType
    {
        #region State

        public readonly string HeaderRepresentation;

        #endregion

        #region Constructors

        public ContentType(string headerRepresentation)
        {
            // Empty strings are refused as well as null, even though the exception is an
            // ArgumentNullException.
            if(string.IsNullOrEmpty(headerRepresentation))
            {
                throw new ArgumentNullException("headerRepresentation");
            }

            HeaderRepresentation = headerRepresentation;
        }

        #endregion
    }
}
