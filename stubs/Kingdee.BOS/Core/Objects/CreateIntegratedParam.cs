// Stand-in for the Kingdee BOS platform: what the copy of an integrated bill is made from.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Objects
{
    public class CreateIntegratedParam
    {
        public CreateIntegratedParam(Context ctx, string billId, string newFormId, List<string> fieldKeys)
        {
            Context = ctx;
            BillId = billId;
            NewFormId = newFormId;
            FieldKeys = fieldKeys;
        }

        public Context Context { get; }

        /// <summary>the form that is copied</summary>
        public string BillId { get; }

        /// <summary>the copy's form id, where it has one already</summary>
        public string NewFormId { get; }

        /// <summary>the fields that the copy keeps</summary>
        public List<string> FieldKeys { get; }
    }
}
