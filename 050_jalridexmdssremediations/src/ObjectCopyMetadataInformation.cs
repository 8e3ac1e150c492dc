namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents the base class for information required to copy metadata from one object to another.
    /// </summary>
    public abstract class ObjectCopyMetadataInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectCopyMetadataInformation"/> class.
        /// </summary>
        protected ObjectCopyMetadataInformation()
        {
        }
    }
}
