/*
 * Enumerates seven HTML file kinds: notifications, import complete, subscription update, CSV
 * report ready and daily report.
 */
namespace ServiceCenter_Web.appCode
{
    public enum HTMLFileType
    {
        CheckInNotification = 0,
        VisitorCheckInNotification = 1,
        ImportComplete = 2,
        SubscriptionUpdated = 3,
        WorkRequestNotification = 4,
        CSVReportReady = 5,
        DailyReport = 6
    }
}
