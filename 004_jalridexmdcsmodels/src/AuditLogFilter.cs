/*
 * Collects audit log filter choices into one serializable object: each Add method stores an enum
 * value, cast to int, in FilterValues under its filter kind, and FilterValues is the data-contract
 * member.
 */
using System.Collections.Generic;

namespace jalridex.mdcs.models
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public sealed class AuditLogFilter
    {
        public void AddLogLevelFilter(AuditLogLevel logAuditLogLevel)
        {
            // Dictionary.Add throws ArgumentException if this filter kind is already present, so
            // each kind can be added only once per instance.
            FilterValues.Add(AuditLogFilterType.LogLevelFilter, (int)logAuditLogLevel);
        }
        public void AddCategoryTypeFilter(CategoryType categoryType)
        {
            FilterValues.Add(AuditLogFilterType.CategoryTypeFilter, (int)categoryType);
        }
        public void AddLogTypeFilter(LogType logType)
        {
            FilterValues.Add(AuditLogFilterType.LogTypeFilter, (int)logType);
        }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Dictionary<AuditLogFilterType, int> FilterValues = new Dictionary<AuditLogFilterType, int>();
        [System.Runtime.Serialization.DataContractAttribute()]
        public enum AuditLogFilterType
        {
            [System.Runtime.Serialization.EnumMemberAttribute()]
            LogLevelFilter = 0,
            [System.Runtime.Serialization.EnumMemberAttribute()]
            CategoryTypeFilter = 1,
            [System.Runtime.Serialization.EnumMemberAttribute()]
            LogTypeFilter = 2,
        }
    }
}
