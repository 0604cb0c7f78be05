// Stand-in for the Kingdee BOS platform: message settings, their execution results and the message service contract.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.MessageCenter
{
    public enum MessageCenterChannel
    {
        MESSAGECENTER = 1,
        MOBILE = 2,
        EMAIL = 3,
        LIGHTAPP = 4
    }
}

namespace Kingdee.BOS.Core.MessageCenter.Messageset
{
    /// <summary>a message setting: its level, channels and receivers</summary>
    public class MessageSetModel
    {
        public string Id { get; set; }

        public string Level { get; set; }

        public List<long> ReceiverIds { get; set; }

        public string MsgReceiverId { get; set; }

        public bool IsSendCenterMsg { get; set; }

        public bool IsSendMobileMsg { get; set; }

        public bool IsSendMailMsg { get; set; }

        public bool IsSendLightAppMsg { get; set; }
    }

    public class MsgSetExecuteResult
    {
        public string MsgSetId { get; set; }

        public string ObjectTypeId { get; set; }

        public string ExecuteStatus { get; set; }

        public DateTime ExecuteTime { get; set; }

        public int Executor { get; set; }

        public string MsgLevel { get; set; }

        public List<MsgSetExecuteRstDetail> ExecuteResultDetail { get; set; }
    }

    public class MsgSetExecuteRstDetail
    {
        public string MessageChannel { get; set; }

        public int ReceiverId { get; set; }

        public DateTime ReceiveTime { get; set; }

        public int SenderId { get; set; }

        public string Description { get; set; }

        public string SendStatus { get; set; }
    }
}

namespace Kingdee.BOS.Contracts.MessageSet
{
    using Kingdee.BOS.Core.MessageCenter.Messageset;

    public interface IMessageSetService
    {
        MessageSetModel GetMsgSetModel(Context ctx, string msgSetId);

        void SendAdMessage(Context ctx, MessageSetModel model);

        void SetMsgCenterScheduleStatus(Context ctx, string status);

        List<long> GetReceiverUserIdById(Context ctx, string receiverId);

        void DeleteExecution(Context ctx, string msgSetId);

        void RecordMsgSetExecuteResult(Context ctx, MsgSetExecuteResult result);
    }
}
