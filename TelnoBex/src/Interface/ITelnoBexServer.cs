/*
 * Declares the reporting calls, each keyed first by a factory_guid and returning nothing, for app
 * launches, page loads, purchases, exceptions, old records, heartbeats, VIP changes and custom
 * events.
 */
using TelnoBex.MsgModels;
using System.Collections.Generic;

namespace TelnoBex.Interface
{
    public interface ITelnoBexServer
    {

        void ReportAppLaunch(string factory_guid, string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, string dbFolderName, bool isVip);

        void ReportPageLoad(string factory_guid, string pageName);

        void ReportPurchase(string factory_guid, string category,int amount,string unit,string channel,string orderNo,bool suc,string purchaseSource);
        void ReportException(string factory_guid, string exception);

        void ReportOldRecords(string factory_guid);

        void ReportHeartBeat(string factory_guid);

        void NotifyVipChanged(string factory_guid,bool Isvip);

        /// <summary>
        /// Custom event parameters come as a list of key/value tuples, which keeps their order and
        /// allows repeated keys.
        /// </summary>
        void ReportCustomEvent(string factory_guid, string eventName, List<(string key,object value)> eventParams);
    }
}
