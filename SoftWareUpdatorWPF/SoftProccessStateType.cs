/*
 * Four update message states with fixed uint values: 1, 2, 3 and 255.
 */
namespace SoftWareUpdatorWPF
{
    /// <summary>
    /// 升级消息类型，与 EnumSoftUpdateMessageType 的值一致
    /// </summary>
    public enum SoftProccessStateType : uint
    {
        SOFT_UPDATE_MESSAGE_BEGIN = 1,
        SOFT_UPDATE_MESSAGE_ONGOING = 2,
        SOFT_UPDATE_MESSAGE_COMPELETE = 3,
        SOFT_UPDATE_MESSAGE_ERROR = 255
    }
}
