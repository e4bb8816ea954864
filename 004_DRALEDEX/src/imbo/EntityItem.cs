/*
 * Enumerations tagging list entries by kind and messages by send or read state.
 */
namespace DRALEDEX.imbo
{
    public enum ItemType
    {
        Message = 0,
        Group = 1,
        User = 2,
        VerifyMsg = 3
    }

    public enum MSGSTATE
    {
        NONO = 0,  //默认状态   
        OVERSEND = 1,//消息发送成功
        OVERREAD = 2,//消息已经阅读
        DEL = -1
    }
}
