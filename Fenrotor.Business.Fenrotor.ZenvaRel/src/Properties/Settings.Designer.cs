namespace Fenrotor.Business.Fenrotor.ZenvaRel.Properties;

using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

[CompilerGenerated, GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
internal sealed class Settings : ApplicationSettingsBase
{
    private static Settings defaultInstance = ((Settings) Synchronized(new Settings()));

    public static Settings Default =>
        defaultInstance;

    [SpecialSetting(SpecialSetting.ConnectionString), DefaultSettingValue("Data Source=localhost;Initial Catalog=FenrotorDNN;Integrated Security=True"), DebuggerNonUserCode, ApplicationScopedSetting]
    public string FenrotorDNNConnectionString =>
        ((string) this["FenrotorDNNConnectionString"]);

    [ApplicationScopedSetting, SpecialSetting(SpecialSetting.ConnectionString), DefaultSettingValue("Data Source=localhost;Initial Catalog=FenrotorDNN;User ID=sa;MultipleActiveResultSets=True"), DebuggerNonUserCode]
    public string FenrotorDNNConnectionString1 =>
        ((string) this["FenrotorDNNConnectionString1"]);
}
