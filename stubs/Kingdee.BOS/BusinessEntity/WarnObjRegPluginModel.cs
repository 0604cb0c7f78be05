// Stand-in for the Kingdee BOS platform: a plug-in registered for a warn object.
namespace Kingdee.BOS.BusinessEntity.Warn.WarnObject
{
    public class WarnObjRegPluginModel
    {
        public int Id { get; set; }

        public int Seq { get; set; }

        public string PluginName { get; set; }

        public string IsEnable { get; set; }

        public string Type { get; set; }

        public string WarnObject { get; set; }

        public string Description { get; set; }
    }
}
