// Stand-in for the Kingdee BOS platform: the user's parameters of a form.
namespace Kingdee.BOS.Contracts
{
    public interface IUserParameterService
    {
        /// <summary>the filter scheme that the user chose to open the form with next time</summary>
        string GetNextEntrySchemeId(Context ctx, string formId);

        /// <summary>the value of one parameter of a user's parameter form, null where it is not set</summary>
        object GetParamter(Context ctx, long userId, string formId, string key);

        void Save(Context ctx, string key, long userId, string value, string description, bool isGlobal);
    }
}
