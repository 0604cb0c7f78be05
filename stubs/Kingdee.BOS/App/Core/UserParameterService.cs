// Stand-in for the Kingdee BOS platform: the user's parameters of a form.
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
    }
}
