// Stand-in for the Kingdee BOS platform: the password policy's default and the log.
using System;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Log;

namespace Kingdee.BOS.Contracts
{
    public interface IPasswordPolicyService
    {
        string GetPolicyDefaultPwd(Context ctx);
    }

    public interface ILogService
    {
        void WriteLog(Context ctx, LogObject log);
    }
}

namespace Kingdee.BOS.App.Core
{
    public class LogService : ILogService
    {
        /// <summary>the operation log is written to standard error</summary>
        public void WriteLog(Context ctx, LogObject log)
        {
            Console.Error.WriteLine("LogService.WriteLog object={0} operation={1} description={2}", log.ObjectTypeId, log.OperateName, log.Description);
        }
    }
}
