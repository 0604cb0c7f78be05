// Stand-in for the Kingdee BOS platform: the event before the save operation writes its data entities.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class BeforeDoSaveExecuteEventArgs
    {
        public BeforeDoSaveExecuteEventArgs(DynamicObject[] dataEntities)
        {
            DataEntities = dataEntities;
        }

        public DynamicObject[] DataEntities { get; }
    }
}
