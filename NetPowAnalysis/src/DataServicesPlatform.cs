namespace NetPowAnalysisUnite
{
    /// <summary>
    /// The channel a launch is reported under. The client parses it from the PayServicesPlatform name, so
    /// every member of that enum has a member of the same name here.
    /// </summary>
    public enum DataServicesPlatform
    {
        Onlinedown,
        Qihu360,
        Tencent,
        Lenovo,
        Kingsoft,
        Huawei,
        Official,
        Put,
        MicrosoftStore,
        SEM,
        QH360SEM,
        LenovoIntermodal,
        TJ,
        OB,
        ALD,
        QihuIntermodal,
        YS2345,
        BaoYing,
        BD_W,
        Cacheman,
        DTUS,
        Default,
        Empty,
        EvritraIntermodal,
        FenvitorIntermodal,
        Google,
        MagnusOpus,
        None2,
        Novabench,
        PlatBussiness,
        QH360_W,
        Qhopper,
        SanSunMy,
        ScreenPlus,
        ScreenPlusB360,
        ScreenPlusBD,
        ScreenPlusHW,
        ScreenPlusLX,
        ScreenPlusTX,
        Slowmac,
        TeamViewer,
        ThirdPartyPlatformH5,
        iOSDataRecoveryTool,
    }
}
