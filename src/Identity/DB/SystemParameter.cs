/*
 * A stored parameter of one application: a named string Value, grouped by GroupCode.
 */
namespace GALREVAN.Identity.DB
{
    using System;
    using GALREVAN.Identity.DB.Entities;

    public class SystemParameter : BaseEntity
    {
        public Guid ApplicationId { get; set; }
        public string Value { get; set; }
        public string GroupCode { get; set; }
        public string Description { get; set; }
    }
}
