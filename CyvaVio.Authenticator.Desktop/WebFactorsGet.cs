/*
 * Asks the configured factors endpoint how many entries it returns, sending the JWT as a bearer
 * token. The count is cached per JWT in a static dictionary shared by all instances. A non-2xx
 * status, a content type other than JSON, or any exception yields 0. That 0 is not cached, so the
 * next call asks the endpoint again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;

namespace CyvaVio.Authenticator.Desktop
{
    class WebFactorsGet
    {
        static readonly Log log = new Log(typeof(WebFactorsGet));

        string Jwt { get; }
        ConfigurationBundle Configure { get; }

        /// <summary>
        /// Keyed by the whole token string, so a new token causes a new request.
        /// </summary>
        static Dictionary<string, int> factorsCache = new Dictionary<string, int>();

        public WebFactorsGet(string jwt, ConfigurationBundle configurationBundle)
        {
            if (jwt == null) throw new ArgumentNullException(nameof(jwt));
            this.Jwt = jwt;
            if (configurationBundle == null) throw new ArgumentNullException(nameof(configurationBundle));
            this.Configure = configurationBundle;
        }

        public int FactorsCount()
        {
            if (factorsCache.TryGetValue(Jwt, out int value))
            {
                return value;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.Configure.FactorsUrl);
                request.Method = "GET";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", "Bearer " + Jwt);
                var response = request.GetResponse() as HttpWebResponse;
                // Only status codes 200 to 299 are accepted. Error codes usually surface as a
                // WebException from GetResponse and end in the catch.
                if (response == null || (int)response.StatusCode < 200 || (int)response.StatusCode > 299)
                {
                    log.LogError(string.Format("FactorsCount StatusCode {0}, returning 0", response?.StatusCode));
                    response?.Close();
                    return 0;
                }
                // Parameters are left out, so "application/json; charset=utf-8" is also read.
                if (response.ContentType.Split(';')[0].Trim() != "application/json")
                {
                    log.LogError("FactorsCount ContentType " + response?.ContentType + ", returning 0");
                    response.Close();
                    return 0;
                }
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    // The body must be a JSON array of objects, and the count is its element
                    // count. For example, "[{...},{...}]" gives 2.
                    value = new JavaScriptSerializer().Deserialize<List<Dictionary<string, string>>>(sr.ReadToEnd()).Count;
                    factorsCache[Jwt] = value;
                    return value;
                }
            }
            catch (Exception exc)
            {
                // Only the exception's type name is logged, not its message.
                log.LogError("FactorsCount Exception " + exc.GetType().FullName + ", returning 0");
                return 0;
            }
        }
    }
}
