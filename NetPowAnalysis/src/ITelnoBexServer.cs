/*
 * Declares the reporting calls a server side accepts, each identified first by a factory_guid
 * string. Every call returns void, so callers receive no acknowledgement or result through this
 * interface.
 */
using EasyPipes;
using System.Collections.Generic;

namespace NetPowAnalysis
{
    public interface ITelnoBexServer
    {
        void ReportAppLaunch(
            string factory_guid,
            string appName,
            string appVersion,
            string channelName,
            long firstInstall,
            long lastUpdate,
            string dbFolderName,
            bool isVip);

        void ReportPageLoad(string factory_guid, string pageName);

        void ReportPurchase(
            string factory_guid,
            string category,
            int amount,
            string unit,
            string channel,
            string orderNo,
            bool suc,
            string purchaseSource);

        void ReportException(string factory_guid, string exception);

        void ReportOldRecords(string factory_guid);

        void ReportHeartBeat(string factory_guid);

        void NotifyVipChanged(string factory_guid, bool Isvip);

        /// <summary>
        /// Parameters are an ordered list of tuples rather than a dictionary, so the same key may
        /// appear more than once and their order is kept.
        /// </summary>
        void ReportCustomEvent(string factory_guid, string eventName, List<(string key, object value)> eventParams);

    }
}
