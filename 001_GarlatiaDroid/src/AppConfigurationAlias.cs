// Code in every namespace reaches the configuration as AppConfiguration.Config,
// AppConfiguration.Restrictions and AppConfiguration.AppCounters.
global using AppConfiguration = ElvaTo.Core.AppConfiguration;
