using EvroRia.Reflection;

// TroubleshootingProviderCollection creates one DITA provider per language.
[assembly: TroubleshootingProvider(typeof(EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.DitaProvider))]
