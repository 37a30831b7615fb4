using EvroRia.Reflection;

// TroubleshootingProviderCollection creates one Standard provider per language.
[assembly: TroubleshootingProvider(typeof(EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.StandardProvider))]
