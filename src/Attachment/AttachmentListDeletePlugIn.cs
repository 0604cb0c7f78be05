/*
 * After the delete transaction ends, this sends a delete request to the file server for each
 * deleted attachment that has a FileId. Each request carries a JSON web token holding the fileId
 * and the DBId. OnPreparePropertys adds FFileId so that the value is loaded for every deleted row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Serialization;
using Kingdee.BOS.Http;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.ServicePlugIn.Attachment
{
    /// <summary>
    /// 附件管理删除操作服务端插件
    /// </summary>
    [Description("附件管理删除操作服务端插件")]
    public class AttachmentListDeletePlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn
    {
        /// <summary>
        /// This field is overwritten for each entity, so after the loop it holds the last FileId
        /// read.
        /// </summary>
        string _fileid = string.Empty;

        /// <summary>
        /// 预置字段操作字段集合
        /// </summary>
        /// <param name="e"></param>
        public override void OnPreparePropertys(PreparePropertysEventArgs e)
        {
            // Without this field key, the FileId property read in EndOperationTransaction would
            // not be part of the loaded data.
            e.FieldKeys.Add("FFileId");
        }

        /// <summary>
        /// 业务数据已提交，且事物结束之后，立即执行该方法。
        /// 备注：这是删除之前最后一刻获得删除行的FileID 保存FileID 在删除提交以后清除文件服务器的记录
        /// 不要在删除的时候清楚 这样可能会导致上述操作没有运行
        /// </summary>
        /// <param name="e">取操作结果数据包以及原始数据数据包</param>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {
            foreach (var dataEntity in e.DataEntitys)
            {
                _fileid = Convert.ToString(dataEntity["FileId"]);
                // Convert.ToString turns a null value into an empty string, so rows without a file
                // id send no request.
                if (!string.IsNullOrWhiteSpace(_fileid))
                {
                    var _bds = new BusinessDataService();
                    var fileServerUrl = _bds.GetFileServerUrl(this.Context);
                    var p = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    p["fileId"] = _fileid;
                    p["dbId"] = Context.DBId;
                    // The token holds exactly two entries, fileId and dbId, and is placed in the
                    // tk query parameter.
                    var tk = PathUtils.EncodeJsonWebToken(p);
                    // The file server URL is joined directly to the handler path, followed by
                    // method=Delete and the token.
                    var url = string.Format("{0}FileServiceHandler.ashx?method=Delete&tk={1}", fileServerUrl, tk);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    headers["Accept-Encoding"] = "gzip";
                    // The returned task is not awaited, so the loop moves on without waiting for
                    // the server's response.
                    HttpUtil.PostAsync(url, headers, "");
                }
            }
            base.EndOperationTransaction(e);
        }
    }
}
