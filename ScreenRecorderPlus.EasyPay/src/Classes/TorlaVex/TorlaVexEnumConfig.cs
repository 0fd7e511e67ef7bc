using System.ComponentModel;

namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    /// <summary>
    /// 登录状态
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// Same members as ScreenRecorderPlus.EasyPay.Enums.LoginStatus, but a separate type with
        /// no implicit conversion.
        /// </summary>
        Loading,
        Suc,
        Fail,
        // The spellings of "not logged in" that the view models of other versions use.
        Failed = Fail,
        NoLogin = Fail,
        Faild = Fail,
        Doing = Fail,
    }
    /// <summary>
    /// TorlaVex支付渠道
    /// </summary>
    public enum PayServicesPlatform
    {
        /// <summary>
        /// 默认线上渠道
        /// </summary>
        [Description("WO")]
        Onlinedown,
        /// <summary>
        /// 360
        /// </summary>
        [Description("WQ")]
        Qihu360,
        /// <summary>
        /// 腾讯
        /// </summary>
        [Description("WT")]
        Tencent,
        /// <summary>
        /// 联想
        /// </summary>
        [Description("WL")]
        Lenovo,
        /// <summary>
        /// 金山
        /// </summary>
        [Description("WK")]
        Kingsoft,
        /// <summary>
        /// 华为
        /// </summary>
        [Description("WH")]
        Huawei,
        /// <summary>
        /// 官网
        /// </summary>
        [Description("WN")]
        Official,
        /// <summary>
        /// Put
        /// </summary>
        [Description("WLC")]
        Put,
        /// <summary>
        /// 微软应用商店
        /// </summary>
        [Description("微软应用商店")]
        MicrosoftStore,
        /// <summary>
        /// 必应SEM
        /// </summary>
        [Description("BSEM")]
        SEM,
        /// <summary>
        /// 360SEM
        /// </summary>
        [Description("360SEM")]
        QH360SEM,
        /// <summary>
        /// 联想联运渠道
        /// </summary>
        [Description("联运")]
        LenovoIntermodal,
        /// <summary>
        /// 腾讯应用宝
        /// </summary>
        [Description("TJ")]
        TJ,
        /// <summary>
        /// OPPO 应用商
        /// </summary>
        [Description("OB")]
        OB,
        /// <summary>
        /// 阿拉丁
        /// </summary>
        [Description("ALD")]
        ALD,
        /// <summary>
        /// 360联运渠道
        /// </summary>
        [Description("WQL")]
        QihuIntermodal,

        /// <summary>
        /// Members without explicit values are numbered in declaration order, so YS2345 is 16.
        /// Inserting a member earlier shifts every later value. Description holds the channel code.
        /// </summary>
        [Description("W23")]
        YS2345,

        /// <summary>
        /// BaoYing is 17, the last implicit value.
        /// </summary>
        [Description("WBY")]
        BaoYing,

        // The intermodal channels of another version.
        EvritraIntermodal,
        FenvitorIntermodal,

        // The channels of the client's builds.
        ScreenPlus,
        ScreenPlusB360,
        ScreenPlusBD,
        ScreenPlusTX,
        ScreenPlusLX,
        ScreenPlusHW,
        DTUS,
        Google,
        PlatBussiness,
        ThirdPartyPlatformH5,
        SanSunMy,
        Qhopper,
        Slowmac,
        MagnusOpus,
        TeamViewer,
        Novabench,
        Cacheman,
        iOSDataRecoveryTool,
        QH360_W,
        BD_W
    }

    /// <summary>
    /// 纯离线价格
    /// </summary>
    public enum TorlaVexPriceEnum
    {
        /// <summary>
        /// 按周
        /// </summary>
        [Description("一周")]
        week = 7,
        /// <summary>
        /// 按月
        /// </summary>
        [Description("一个月")]
        mouth = 1,
        /// <summary>
        /// 按季度
        /// </summary>
        [Description("三个月")]
        quarter = 3,
        /// <summary>
        /// 按半年
        /// </summary>
        [Description("六个月")]
        quarters = 6,
        /// <summary>
        /// 按年
        /// </summary>
        [Description("一年")]
        year = 12,
        /// <summary>
        /// 按两年
        /// </summary>
        [Description("两年")]
        years = 24,
        /// <summary>
        /// 永久
        /// </summary>
        [Description("永久")]
        perpetual = 13,
    }
    /// <summary>
    /// 特权状态
    /// </summary>
    public enum PrivilegeStatus
    {
        /// <summary>
        /// Same members as ScreenRecorderPlus.EasyPay.PrivilegeStatus, but a different type.
        /// </summary>
        Loading,
        Suc,
        Fail,
    }
}
