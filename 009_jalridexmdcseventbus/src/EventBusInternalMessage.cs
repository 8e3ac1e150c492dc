/*
 * Base of every bus message: each new instance gets a fresh Guid Id and a UTC Created time, both
 * read-only and serialized under those names.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public abstract class EventBusInternalMessage
    {

        protected EventBusInternalMessage()
        {
            Id = Guid.NewGuid();
            Created = DateTime.UtcNow;
        }


        [DataMember(Name = "Id")]
        public Guid Id { get; }

        [DataMember(Name = "Created")]
        public DateTime Created { get; }
    }
}
