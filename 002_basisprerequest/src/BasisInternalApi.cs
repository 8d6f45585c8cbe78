/*
 * Talks to two HTTP endpoints through one static HttpClient: DoAuth posts the login and password
 * and returns a token response, and DoPreApplication sends that token as a Bearer header to fetch
 * one page of pre-applications. Both wrap their outcome in a BiaResult subclass whose Valid flag
 * is set only after a success status and a parsed body, so callers check Valid before reading the
 * payload. Headers are set on the client's shared DefaultRequestHeaders, so they persist across
 * every later request made through it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace basis.prerequest
{
    public class BasisInternalApi
    {
        static readonly HttpClient client = new HttpClient();
        static string content_type = "application/json";

        public static async Task<BiaAuthResult> DoAuth(ApiSettings settings)
        {
            BiaAuthResult result = new BiaAuthResult();
            string api_url = "https://auth2.certcenter.example/api/auth/login";
            // Doubled braces are literal braces in String.Format; JsonEncodedText escapes quotes
            // and control characters, and a null login or password is sent as an empty string.
            string body = String.Format("{{\"login\": \"{0}\",\"password\": \"{1}\",\"audience\": \"lk.certcenter.example\" }}",
                            JsonEncodedText.Encode(settings.Login ?? String.Empty).ToString(),
                            JsonEncodedText.Encode(settings.Password ?? String.Empty).ToString());
            MediaTypeWithQualityHeaderValue contentType = new MediaTypeWithQualityHeaderValue(content_type);
           
            client.DefaultRequestHeaders.Accept.Add(contentType);
            
            try {
                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, api_url);
                message.Content = new StringContent(body, Encoding.UTF8, content_type);
                HttpResponseMessage response = await client.SendAsync(message);
                // On a non-success status Valid stays false and ResultCode holds the status name,
                // such as Unauthorized.
                result.ResultCode = response.StatusCode.ToString();

                if (response.IsSuccessStatusCode)
                {   
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    result.AuthResponse = JsonSerializer.Deserialize<BiaAuthResponse>(apiResponse);
                    result.Valid = true;
                }
            } 
            catch (Exception e) 
            {
                // Network and JSON errors land here, so ResultCode carries the exception message
                // instead of a status.
                result.ResultCode = e.Message;
                result.Valid = false;
            }
            return result;
        }

        public static async Task<BiaPreapplicationResult> DoPreApplication(string bearer, int records, int page)
        {
            // The culture is changed on whichever thread runs this line and is not restored
            // afterwards.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("ru-RU");
            BiaPreapplicationResult result = new BiaPreapplicationResult();
            // Page size comes before page number: records 10 and page 2 give
            // .../InternalPreApplication/10/2.
            string api_url = String.Format("https://apinew.certcenter.example/api/InternalPreApplication/{0}/{1}", records, page);

            MediaTypeWithQualityHeaderValue contentType = new MediaTypeWithQualityHeaderValue(content_type);
            client.DefaultRequestHeaders.Accept.Add(contentType);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearer);

            try {
                HttpResponseMessage response = await client.GetAsync(api_url);
                result.ResultCode = response.StatusCode.ToString();
                if (response.IsSuccessStatusCode)
                {   
                    string apiResponse = await response.Content.ReadAsStringAsync();
                    JsonSerializerOptions options = new JsonSerializerOptions();
                    options.Converters.Add(new DateTimeConverter());
                    result.PreapplicationResponse = JsonSerializer.Deserialize<BiaPreapplicationResponse>(apiResponse, options);
                    result.Valid = true;
                }
            } 
            catch (Exception e) 
            {
                result.ResultCode = e.Message;
                result.Valid = false;
                Console.WriteLine("FAILED: {0}", e.Message);
            }

            return result;
        }

    }
}
