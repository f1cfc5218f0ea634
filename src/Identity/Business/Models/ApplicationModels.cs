namespace GALREVAN.Identity.Business
{
    using System;

    public class ApplicationCreateModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid? ParentId { get; set; }
    }

    public class ApplicationUpdateModel : ApplicationCreateModel
    {
    }

    public class ApplicationModel : ApplicationCreateModel
    {
        public Guid Id { get; set; }
    }

    public class ApplicationQueryModel : BaseQueryModel
    {
        public Guid? ParentId { get; set; }
    }
}
