/*
 * Decides whether a discovered object is skipped under a workflow's filters by testing the
 * empty-object rule, then the size window, then the date window. The checks short-circuit, so the
 * first match logs its reason and the rest are not evaluated; false means the object passed all
 * three.
 */
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.discovery
{
    public static class Filtering
    {
        public static bool ShouldSkipObjectBecauseOfFilters(ObjectInformation objectInformation, FiltersDto filters)
        {
            return ShouldFilterEmptyObject(objectInformation.Size, objectInformation) ||
                   SizeFilter(objectInformation.Size, filters.MinimumSize, filters.MaximumSize, objectInformation) ||
                   DateTimeFilter(objectInformation.LastModified, filters.MinimumDateTime, filters.MaximumDateTime, objectInformation);
        }

        private static bool SizeFilter(long size, long minimumSize, long maximumSize, ObjectInformation objectInformation)
        {
            // The minimum is inclusive and the maximum exclusive: with minimum 10 and maximum 100,
            // sizes 10 to 99 pass and 100 is skipped.
            if (size < minimumSize || size >= maximumSize)
            {
                var logInfo = objectInformation.GetLogInfo();
                // The object's template is embedded in the message, and its values are passed in
                // order to fill the placeholders.
                Log.Information($"File has been skipped because of size filters applied on the workflow: {logInfo.Template}", (object[])logInfo.DataObjects);

                return true;
            }

            return false;
        }

        private static bool DateTimeFilter(DateTime dateTime, DateTime minimumDateTime, DateTime maximumDateTime, ObjectInformation objectInformation)
        {
            // Both bounds are exclusive, so an object modified exactly at the minimum or the
            // maximum time is skipped.
            if (dateTime <= minimumDateTime || dateTime >= maximumDateTime)
            {
                var logInfo = objectInformation.GetLogInfo();
                Log.Information($"File has been skipped because of date filters applied on the workflow: {logInfo.Template}", (object[])logInfo.DataObjects);

                return true;
            }

            return false;
        }

        private static bool ShouldFilterEmptyObject(long size, ObjectInformation objectInformation)
        {
            if (DiscoveredObjectHelper.ShouldIgnoreEmptyObject(size))
            {
                var logInfo = objectInformation.GetLogInfo();
                Log.Information($"File has been skipped because the file is empty: {logInfo.Template}", (object[])logInfo.DataObjects);

                return true;
            }

            return false;
        }
    }
}
