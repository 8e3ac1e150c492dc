/*
 * Fixes the MongoDB server address to a local default port and names the database.
 */
namespace jalridex.mdcs.data.layer
{
    public static class DatabaseConstants
    {
        public const string MongoDbConnectionString = "mongodb://127.0.0.1:27017";

        public const string DatabaseName = "MDCS";
    }
}
