/*
 * Refreshes the signed-in user's membership and usage quotas from a remote login endpoint, and
 * reports a completed purchase when the refreshed data shows one. CheckLenvoTorlaVexBuyState
 * snapshots the expiry time and function quotas held in PaymentConfig.NPUser, then posts a signed
 * request. It overwrites NPUser and EasyPayHelper.IsVip with the reply and saves the new
 * credentials to a temp file. For members it compares expiry times; for other users it asks
 * UserNumberChange whether any quota rose. Every failure is swallowed, so callers see no result
 * beyond the changed shared state.
 */
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.LySDK;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using System;
using System.Collections.Generic;
using System.IO;

namespace ScreenRecorderPlus.EasyPay
{
  public static partial class EasyPayHelper
  {
    public static void CheckLenvoTorlaVexBuyState(
      TorlaVexVipProductItemViewModel SelectedProduct,
      bool auto = false)
    {
      try
      {
        if (PaymentConfig.NPUser == null)
          return;
        try
        {
          if (string.IsNullOrEmpty(LyUserInfo.Instance.EvritraID))
            return;
          // Old values are captured before NPUser is overwritten, so the later comparisons measure
          // what this refresh changed.
          string timeExpire = PaymentConfig.NPUser.timeExpire;
          Dictionary<string, string>[] functions = PaymentConfig.NPUser.functions;
          // A GUID without dashes is exactly 32 hex characters, so the nonce is the whole GUID; it
          // and the timestamp feed the signature below.
          GetThirdPartyLoginInfoParameters parameters = new GetThirdPartyLoginInfoParameters()
          {
            openId = LyUserInfo.Instance.EvritraID,
            loginPlatform = "LX",
            platformType = "windows",
            packageName = PaymentConfig.PACKAGE_NAME,
            noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32),
            timestamp = Utils.GetTimeStamp()
          };
          parameters.sign = Utils.GetSign(parameters.noncestr, parameters.timestamp, PaymentConfig.KEY);
          parameters.head = new Head()
          {
            flavorName = "windows",
            packagename = PaymentConfig.PACKAGE_NAME,
            versioncode = PaymentConfig.Lantanex_AUTH_PackageVersionCode
          };
          string templatePost = JsonConvert.SerializeObject((object) parameters);
          object data = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.TORLAVEXLOGINURL, templatePost, "application/json")).data;
          // A string payload becomes null, so the dynamic reads below throw and the catch ends the
          // call with NPUser unchanged.
          data = data is string ? (object) null : (object) JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(data.ToString());
          if (PaymentConfig.NPUser == null)
            PaymentConfig.NPUser = new TorlaVexUser();
          PaymentConfig.NPUser.realUserId = ((dynamic) data).userId;
          PaymentConfig.NPUser.fakeUserId = ((dynamic) data).userId;
          PaymentConfig.NPUser.accessToken = ((dynamic) data).accessToken;
          PaymentConfig.NPUser.isVip = ((dynamic) data).isR;
          PaymentConfig.NPUser.timeExpire = ((dynamic) data).timeExpire;
          EasyPayHelper.IsVip = PaymentConfig.NPUser.isVip;
          if (((dynamic) data).functions != null)
            PaymentConfig.NPUser.functions = (Dictionary<string, string>[]) ((dynamic) data).functions;
          Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
          dictionary3.Add("fakeUserId", PaymentConfig.NPUser.fakeUserId);
          dictionary3.Add("accessToken", PaymentConfig.NPUser.accessToken);
          // Only the user id and access token are kept, written as JSON into the system temp
          // folder.
          File.WriteAllText(Path.Combine(Path.GetTempPath(), "recorderLoginInfo.xml"), JsonConvert.SerializeObject((object) dictionary3));
          if (((dynamic) data).isR)
          {
            string timeExpire1 = PaymentConfig.NPUser.timeExpire;
            // Expiry times are compared as strings with CompareTo, not parsed as dates; only an
            // expiry later than the snapshot counts as a new purchase.
            if (!string.IsNullOrEmpty(timeExpire1) && timeExpire1.CompareTo(timeExpire) > 0)
            {
              _ = SelectedProduct.ThisProduct.price;
              EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-购买成功");
              EasyPayHelper.SendBDSemDelegate?.Invoke(BDConvertType.DeepUse, PaymentConfig.OrderNumber);
            }
            EasyPayHelper.IsVip = true;
          }
          else
          {
            // Non-members trigger a report only for one-time products.
            if (!SelectedProduct.IsByOnce)
              return;
            Dictionary<string, string>[] funtionNames = PaymentConfig.NPUser.functions;
            if (!EasyPayHelper.UserNumberChange(functions, funtionNames) || EasyPayHelper.CannotSendPurchase)
              return;
            // Set before reporting so later calls in this process skip the report; nothing in this
            // method resets it.
            EasyPayHelper.CannotSendPurchase = true;
            // Converts the yuan price to fen, truncated toward zero: 12.5 gives 1250.
            int totalFee = (int) ((double) SelectedProduct.ThisProduct.price * 100.0);
            EasyPayHelper.ReportPurchase?.Invoke(SelectedProduct.ThisProduct.buyCount, totalFee, "CNY", PaymentConfig.SelectedPayment, PaymentConfig.OrderNumber, true, true);
            EasyPayHelper.SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-购买成功");
            EasyPayHelper.SendBDSemDelegate?.Invoke(BDConvertType.DeepUse, PaymentConfig.OrderNumber);
          }
        }
        catch (Exception ex)
        {
        }
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Returns true when some new entry matches an old one on functionId and purchasingType and has
    /// a larger integer useNumber, for example old "2" and new "3". A new entry with an empty
    /// purchasingType never matches. A missing key or a non-numeric count throws, and the method
    /// returns false.
    /// </summary>
    public static bool UserNumberChange(
      Dictionary<string, string>[] oldFunctions,
      Dictionary<string, string>[] newFunctions)
    {
      try
      {
        bool flag = false;
        if (oldFunctions != null)
        {
          if (newFunctions != null)
          {
            foreach (Dictionary<string, string> newFunction in newFunctions)
            {
              string currentFunId = newFunction["functionId"];
              string newNum = newFunction["useNumber"];
              string curPushType = newFunction["purchasingType"];
              foreach (Dictionary<string, string> oldFunction in oldFunctions)
              {
                string oldNum = oldFunction["useNumber"];
                string id = oldFunction["functionId"];
                string pushType = oldFunction["purchasingType"];
                if (!string.IsNullOrEmpty(curPushType) && !string.IsNullOrEmpty(curPushType) && currentFunId.Equals(id) && curPushType.Equals(pushType) && int.Parse(newNum) > int.Parse(oldNum))
                  flag = true;
              }
            }
          }
          return flag;
        }
        // With no old snapshot, any new function with a positive useNumber counts as a change;
        // with no new list either, the result is false.
        if (newFunctions != null)
        {
          foreach (Dictionary<string, string> newFunction in newFunctions)
          {
            string str = newFunction["functionId"];
            if (int.Parse(newFunction["useNumber"]) > 0)
              flag = true;
          }
        }
        return flag;
      }
      catch (Exception ex)
      {
        return false;
      }
    }
  }
}
