/*
 * Pairs a topic name with a client ID, recording one subscription.
 */
namespace Elnonex.AutoPrint.Veltevik.Core.Entitys
{
    /// <summary>
    /// 客户端订阅主题的记录
    /// </summary>
    public class T_Topic_SubStatusRecords
    {
        public string TopicName { get; set; }

        public string ClientID { get; set; }
    }
}
