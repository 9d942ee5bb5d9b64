/*
 * Builds the activity-result handler for the create-account screen. It turns results carrying
 * request code 1665 into the outcome of a TaskCompletionSource and ignores all other codes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Util;
using Net.Shared.Property;
using ElvaTo.Models;

namespace ElvaTo.Lib.Droid.Dependencies.Accounts
{
    public static class Create
    {
        public static Action<int, Result, Android.Content.Intent> ActivityResultCreateAccount ( TaskCompletionSource<bool> completionSource )
        {
            // Ok completes with true, Canceled fails with TaskCanceledException, and any other
            // code fails with NotSupportedException. Try* setters let repeated results after
            // completion pass without error.
            return ( req, res, intent ) =>
                   {
                       try
                       {
                           if ( req != 1665 )
                               return; //this is not for me

                           Log.Debug("AccountManager", "CreateAccountActivity result: {0}", res);

                           switch ( res )
                           {
                               case Result.Ok:
                                   completionSource.TrySetResult(true);

                                   break;
                               case Result.Canceled:
                                   completionSource.TrySetException(new TaskCanceledException());

                                   break;
                               default:
                                   completionSource.TrySetException(new NotSupportedException("Unexpected CreateAccountActivity result: " + res));

                                   break;
                           }
                       }
                       catch ( Exception e )
                       {
                           completionSource.TrySetException(e);
                       }
                   };
        }

    }
}
