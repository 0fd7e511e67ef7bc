using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EasyPipes;
using NetPowAnalysis;
using NetPowAnalysis.MsgModels;

namespace NetPowAnalysisUnite
{
    /// <summary>
    /// The client's analytics: each report goes to the TelnoBex service through an EasyPipes proxy for
    /// ITelnoBexServer. Reports are sent one after another on a background task, so the caller neither
    /// waits for the service nor sees its errors; a report that the service does not take is dropped.
    /// </summary>
    public static class NetPowAnalysisManager
    {
        private static readonly Dictionary<string, string> userInfo = new Dictionary<string, string>();
        private static string factoryGuid = "";
        private static Task sending = Task.CompletedTask;

        /// <summary>
        /// The factory id that the later reports carry is the MD5 of the package name. The last argument
        /// has no place in the service's contract.
        /// </summary>
        public static void ReportAppLaunch(string appName, string appVersion, DataServicesPlatform channel, long firstInstall, long lastUpdate, string dbFolderName, bool isVip, bool reportLaunch)
        {
            factoryGuid = Md5(appName);
            Send(s => s.ReportAppLaunch(factoryGuid, appName, appVersion, channel.ToString(), firstInstall, lastUpdate, dbFolderName, isVip));
        }

        /// <summary>The pairs go with every custom event sent after this.</summary>
        public static void AddUserInfoKeyValue(string key, string value)
        {
            lock (userInfo)
            {
                userInfo[key] = value;
            }
        }

        /// <summary>An exception that no one catches is reported, with the tracking id and the app label.</summary>
        public static void RegisterThrowExceptionToGA(string trackingId, string appLabel)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                Send(s => s.ReportException(factoryGuid, $"{appLabel} {trackingId}: {e.ExceptionObject}")).Wait(2000);
        }

        public static void ReportCustomEvent(string eventName, List<KeyValuePair<string, object>> eventParams)
        {
            var pairs = eventParams.Select(p => (p.Key, p.Value)).ToList();
            lock (userInfo)
            {
                pairs.AddRange(userInfo.Select(p => (p.Key, (object)p.Value)));
            }
            Send(s => s.ReportCustomEvent(factoryGuid, eventName, pairs));
        }

        public static void ReportPurchase(PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource)
        {
            Send(s => s.ReportPurchase(factoryGuid, category.ToString(), amount, unit, channel, orderNo, suc, purchaseSource));
        }

        public static void NotifyVipChanged(bool isVip)
        {
            Send(s => s.NotifyVipChanged(factoryGuid, isVip));
        }

        public static void ReportSatisfactionSurvey(string satisfied, string product)
        {
            ReportCustomEvent("satisfaction_survey", new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("satisfied", satisfied),
                new KeyValuePair<string, object>("product", product),
            });
        }

        private static Task Send(Action<ITelnoBexServer> call)
        {
            lock (userInfo)
            {
                return sending = sending.ContinueWith(_ =>
                {
                    try
                    {
                        call(new Client(TelnoBexPipe.Name).GetServiceProxy<ITelnoBexServer>());
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("TelnoBex report dropped: " + e.Message);
                    }
                }, TaskScheduler.Default);
            }
        }

        private static string Md5(string text)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("x2")));
        }
    }
}
