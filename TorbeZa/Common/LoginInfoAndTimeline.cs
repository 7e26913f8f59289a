/*
 * Result of DataLayer.Login: the first timeline entries, the first activity date and an error
 * message from the server.
 */
using System;
using System.Collections.Generic;

namespace TorbeZa.Common
{
    public class LoginInfoAndTimeline
    {
        public List<TimeLineEntry> TimeLineEntries { get; set; }
        public DateTime FirstActivityDate { get; set; }
        public string ErrorMsg { get; set; }
    }
}
