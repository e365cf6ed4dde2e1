using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WMSService.Tests
{
    /// <summary>
    /// Calls the running service (scripts/start.sh) the way the handhelds and the ERP do.
    /// </summary>
    public static class Service
    {
        public static readonly string Root = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WMS_PORT") ?? "8080");
        static readonly string Database = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port="
            + (Environment.GetEnvironmentVariable("WMS_PROXY_PORT") ?? "1433") + ";Database="
            + (Environment.GetEnvironmentVariable("WMS_DB") ?? "wms") + ";Uid=wms;Pwd=wms;UseServerSidePrepare=0";
        static readonly HttpClient client = new HttpClient();

        public static string Get(string path)
        {
            return client.GetStringAsync(Root + path).Result;
        }

        public static string Post(string path, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            }
            var response = client.PostAsync(Root + path, new FormUrlEncodedContent(form)).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Runs T-SQL against the service's database (through SQL Server's stand-in) to insert a test's
        /// rows or read what a job wrote; returns the first column of each row.
        /// </summary>
        public static List<string> Sql(string sql)
        {
            var rows = new List<string>();
            using (var conn = new OdbcConnection(Database))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            while (reader.FieldCount > 0 && reader.Read())
                            {
                                rows.Add(Convert.ToString(reader.GetValue(0)));
                            }
                        } while (reader.NextResult());
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// POSTs form fields to a web method and returns the strings of its ArrayOfString answer.
        /// </summary>
        public static string[] Call(string method, params string[] fields)
        {
            string xml = Post("/WMSService/WmsImpl.asmx/" + method, fields);
            return XElement.Parse(xml).Elements().Select(e => e.Value).ToArray();
        }
    }
}
