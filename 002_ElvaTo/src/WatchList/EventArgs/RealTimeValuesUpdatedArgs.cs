/*
 * Carries one real-time update for a watch list: the account it belongs to and the list of polling
 * results that changed.
 */
using ElvaTo.Models;
using ElvaTo.WebServices.RealTimeData.Models;
using System;
using System.Collections.Generic;

namespace ElvaTo.WatchList.EventArgs
{
    public class RealTimeValuesUpdatedArgs : System.EventArgs
    {
        public TaldaTec Account { get; set; }
        public List<RealTimePollingResult> Change { get; set; }
    }
}
