/*
 * Plain data holder pairing a metadata scope and template with their key-value entries.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.box
{
    public sealed class BoxFileMetadata
    {
        public String Scope { get; set; }
        public String Template { get; set; }
        public Dictionary<String, Object> MetadataValues { get; set; }
    }
}
