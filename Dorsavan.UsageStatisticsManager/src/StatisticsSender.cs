/*
 * Sends usage statistics to a remote service on a background task, at most once per calendar day
 * when called through SendChangedPerDay. Control runs SendChangedPerDay, Send, SendThread, then
 * SendDirect. The last send time stored in configuration is the shared state that gates the daily
 * check.
 */
using Dorsavan.Configuration.Provider;
using Dorsavan.UsageStatisticsManager.UsageStatistics;
using System;
using System.Threading.Tasks;
using Dorsavan.AppLog;
using System.ServiceModel;

namespace Dorsavan.UsageStatisticsManager
{
    class StatisticsSender
    {
        IConfigurationProvider _configuration;

        public StatisticsSender(IConfigurationProvider configuration)
        {
            _configuration = configuration;
        }

        public void SendChangedPerDay(UsageStatisticsData data)
        {
            DateTime lastSendTime = _configuration.AppData.UsageStatisticsManager.LastSendTime.GetValue();
            // Compares against midnight today. A send at 09:00 today makes this true, so later
            // calls skip; a send at 23:00 yesterday lets the call through.
            if (lastSendTime >= DateTime.Today)
                return;
            Send(data);
        }
        public void Send(UsageStatisticsData data)
        {
            var task = new Task(SendThread, data);
            task.Start();
        }

        /// <summary>
        /// Logs whatever SendDirect throws, so the background task never faults.
        /// </summary>
        private void SendThread(object o)
        {
            try
            {
                SendDirect((UsageStatisticsData) o);
            }
            catch (Exception ex)
            {
                AppLogClient.QuickSendException(ex);
            }
        }

        public bool SendDirect(UsageStatisticsData data)
        {

            try
            {
                using (UsageStatistics.UsageStatisticsClient client = new UsageStatistics.UsageStatisticsClient())
                {
                    client.SendStatistics(data);
                }
                // Written only after SendStatistics returns, so a failed call keeps the old time
                // and the next daily check retries.
                _configuration.AppData.UsageStatisticsManager.LastSendTime.SetValue(DateTime.Now);
            }
            catch (EndpointNotFoundException ex)
            {
                AppLogClient.QuickSendException(ex);
                return false;
            }
            return true;
        }
    }
}
