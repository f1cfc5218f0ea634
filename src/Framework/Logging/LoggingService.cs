namespace GALREVAN.Framework.Logging
{
    using System;
    using GALREVAN.Framework.ApiUtils;
    using GALREVAN.Framework.Logging.Business.Enums;
    using Microsoft.Extensions.Logging;

    public interface ILoggingService
    {
        void TrackEvent(Guid applicationId, RequestUser user, ActionEvent action, string objectName, string description);
    }

    public class LoggingService : ILoggingService
    {
        private readonly ILogger<LoggingService> _logger;

        public LoggingService(ILogger<LoggingService> logger)
        {
            _logger = logger;
        }

        public void TrackEvent(Guid applicationId, RequestUser user, ActionEvent action, string objectName, string description)
            => _logger.LogInformation("{Action} {ObjectName} {Description} by {UserId} in {ApplicationId}",
                action, objectName, description, user.UserId, applicationId);
    }
}

namespace GALREVAN.Framework.Logging.Business.Enums
{
    public enum ActionEvent
    {
        GetData,
        SearchData
    }
}
