using System.Data;
using System.Linq;
using System.Text.Json;
using PlugInHost;
using Xunit;

// the host swaps standard error to see the platform's calls: one job at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServicePlugIn.Tests
{
    /// <summary>runs one job through the host, from an input written as an object</summary>
    public static class Job
    {
        /// <summary>
        /// The anonymous object's property names become the input's JSON keys unchanged.
        /// </summary>
        public static RunResult Run(object input)
        {
            return PlugInRunner.Run(JsonSerializer.Serialize(input));
        }

        public static string[] Column(DataTable rows, string column)
        {
            // Convert.ToString turns DBNull into "", so a null cell compares as an empty string.
            return rows.Rows.Cast<DataRow>().Select(r => System.Convert.ToString(r[column])).ToArray();
        }
    }
}
