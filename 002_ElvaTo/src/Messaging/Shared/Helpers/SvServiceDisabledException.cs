/*
 * Exception type for a disabled service; its constructors pass the message and inner exception to
 * the base.
 */
using System;

namespace Messaging.Shared.Helpers {
	public class SvServiceDisabledException : Exception {
		/// <summary>
		/// Chains to the message constructor, so a bare throw still carries a fixed default
		/// message.
		/// </summary>
		public SvServiceDisabledException() : this("Service is not accessible") { }
		public SvServiceDisabledException(string message) : base(message) { }
		public SvServiceDisabledException(string message, Exception inner) : base(message, inner) { }
	}
}
