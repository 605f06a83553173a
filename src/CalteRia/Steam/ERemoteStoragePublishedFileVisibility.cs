#region


#endregion

namespace CalteRia.Steam {
    /// <summary>
    ///     Visibility of a published workshop file.
    /// </summary>
    public enum ERemoteStoragePublishedFileVisibility {
        /// <summary>
        /// The explicit values are kept fixed because they are exchanged with the workshop service
        /// as numbers.
        /// </summary>
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
        k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1,
        k_ERemoteStoragePublishedFileVisibilityPrivate = 2
    }
}
