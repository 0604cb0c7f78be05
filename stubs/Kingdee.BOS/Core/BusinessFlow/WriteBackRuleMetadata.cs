// Stand-in for the Kingdee BOS platform: the metadata of a write-back rule (反写规则, model type 780).
namespace Kingdee.BOS.Core.BusinessFlow
{
    public class WriteBackRuleMetadata
    {
        public WriteBackRuleMetadata(WriteBackRuleElement rule)
        {
            Rule = rule;
        }

        public WriteBackRuleElement Rule { get; }
    }

    public class WriteBackRuleElement
    {
        /// <summary>the formula of the value written back, over the target bill's fields</summary>
        public string Formula { get; set; }
    }
}
