namespace jalridex.mdcs.api.gateway
{
    internal static class Resources
    {
        /// <summary>
        /// Path of the common-password list (one password a line) shipped beside the program.
        /// </summary>
        internal static string commonPasswords => Path.Combine(AppContext.BaseDirectory, "commonPasswords.txt");
    }
}
