/*
 * Wraps two HTTP POST calls to the preapplication service. DoAuth exchanges a login and password
 * for tokens, and DoPreApplication fetches one page of applications, sending the returned access
 * token as a bearer header. Both serialize an anonymous object into a JSON body and create and
 * dispose their own HttpClient. Each reports through a BiaResult subclass: on a success status,
 * Valid is true and the deserialized response is set; otherwise ResultCode holds the status name.
 * Network and JSON errors are not caught and reach the caller.
 */
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Net.Http;

namespace basis.prerequest
{
    public class  BasisInternalApi
    {
        public static async Task<BiaAuthResult> DoAuth(ApiSettings settings)
        {
            BiaAuthResult Result = new BiaAuthResult();
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri("https://api.applications.example/api/preapplication/individual/login"),
            };

            dynamic body = new
            {
                login = settings.Login,
                password = settings.Password
            };

            JsonSerializerOptions jsonoptions = new JsonSerializerOptions();
            string json = JsonSerializer.Serialize(body, jsonoptions);
            httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.SendAsync(httpRequestMessage))
            {
                if (response.IsSuccessStatusCode == true)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    // Default options match property names case-sensitively, which is why
                    // BiaAuthResponse uses the service's snake_case names.
                    BiaAuthResponse authResponse = System.Text.Json.JsonSerializer.Deserialize<BiaAuthResponse>(str);
                    Result.Valid = true;
                    Result.AuthResponse = authResponse;
                } else
                {
                    // This is the HttpStatusCode enum name, so 401 gives "Unauthorized";
                    // AuthResponse stays null and Valid stays false.
                    Result.ResultCode = response.StatusCode.ToString();
                }
            }
            return Result;
        }

        public static async Task<BiaPreapplicationResult> DoPreApplication(string bearer, int records, int page)
        {
            BiaPreapplicationResult Result = new BiaPreapplicationResult();

            HttpRequestMessage httpRequestMessage = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri("https://api.applications.example/api/preapplication/individual/searchApplications")
            };
            // The token is sent as given after "Bearer "; Program passes the access_token obtained
            // from DoAuth.
            httpRequestMessage.Headers.Add("Authorization","Bearer " + bearer);
            // Sorting by creationDate in descending order puts the newest applications first,
            // which Program relies on when it stops at the last reported id.
            dynamic body = new
            {
                pageNum = page,
                sortField = "creationDate",
                sortOrder = "desc",
                size = records
            };

            JsonSerializerOptions jsonoptions = new JsonSerializerOptions();
            string json = JsonSerializer.Serialize(body, jsonoptions);
            httpRequestMessage.Content = new StringContent(json, Encoding.UTF8, "application/json");
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.SendAsync(httpRequestMessage))
            {
                if (response.IsSuccessStatusCode == true)
                {
                    string str = await response.Content.ReadAsStringAsync();
                    BiaPreapplicationResponse preapplicationResponse
                        = System.Text.Json.JsonSerializer.Deserialize<BiaPreapplicationResponse>(str);
                    Result.Valid = true;
                    Result.PreapplicationResponse = preapplicationResponse;
                }
                else
                {
                    // PreapplicationResponse stays null here, so callers must check Valid before
                    // reading it.
                    Result.ResultCode = response.StatusCode.ToString();
                }
            }
            return Result;
        }
    }
}
