namespace ServiceCenter_Web.metrics
{
    public partial class Default
    {
        protected global::LocationStatus LocationStatus1;

        protected global::ServiceCenter_Web.reports.metrics.OpenRequests OpenRequests1;

        protected global::ServiceHistory ServiceHistory1;

        protected global::UserProductivity UserProductivity1;

        protected global::ServiceLevels ServiceLevels1;

        protected global::ServicesProvided ServicesProvided1;
    }
}
