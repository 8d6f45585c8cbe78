/*
 * Reports applications created since the last run. It reads API and SMTP settings from two JSON
 * files in the working directory and logs in. It then pages through applications newest first,
 * collecting each one until it reaches the id stored in biaId.txt. The collected items are mailed,
 * and the newest id is saved for the next run. A failed login ends the run without output.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace basis.prerequest
{
    internal class Program
    {
        static async Task Main(string[] args)
        {
            ApiSettings settings;
            MailSettings msettings;
            using (StreamReader r = new StreamReader("appsettings.json"))
            {
                string json = r.ReadToEnd();
                settings = JsonSerializer.Deserialize<ApiSettings>(json);
            }
            using (StreamReader r = new StreamReader("appsettings.smtp.json"))
            {
                string json = r.ReadToEnd();
                msettings = JsonSerializer.Deserialize<MailSettings>(json);
            }
            BiaAuthResult authResult = await BasisInternalApi.DoAuth(settings);
            if (authResult.Valid == true)
            {
                string accessToken = authResult.AuthResponse.access_token;
                List<BiaPreapplicationItem> notProceedItems = new List<BiaPreapplicationItem>();
                int page = 0;
                int totalpages = 1;
                int id = 0;

                if (File.Exists(@"biaId.txt"))
                {
                    using (StreamReader reader = new StreamReader("biaId.txt"))
                    {
                        // The file holds a single integer, and any other content makes int.Parse
                        // throw. Without the file, id stays 0, so every fetched item is collected.
                        id = int.Parse(reader.ReadToEnd());
                    }
                }
                bool found = false;
                // Pages start at 0, and the loop runs while page <= totalPages. For example, with
                // totalPages 2 and no match, pages 0, 1 and 2 are requested.
                do
                {
                    BiaPreapplicationResult result = await BasisInternalApi.DoPreApplication(accessToken, settings.Pagesize, page);
                    // A failed page ends the loop, but items gathered from earlier pages are still
                    // mailed below.
                    if (result.Valid == true)
                    {
                        ++page;
                        totalpages = result.PreapplicationResponse.totalPages;
                        foreach (BiaPreapplicationItem i in result.PreapplicationResponse.preapplicationList)
                        {
                            if (i.id == id)
                            {
                                found = true;
                                break;
                            }
                            else
                                notProceedItems.Add(i);
                        }
                    }
                    else
                        break;
                } while (page <= totalpages && found == false);

                if (notProceedItems.Count > 0)
                {
                    // Written after sending mail, so a mail failure leaves the same
                    // applications to be reported by the next run.
                    await MailSender.SendAlert(msettings, notProceedItems);
                    using (StreamWriter writer = new StreamWriter("biaId.txt", false))
                    {
                        // Under the descending sort, the first collected item is the newest, so
                        // its id marks where the next run stops.
                        await writer.WriteAsync(notProceedItems.ElementAt(0).id.ToString());
                    }
                }
            }
            return;
        }
    }
}
