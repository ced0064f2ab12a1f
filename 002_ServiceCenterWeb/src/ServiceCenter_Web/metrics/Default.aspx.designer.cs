namespace ServiceCenter_Web.metrics
{
    public partial class Default
    {
        protected global::ServiceCenter_Web.metrics.LocationStatus LocationStatus1;

        protected global::ServiceCenter_Web.reports.metrics.OpenRequests OpenRequests1;

        protected global::ServiceCenter_Web.metrics.ServiceHistory ServiceHistory1;

        protected global::ServiceCenter_Web.metrics.UserProductivity UserProductivity1;

        protected global::ServiceCenter_Web.metrics.ServiceLevels ServiceLevels1;

        protected global::ServiceCenter_Web.metrics.ServicesProvided ServicesProvided1;
    }
}
