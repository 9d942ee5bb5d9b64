namespace Net.Shared.Helpers
{
    /// <summary>
    /// Describes the nature of a file being saved in the file system. A specific item (for example: a video) may have multiple files associated with it,
    /// each associated with a different nature.
    /// </summary>
    public enum FileNature
    {
        /// <summary>
        /// The file is just for temporary use, and can be removed at any time. An example of a temporary file is one used to initially record a video.
        /// </summary>
        Temporary,

        /// <summary>
        /// The file is for cache use only, and can be removed at anytime. For example, a video might be downloaded with a temporary nature, and copied to a private location for rapid watching in future.
        /// </summary>
        Cache,

        /// <summary>
        /// The file is for private data use (i.e. a resource that the app uses), but is visible or useful to the user. For example, a recorded video would fall into this category.
        /// </summary>
        Data,

        /// <summary>
        /// The file was downloaded, and has been written to the Download folder (Downloads on Android and iOS, or Documents on Windows).
        /// </summary>
        Downloads,

        /// <summary>
        /// The platform's name for Downloads: the external Download folder.
        /// </summary>
        External = Downloads,

        /// <summary>
        /// The platform's name for Data: the user's music, movies, pictures or documents folder.
        /// </summary>
        Multimedia = Data,

        /// <summary>
        /// The platform's name for Temporary, for media being recorded.
        /// </summary>
        MediaTemp = Temporary
    }
}
