// Stand-in for the Kingdee BOS platform: multilingual texts; a text is returned as written, formatted with its arguments.
namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BOS,
        KDS,
        SYS
    }

    public static class ResManager
    {
        public static string LoadKDString(string text, string resourceId, SubSystemType subSystem, params object[] args)
        {
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
