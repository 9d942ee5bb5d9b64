/*
 * Defines four exception types for OAuth failures, cancelled requests, a stopped tracking service
 * and rejected credentials. Each parameterless constructor supplies a default message. Three of
 * the defaults come from AppResources, while the cancellation default is a fixed English string.
 * The other constructors pass the message and inner exception straight to Exception.
 */
using System;
using ElvaTo.Resources;

namespace ElvaTo.Exceptions {
    public class SvOAuthException : Exception {
        public SvOAuthException() : this(AppResources.ExceptionOAuthError) {
        }

        public SvOAuthException(string message) : base(message) {
        }

        public SvOAuthException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// Wraps a cause under the default OAuth message, so the caught exception's own message
        /// only appears through InnerException.
        /// </summary>
        public SvOAuthException(Exception inner) : base(AppResources.ExceptionOAuthError, inner) {
        }
    }
}

namespace ElvaTo.Exceptions {
    public class SvRequestCancelledException : Exception {
        /// <summary>
        /// This default is a literal rather than a resource string, so it is not localized with the
        /// other messages.
        /// </summary>
        public SvRequestCancelledException() : this("Request cancelled") {
        }

        public SvRequestCancelledException(string message) : base(message) {
        }

        public SvRequestCancelledException(string message, Exception inner) : base(message, inner) {
        }
    }
}

namespace ElvaTo.Exceptions {
    public class SvTrackingServiceStoppedException : Exception {
        public SvTrackingServiceStoppedException() : this(AppResources.ExceptionTrackingServiceStopped) {
        }

        public SvTrackingServiceStoppedException(string message) : base(message) {
        }

        public SvTrackingServiceStoppedException(string message, Exception inner) : base(message, inner) {
        }
    }
}

namespace ElvaTo.Exceptions { 
    public class SvUnauthorizedException : Exception {
        /// <summary>
        /// This default tells the caller that the credentials were invalid.
        /// </summary>
        public SvUnauthorizedException() : this(AppResources.ExceptionInvalidCredentials) {
        }

        public SvUnauthorizedException(string message) : base(message) {
        }

        public SvUnauthorizedException(string message, Exception inner) : base(message, inner) {
        }
    }
}
