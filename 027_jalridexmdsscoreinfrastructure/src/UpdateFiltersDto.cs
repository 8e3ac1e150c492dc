/*
 * Holds size and date bounds for filters; the defaults span the widest possible range, so an
 * unchanged instance filters nothing.
 */
using System;

namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class UpdateFiltersDto
    {
        /// <summary>
        /// The L suffix makes the product long arithmetic, giving 109,951,162,777,600 bytes without
        /// int overflow.
        /// </summary>
        private const long DefaultMaxSize = 102400L * 1024 * 1024 * 1024; // 100 TB

        public long MinimumSize { get; set; }
        
        public long MaximumSize { get; set; } = DefaultMaxSize;

        public DateTime MinimumDateTime { get; set; } = DateTime.MinValue;
        
        public DateTime MaximumDateTime { get; set; } = DateTime.MaxValue;
    }
}
