/*
 * Runs inside the operation transaction to copy each configured bill into an integrated bill and
 * store the resulting form id back on the row. For every row with a bill id, the field keys to
 * copy come from its field entry rows. When that entry is empty, they come instead from a
 * collector class loaded by reflection from the DefaultPlugin text. Both paths build a
 * CreateIntegratedParam and call CopyAndSaveIntegratedBill, whose returned id is written to
 * NewFormId, and all rows are then saved in one call. OnPreparePropertys lists the properties
 * these reads need loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;


using Kingdee.BOS.Contracts;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Orm.DataEntity;

using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Util;
using System.Reflection;

namespace Kingdee.BOS.App.ServicePlugIn.Organization
{
    [Description("启用集成单据、自动复制存档集成单据"), HotUpdate]
    public class StartIntegrateBillStartServicePlugin : AbstractOperationServicePlugIn
    {
        public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
            // Each row's NewFormId is set and saved here, before the base handler runs.
            this.StartIntegrateBill(e.DataEntitys);
            base.BeginOperationTransaction(e);
        }

        /// <summary>
        /// 根据程序集找出对应的对象
        /// </summary>
        /// <param name="fieldDefaultPlugin"></param>
        /// <returns></returns>
        private IIntegrationDefaultFieldCollector GetCollector(string fieldDefaultPlugin)
        {
            // A blank setting means no collector; the caller then copies with an empty field key
            // list.
            if (string.IsNullOrWhiteSpace(fieldDefaultPlugin))
            {
                return null;
            }
            // 找到需要处理的程序集
            Assembly assembly = Assembly.GetCallingAssembly();
            // The plugin DLL is looked for in the directory of the calling assembly; the Uri's
            // LocalPath turns that location into a plain file-system path.
            Uri uri = new Uri(System.IO.Path.GetDirectoryName(assembly.Location));
            DirectoryInfo inf = new DirectoryInfo(uri.LocalPath);
            string dirPath = inf.FullName;
            // 处理字段，找到需要处理的类名和，集合
            String[] classInfos = fieldDefaultPlugin.Split(',');
            string plugAssemblyPath = string.Empty;
            // The setting is read as class name, then assembly name: for "Ns.Collector, MyPlugin"
            // the class is Ns.Collector and the file is <dir>\MyPlugin.dll. With no comma the
            // assembly path stays an empty string.
            if (classInfos.Length > 1)
            {
                plugAssemblyPath = dirPath + "\\" + classInfos[1].Trim() + ".dll";
            }
            // 根据程序集反射对应的类
            Assembly pluginAssemlby = AssemblyUtils.LoadAssembly(plugAssemblyPath, false);
            Type objType = null;
            if (pluginAssemlby != null)
            {
                // GetType needs the full type name, namespace included, exactly as written before
                // the comma (after trimming).
                objType = pluginAssemlby.GetType(classInfos[0].Trim());
            }
            // A missing assembly or type yields null here; a loaded type that does not implement
            // IIntegrationDefaultFieldCollector also yields null through the 'as' cast.
            if (objType == null)
            {
                return null;
            }
            // 根据类的类型，创建对应的对象
            return Activator.CreateInstance(objType) as IIntegrationDefaultFieldCollector;
        }


        /// <summary>
        /// 根据集成单据，创建对应的单据的默认内容
        /// </summary>
        /// <param name="dataEntitys"></param>
        private void StartIntegrateBill(DynamicObject[] dataEntitys)
        {
            IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
            foreach (DynamicObject data in dataEntitys)
            {
                // Rows without a bill id are not copied but are still passed to the final save.
                if (data["Bill_Id"] == null)
                {
                    continue;
                }
                List<string> keyCollect = new List<string>();

                DynamicObjectCollection fields = data["BAS_StartIntegrateFields"] as DynamicObjectCollection;
                // 这个是给早期的代码使用，全部使用默认的字段进行复制和处理，如果第一次使用默认的程序，那么界面上不会生成任何内容，则不能进行复制处理
                if (fields == null || fields.Count == 0)
                {
                    // Empty field entry: the key list comes from the DefaultPlugin collector, and
                    // with no DefaultPlugin the row is left uncopied and its NewFormId unchanged.
                    string defaultPlugin = data["DefaultPlugin"] as string;
                    if (!string.IsNullOrWhiteSpace(defaultPlugin))
                    {
                        string billId = data["Bill_Id"].ToString();
                        string newFormId = data["NewFormId"] as string;
                        IIntegrationDefaultFieldCollector collector = this.GetCollector(defaultPlugin);
                        if (collector != null)
                        {
                            // The collector is asked for the field keys belonging to this bill's
                            // form id.
                            keyCollect = collector.GetFieldListByFormID(this.Context, billId);
                        }
                        else
                        {
                            // Without a collector the copy still runs, with an empty key list.
                            keyCollect = new List<string>();
                        }
                        CreateIntegratedParam param = new CreateIntegratedParam(
                                this.Context,
                                billId,
                                newFormId,
                                keyCollect);
                        // The row's current NewFormId, which may be null, goes into the parameter;
                        // the id returned by the service replaces it on the row.
                        newFormId = service.CopyAndSaveIntegratedBill(param);
                        data["NewFormId"] = newFormId;
                    }

                }
                else
                {
                    foreach (DynamicObject item in fields)
                    {
                        // Each entry row contributes its FieldKey in entry order.
                        keyCollect.Add(item["FieldKey"] as string);
                    }
                    string newFormId = data["NewFormId"] as string;
                    string billId = data["Bill_Id"].ToString();
                    CreateIntegratedParam param = new CreateIntegratedParam(
                            this.Context,
                            billId,
                            newFormId,
                            keyCollect);

                    newFormId = service.CopyAndSaveIntegratedBill(param);
                    data["NewFormId"] = newFormId;
                }

            }
            ISaveService saveService = ServiceHelper.GetService<ISaveService>();
            // All entities are saved together after the loop, which persists the NewFormId values
            // written above.
            saveService.Save(this.Context, dataEntitys);

        }
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // Asks for the bill, field entry, field key, new form id and default plugin properties
            // to be loaded, since StartIntegrateBill reads them from the data entities.
            e.FieldKeys.Add("FBill");
            e.FieldKeys.Add("FEntity");
            e.FieldKeys.Add("FIsStart");
            e.FieldKeys.Add("FFieldKey");
            e.FieldKeys.Add("FNewFormId");
            e.FieldKeys.Add("FDefaultPlugin");
            base.OnPreparePropertys(e);

        }
    }
}
