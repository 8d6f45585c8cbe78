/*
 * One application row from a search page, deserialized by property name; Program compares id with
 * the stored last id, and MailSender shows selected fields.
 */
using System;
using System.Text.Json.Serialization;

namespace basis.prerequest
{
    //"id":1258038,"creationDate":"2021-05-28T02:00:23.031","status":"Заполнение","name":null,"middleName":null,"surname":null,"applicantType":null,"phoneNumber":null,"order":null,"totalPrice":null,"organizationShortName":null,"managerComment":null}
    [Serializable]
    public class BiaPreapplicationItem
    {
        public int id { get; set; }

        /// <summary>
        /// The service sends fractional seconds, which this converter strips before exact parsing.
        /// </summary>
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime creationDate { get; set; }
        public string status { get; set; }
        public string name { get; set; }
        public string middleName { get; set; }
        public string surname { get; set; }
        public string applicantType { get; set; }
        public string phoneNumber { get; set; }
        public string order { get; set; }
        /// <summary>
        /// Nullable because the service may send null, as the sample above shows.
        /// </summary>
        public int? totalPrice { get; set; }
        public string organizationShortName { get; set; }
        public string managerComment { get; set; }
    }
}
