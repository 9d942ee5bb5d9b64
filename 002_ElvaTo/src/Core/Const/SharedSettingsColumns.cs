/*
 * Holds two shared string values: an authority identifier and a settings key name.
 */
using System;
namespace ElvaTo.Core.Const {
	public static class SharedSettingsColumns
	{

		public static String Authority = "com.renrolin.accountmanager";
        public const string IgnoreCertificates = "IgnoreCertificates";
	}

}
