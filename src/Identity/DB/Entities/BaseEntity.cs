/*
 * Base for stored records: a Guid key Id and a Name.
 */
namespace GALREVAN.Identity.DB.Entities
{
    using System;

    public abstract class BaseEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
