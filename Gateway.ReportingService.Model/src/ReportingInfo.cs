/*
 * Pairs a name string with a string-to-string dictionary; both properties are settable and start
 * as null.
 */
using System.Collections.Generic;

namespace Gateway.ReportingService.Model
{
    public  class ReportingInfo
    {
        public string AgentName { get; set; }
        public IDictionary<string,string> Info { get; set; }
    }
}
