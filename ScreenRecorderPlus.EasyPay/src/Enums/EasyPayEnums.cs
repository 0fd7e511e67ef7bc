namespace ScreenRecorderPlus.EasyPay.Enums
{
    /// <summary>
    /// 支付功能的枚举类
    /// </summary>
    public class EasyPayEnums
    {

    }
}
