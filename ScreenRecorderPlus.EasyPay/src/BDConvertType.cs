namespace ScreenRecorderPlus.EasyPay
{
    /// <summary>
    /// 百度统计渠道(竞价(sem))推荐类型
    /// </summary>
    public enum BDConvertType
    {
        /// <summary>
        /// 推荐类型-访问
        /// </summary>
        Visit = 2,

        /// <summary>
        /// 推荐类型-激活
        /// </summary>
        Active = 4,

        /// <summary>
        /// 推荐类型-下载
        /// </summary>
        Download = 6,

        /// <summary>
        /// 推荐类型-账户访问
        /// </summary>
        VIPVisit = 61,

        /// <summary>
        /// 推荐类型-下单
        /// </summary>
        Purchase = 2,

        /// <summary>
        /// 推荐类型- 账户转化
        /// </summary>
        Login = 1,

        /// <summary>
        /// 推荐类型-有效用户
        /// </summary>
        ValidUser = 51,

        /// <summary>
        /// 推荐类型-安装
        /// </summary>
        Install = 27,

        /// <summary>
        /// 推荐类型-反馈
        /// </summary>
        FeedBack = 3,

        /// <summary>
        /// 推荐类型-深度使用
        /// </summary>
        DeepUse = 10,

        // The names the client uses for the same conversions, and its NetPow conversions.
        ExeDown = Download,
        DownPurchase = Purchase,
        Start = Active,
        VIPPage = VIPVisit,
        Feedback = FeedBack,
        NetPow_Register = 25,
        NetPow_MyRoomCretaeSucness = 100,
        Netpow_DetailOrderCreated = 19,
        NetPow_Order_Detail_Buttom_Added_Shoppingcart_Succeed = 20,

    }
}
