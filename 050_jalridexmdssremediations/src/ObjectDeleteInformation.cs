namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Represents the base class for information required to delete an object.
    /// </summary>
    public abstract class ObjectDeleteInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectDeleteInformation"/> class.
        /// </summary>
        protected ObjectDeleteInformation()
        {
        }
    }
}
