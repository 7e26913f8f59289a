/*
 * Profile fields returned by DataLayer.GetUserProfile and SaveUserProfile; SaveUserProfile sends
 * the same fields as separate parameters.
 */
using System;

namespace TorbeZa.Common
{
    public class UserProfile
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }

        /// <summary>
        /// Nullable to match SaveUserProfile's birthDate, which goes out as an empty value when no
        /// date is set.
        /// </summary>
        public DateTime? DateOfBirth { get; set; }

        public string Gender { get; set; }
        public string Email { get; set; }
        public string ZipCode { get; set; }
        public bool OtherOffers { get; set; }
    }
}
