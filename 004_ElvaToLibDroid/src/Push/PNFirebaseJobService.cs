/*
 * Android job service that accepts jobs and does no work for them.
 */
using Android.App.Job;
using Android.Util;
using ElvaTo.Helpers;
using Xamarin.Forms;
using Net.Shared.Helpers;
using ElvaTo.Core.EventArg;
using Firebase.Messaging;
using Newtonsoft.Json;
using ElvaTo.Core;

namespace ElvaTo.Lib.Droid.Push
{
    public class PNFirebaseJobService : JobService
    {
        /// <summary>
        /// Returning false reports the job as already finished.
        /// </summary>
        public override bool OnStartJob(JobParameters @params)
        {
            return false;
        }

        /// <summary>
        /// Returning false asks the platform not to reschedule a stopped job.
        /// </summary>
        public override bool OnStopJob(JobParameters @params)
        {
            return false;
        }
    }
}
