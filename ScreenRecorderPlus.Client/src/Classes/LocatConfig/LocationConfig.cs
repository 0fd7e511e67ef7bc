/*
 * Returns a fixed pricing tag of 1 from GetDifferentExePriceBuess; no input or state changes the
 * value.
 */
namespace ScreenRecorderPlus.Client.Classes.LocatConfig
{
  public class  LocationConfig
    {
        /// <summary>
        /// 获取系统定价金额（可定制化修改）
        /// </summary>
        /// <returns></returns>
        public static int GetDifferentExePriceBuess()
        {
            var indexTag = 1;
            return indexTag;

        }
    }
}
