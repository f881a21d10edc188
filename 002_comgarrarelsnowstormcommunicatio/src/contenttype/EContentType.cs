/*
 * Lists one shared ContentType instance per supported payload format; each codec hands one of
 * these to the AbstractCodec constructor, e.g. AMFCodec passes AMF and RawCodec passes Raw.
 */
namespace com.garrarel.snowstorm.communication.contenttype
{
    /// <summary>
    /// This class describes the list of existing content types.
    /// </summary>
    public static class EContentType
    {
        public static ContentType Driver = new ContentType("application/TODO");
        public static ContentType AMF = new ContentType("application/x-amf");
        public static ContentType Raw = new ContentType("application/octet-stream");
        public static ContentType TextPlain = new ContentType("text/plain");
        public static ContentType TildeSeparatedString = new ContentType("application/x-tilde-separated-string");
        public static ContentType UrlEncodedForm = new ContentType("application/x-www-form-urlencoded");
    }
}
