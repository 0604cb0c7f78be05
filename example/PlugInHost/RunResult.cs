/*
 * RunResult gathers what one job gave back (the operation result, the host's calls into the
 * plug-in, the lines the platform wrote, an optional report header and rows, and the named show
 * tables) and turns it into printable text. Program writes Text to standard output and turns
 * IsSuccess into exit code 0 or 1.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Validation;

namespace PlugInHost
{
    /// <summary>what one job gave back, and its printed form</summary>
    public class RunResult
    {
        /// <summary>
        /// Every list and the result start out empty and never null, so Text can loop over them
        /// without checks. ReportHeader and ReportRows stay null until they are set, and Text then
        /// leaves out their sections.
        /// </summary>
        public RunResult()
        {
            Result = new OperationResult();
            Events = new List<string>();
            PlatformCalls = new List<string>();
            Shows = new List<KeyValuePair<string, DataTable>>();
        }

        /// <summary>validation errors, messages, and whether the job went through</summary>
        public OperationResult Result { get; }

        public bool IsSuccess
        {
            get { return Result.IsSuccess; }
        }

        /// <summary>the calls that the host made into the plug-in, in order</summary>
        public List<string> Events { get; }

        /// <summary>the lines that the platform's stand-in wrote to standard error during the job</summary>
        public List<string> PlatformCalls { get; }

        public ReportHeader ReportHeader { get; set; }

        public DataTable ReportRows { get; set; }

        /// <summary>the rows of each of the input's show queries, after the job</summary>
        public List<KeyValuePair<string, DataTable>> Shows { get; }

        /// <summary>
        /// The index follows the order in which shows were added to Shows. An index out of range
        /// throws, as the List indexer does.
        /// </summary>
        public DataTable Show(int index)
        {
            return Shows[index].Value;
        }

        public string Text
        {
            get
            {
                // The sections always come in this order: events, validation errors, messages,
                // operate results, function result, platform lines, headers, report rows, shows,
                // and a last line saying done or failed.
                StringBuilder text = new StringBuilder();
                text.AppendLine("events: " + string.Join(", ", Events));
                foreach (ValidationErrorInfo error in Result.ValidationErrors)
                {
                    text.AppendLine(string.Format("error: [{0}] {1} {2} (field {3}, entity {4})", error.Level, error.Title, error.Message, error.DisplayToFieldKey, error.BillPKID));
                }
                Result.Messages.ForEach(m => text.AppendLine("message: " + m));
                // Line breaks in ExtraMessage become " / " so that each result stays on one
                // printed line. A null ExtraMessage prints as empty.
                Result.OperateResult.ForEach(r => text.AppendLine(string.Format("result: [{0}] {1} success={2} name={3} message={4} extra={5}",
                    r.MessageType, r.PKValue, r.SuccessStatus, r.Name, r.Message, r.ExtraMessage == null ? null : r.ExtraMessage.Replace(System.Environment.NewLine, " / "))));
                if (Result.FuncResult != null)
                {
                    text.AppendLine("function result: " + Result.FuncResult);
                }
                PlatformCalls.ForEach(c => text.AppendLine("platform: " + c));
                if (ReportHeader != null)
                {
                    text.AppendLine("headers: " + string.Join(" | ", ReportHeader.GetChilds().Select(h => h.Key + " " + h.Caption)));
                }
                if (ReportRows != null)
                {
                    AppendRows(text, "report rows:", ReportRows);
                }
                Shows.ForEach(s => AppendRows(text, "show: " + s.Key, s.Value));
                text.AppendLine(IsSuccess ? "done" : "failed");
                return text.ToString();
            }
        }

        /// <summary>
        /// For columns FID and FNAME and one row (1, "a"), this writes the title with "(1 rows)"
        /// and then "  FID=1 | FNAME=a".
        /// </summary>
        private static void AppendRows(StringBuilder text, string title, DataTable rows)
        {
            text.AppendLine(title + " (" + rows.Rows.Count + " rows)");
            foreach (DataRow row in rows.Rows)
            {
                text.AppendLine("  " + string.Join(" | ", rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "=" + row[c])));
            }
        }
    }
}
