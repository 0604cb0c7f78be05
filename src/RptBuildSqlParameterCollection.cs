using System.Collections.Generic;
using Kingdee.BOS;

namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// 构造SQL关联参数信息
    /// </summary>
    public class RptBuildSqlParameterCollection : Dictionary<string, object>
    {
        /// <summary>
        /// 设置关联参数值
        /// </summary>
        /// <param name="parameterName">参数名</param>
        /// <param name="val">参数值</param>
        public void SetParameterValue(string parameterName, object val)
        {
            // The indexer adds the name or overwrites it, so a second call with the same name
            // replaces the earlier value.
            this[parameterName] = val;
        }

        /// <summary>
        /// 获取关联参数值
        /// </summary>
        /// <typeparam name="T">值类型</typeparam>
        /// <param name="parameterName">关联参数名</param>
        /// <returns></returns>
        public T GetValue<T>(string parameterName)
        {
            // A missing name throws KeyNotFoundException, and a stored value whose type does not
            // match T fails the cast.
            return (T)this[parameterName];
        }
    }
}
