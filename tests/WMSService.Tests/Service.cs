using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

namespace WMSService.Tests
{
    /// <summary>
    /// Calls the running service (scripts/start.sh) the way the handhelds and the ERP do.
    /// </summary>
    public static class Service
    {
        public const string Root = "http://127.0.0.1:8080";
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
        /// POSTs form fields to a web method and returns the strings of its ArrayOfString answer.
        /// </summary>
        public static string[] Call(string method, params string[] fields)
        {
            string xml = Post("/WMSService/WmsImpl.asmx/" + method, fields);
            return XElement.Parse(xml).Elements().Select(e => e.Value).ToArray();
        }
    }
}
