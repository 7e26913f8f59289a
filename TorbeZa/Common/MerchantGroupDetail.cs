/*
 * Result of DataLayer.GetMerchantGroupDetail: the group's name and status, its merchants and the
 * group's campaigns.
 */
using System.Collections.Generic;

namespace TorbeZa.Common
{
    public class MerchantGroupDetail
    {      
        public string Name { get; set; }
        public int MerchantCustomerStatus { get; set; }
        public List<MerchantDetail> Merchants { get; set; }
        public List<Campaign> Campaigns { get; set; }
    }
}
