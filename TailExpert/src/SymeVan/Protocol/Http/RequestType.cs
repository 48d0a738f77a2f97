namespace SymeVan.Protocol.Http
{
    /// <summary>
    /// RequestType enum
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// Unknown web request
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// OPTIONS web request
        /// </summary>
        OPTIONS = 1,
        /// <summary>
        /// GET web request
        /// </summary>
        GET = 2,
        /// <summary>
        /// POST web request
        /// </summary>
        POST = 3,
        /// <summary>
        /// DELETE web request
        /// </summary>
        DELETE = 4,
        /// <summary>
        /// PUT web request
        /// </summary>
        PUT = 5,
        /// <summary>
        /// PATCH web request
        /// </summary>
        PATCH = 6
    }
}
