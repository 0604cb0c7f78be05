// Stand-in for the Kingdee BOS platform: the user's parameters of a form.
using System;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core
{
    public class UserParameterService : IUserParameterService
    {
        /// <summary>the stand-in keeps no filter schemes of users: there is none to open with</summary>
        public string GetNextEntrySchemeId(Context ctx, string formId)
        {
            return null;
        }

        /// <summary>the user parameters live in the platform: the stand-in reports the call</summary>
        public void Save(Context ctx, string key, long userId, string value, string description, bool isGlobal)
        {
            Console.Error.WriteLine("UserParameterService.Save key={0} userId={1} value={2}", key, userId, value);
        }
    }
}
