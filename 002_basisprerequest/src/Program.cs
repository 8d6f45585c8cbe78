/*
 * Fetches pre-applications page by page and mails the ones newer than the id stored by the
 * previous run, then stores the newest id so the next run starts after it. Settings come from
 * appsettings.json with environment variables layered on top, and the stored id lives in a file
 * named id beside the executable. Authentication must succeed before any page is fetched. Nothing
 * is mailed or stored when the last page request fails or when no new items are found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace basis.prerequest
{
    class Program
    {
        /// <summary>
        /// Reads pages from the first until the stored id turns up or the pages run out.
        /// </summary>
        static async Task Main(string[] args)
        {
            IConfiguration configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .AddEnvironmentVariables()
                .Build();

            ApiSettings apiSettings = configuration
                .GetRequiredSection("api")
                .Get<ApiSettings>();

            MailSettings mailSettings = configuration
                .GetRequiredSection("mail")
                .Get<MailSettings>();
            

            string current_dir = AppDomain.CurrentDomain.BaseDirectory;
            // A missing or unreadable id file yields 0, so every listed item counts as new.
            int current_id = ReadId(current_dir);
            int max_id = 0;
            bool has_items = false;
            List<BiaPreapplicationItem> alert_items = new List<BiaPreapplicationItem>();

            BiaAuthResult biaAuth = await BasisInternalApi.DoAuth(apiSettings);
            if(biaAuth.Valid)
            {
                BiaPreapplicationResult biaPreapplication;
                int page = 0;
                bool found = false;
                // The loop ends on a failed request, a matched old id, or the last page; a null
                // response makes the totalPages comparison false, and totalPages 3 with no match
                // fetches pages 1 to 3.
                do
                {
                    // Pages are 1-based: page starts at 0 and is incremented before each request.
                    biaPreapplication =
                        await BasisInternalApi.DoPreApplication(
                            biaAuth.AuthResponse.access_token, apiSettings.Pagesize, ++page);
                    List<BiaPreapplicationItem> preapplication_items = 
                            biaPreapplication.PreapplicationResponse?.preapplicationList;
                    if(preapplication_items != null)
                    {
                        foreach(BiaPreapplicationItem item in preapplication_items)
                        {
                            // The scan treats the list as newest first: the first id at or below
                            // the stored one ends it, and the first new item's id becomes max_id.
                            if(item.id <= current_id)
                            {
                                found = true;
                                break;
                            }
                            if(max_id == 0)
                            {
                                max_id = item.id;
                            }
                            has_items = true;
                            alert_items.Add(item);
                        }
                    }
                } while(biaPreapplication.Valid && !found && page < biaPreapplication.PreapplicationResponse?.totalPages);
                // Only the last fetched page is checked, so a failure on a later page discards
                // items gathered from earlier ones.
                if(biaPreapplication.Valid)
                {
                    // The id is written only after the mail has gone, so a failed send leaves the
                    // items for the next run.
                    if(has_items && await MailSender.SendAlert(mailSettings, alert_items))
                    {
                        WriteId(current_dir, max_id);
                    }
                  
                }
                else
                {
                    Console.WriteLine("FAILED: {0}", biaPreapplication.ResultCode);
                }
            }
            else
            {
                Console.WriteLine("FAILED: {0}", biaAuth.ResultCode);
            }
        }
    
        private static int ReadId(string folder)
        {
            int id = 0;
            try
            {
                // Any failure, including a missing file or non-numeric text, is swallowed and
                // leaves id at 0.
                id = Int32.Parse(File.ReadAllText(String.Format("{0}\\id", folder)));
            }
            catch
            {}
            return id;
        }

        /// <summary>
        /// Write failures are reported; the next run then re-mails the same items.
        /// </summary>
        private static void WriteId(string folder, int id)
        {
            try
            {
                File.WriteAllText(String.Format("{0}\\id", folder), id.ToString());
            }
            catch(Exception ex)
            {
                Console.WriteLine("FAILED: {0}", ex.Message);
            }
        }
    }
}
