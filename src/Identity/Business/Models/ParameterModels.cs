namespace GALREVAN.Identity.Business
{
    using System;

    public class ParameterCreateModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string GroupCode { get; set; }
        public string Description { get; set; }
    }

    public class ParameterUpdateModel : ParameterCreateModel
    {
    }

    public class ParameterModel : ParameterCreateModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
    }

    public class ParameterQueryModel : BaseQueryModel
    {
        public Guid? ApplicationId { get; set; }
    }
}
