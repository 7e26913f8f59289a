/*
 * Plain data object for one campaign as received from the server, carrying merchant identity and
 * flags for the customer's sign-up and use state.
 */
using System;

namespace TorbeZa.Common
{
    public class Campaign
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime? EndDate { get; set; }
        public bool SignedUp { get; set; }

        public string MerchantName { get; set; }

        public int MerchantID { get; set; }

        public bool AlreadyUsed { get; set; }

        public bool AlreadyHave { get; set; }
    }
}
