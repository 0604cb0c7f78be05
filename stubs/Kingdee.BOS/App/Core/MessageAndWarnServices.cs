// Stand-in for the Kingdee BOS platform: the message setting, time, data center and metadata conversion services.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.MessageSet;
using Kingdee.BOS.Core.MessageCenter.Messageset;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.Core
{
    /// <summary>message settings and their execution results in the database; sending ends outside (standard error)</summary>
    public class MessageSetService : IMessageSetService
    {
        public MessageSetModel GetMsgSetModel(Context ctx, string msgSetId)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@id", DbType.String, msgSetId) };
            DataRow row = DBUtils.ExecuteDataSet(ctx, "SELECT FID, FLEVEL, FMSGRECEIVERID, FISSENDCENTERMSG, FISSENDMOBILEMSG, FISSENDMAILMSG, FISSENDLIGHTAPPMSG FROM T_BAS_MSGSETTING WHERE FID=@id", parameters).Tables[0].Rows[0];
            return new MessageSetModel
            {
                Id = Convert.ToString(row["FID"]),
                Level = Convert.ToString(row["FLEVEL"]),
                MsgReceiverId = Convert.ToString(row["FMSGRECEIVERID"]),
                IsSendCenterMsg = Convert.ToString(row["FISSENDCENTERMSG"]) == "1",
                IsSendMobileMsg = Convert.ToString(row["FISSENDMOBILEMSG"]) == "1",
                IsSendMailMsg = Convert.ToString(row["FISSENDMAILMSG"]) == "1",
                IsSendLightAppMsg = Convert.ToString(row["FISSENDLIGHTAPPMSG"]) == "1",
                ReceiverIds = UserIds(ctx, "SELECT FUSERID FROM T_BAS_MSGSETTINGRECEIVER WHERE FID=@id", msgSetId)
            };
        }

        public void SendAdMessage(Context ctx, MessageSetModel model)
        {
            Console.Error.WriteLine("MessageSetService.SendAdMessage msgSetId={0} receivers={1}", model.Id, string.Join(",", model.ReceiverIds));
        }

        public void SetMsgCenterScheduleStatus(Context ctx, string status)
        {
            Console.Error.WriteLine("MessageSetService.SetMsgCenterScheduleStatus status={0}", status);
        }

        /// <summary>the users of a receiver group</summary>
        public List<long> GetReceiverUserIdById(Context ctx, string receiverId)
        {
            return UserIds(ctx, "SELECT FUSERID FROM T_BAS_MSGRECEIVERUSER WHERE FRECEIVERID=@id", receiverId);
        }

        public void DeleteExecution(Context ctx, string msgSetId)
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_MSGSETEXECUTERESULT WHERE FMSGSETID=@id", new List<SqlParam> { new SqlParam("@id", DbType.String, msgSetId) });
        }

        /// <summary>a row for each receiver, with the result's values</summary>
        public void RecordMsgSetExecuteResult(Context ctx, MsgSetExecuteResult result)
        {
            foreach (MsgSetExecuteRstDetail detail in result.ExecuteResultDetail)
            {
                DBUtils.Execute(ctx, "INSERT INTO T_BAS_MSGSETEXECUTERESULT (FMSGSETID, FEXECUTESTATUS, FEXECUTOR, FMSGLEVEL, FRECEIVERID, FMESSAGECHANNEL, FSENDERID, FDESCRIPTION, FSENDSTATUS) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    new object[] { result.MsgSetId, result.ExecuteStatus, result.Executor, result.MsgLevel, detail.ReceiverId, detail.MessageChannel, detail.SenderId, detail.Description, detail.SendStatus }
                        .Select((value, i) => new SqlParam("@p" + i, DbType.Object, value)).ToList());
            }
        }

        private static List<long> UserIds(Context ctx, string sql, string id)
        {
            return DBUtils.ExecuteDataSet(ctx, sql, new List<SqlParam> { new SqlParam("@id", DbType.String, id) }).Tables[0].Rows
                .Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToList();
        }
    }

    public class TimeService : ITimeService
    {
        public DateTime GetSystemDateTime(Context ctx)
        {
            return Convert.ToDateTime(DBUtils.ExecuteDataSet(ctx, "SELECT datetime('now', 'localtime')").Tables[0].Rows[0][0]);
        }

        /// <summary>the time zones of T_BAS_TIMEZONE</summary>
        public List<KDTimeZone> GetTimeZones(Context ctx)
        {
            List<KDTimeZone> zones = new List<KDTimeZone>();
            foreach (DataRow row in DBUtils.ExecuteDataSet(ctx, "SELECT FID, FNUMBER, FSTANDARDNAME FROM T_BAS_TIMEZONE ORDER BY FID").Tables[0].Rows)
            {
                zones.Add(new KDTimeZone { Id = Convert.ToInt64(row[0]), Number = Convert.ToString(row[1]), StandardName = Convert.ToString(row[2]) });
            }
            return zones;
        }
    }

    /// <summary>the data center works as the developer that the host names (the input's context.isv)</summary>
    public class DCNewService : IDCNewService
    {
        internal static string CurrentIsvName { get; set; }

        public ISV GetCurrentISV()
        {
            return new ISV { Name = CurrentIsvName };
        }
    }

    public class ConvertService
    {
        /// <summary>whether the package is one of the developer's (T_META_OBJECTTYPE)</summary>
        public bool IsSameIsv(Context ctx, ISV isv, string packageId)
        {
            List<SqlParam> parameters = new List<SqlParam> { new SqlParam("@package", DbType.String, packageId), new SqlParam("@isv", DbType.String, isv.Name) };
            return Convert.ToInt32(DBUtils.ExecuteDataSet(ctx, "SELECT COUNT(*) FROM T_META_OBJECTTYPE WHERE FPACKAGEID=@package AND FSUPPLIERNAME=@isv", parameters).Tables[0].Rows[0][0]) > 0;
        }
    }
}
