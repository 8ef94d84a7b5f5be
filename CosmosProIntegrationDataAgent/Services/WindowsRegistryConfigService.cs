using Microsoft.Win32;
using System;

namespace CosmosProIntegrationDataAgent.Services
{
    /// <summary>
    /// The agent's local settings: GUIDs kept as string values under one key of the Windows
    /// registry. The host token is provisioned on the machine beforehand, so it has no setter.
    /// </summary>
    public class WindowsRegistryConfigService
    {
        private const string ConfigKeyPath = @"SOFTWARE\CosmosPro\IntegrationDataAgent";

        #region PUBLIC METHODS
            public bool TryGeTenantToken(out Guid TenantToken) => TryGetToken("TenantToken", out TenantToken);

            public bool TryGetAgentToken(out Guid AgentToken) => TryGetToken("AgentToken", out AgentToken);

            public bool TryGetHostToken(out Guid HostToken) => TryGetToken("HostToken", out HostToken);

            public void SetAgentToken(Guid AgentToken) => SetToken("AgentToken", AgentToken);

            public void SetTenantToken(Guid TenantToken) => SetToken("TenantToken", TenantToken);
        #endregion

        #region PRIVATE METHODS
            /// <summary>
            /// False when the key or the value is missing or is not a GUID; an error reaching the
            /// registry is thrown to the caller.
            /// </summary>
            private bool TryGetToken(string ValueName, out Guid Token)
            {
                using RegistryKey LocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                using RegistryKey ConfigKey = LocalMachine.OpenSubKey(ConfigKeyPath);

                return Guid.TryParse(ConfigKey?.GetValue(ValueName) as string, out Token);
            }

            private void SetToken(string ValueName, Guid Token)
            {
                using RegistryKey LocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                using RegistryKey ConfigKey = LocalMachine.CreateSubKey(ConfigKeyPath);

                ConfigKey.SetValue(ValueName, Token.ToString(), RegistryValueKind.String);
            }
        #endregion
    }
}
