/*
 * Sets up a plugin that registers one JumpListRecentFileRetriever and one CustomTitleRetreiver as
 * singleton instances. The plugin's constructor moves a rules file from the data directory to the
 * retriever's local rules path. It then applies the recent-file setting and subscribes to later
 * settings snapshots. Finally, it writes Resource.LocalizedText to the rules path if no file is
 * there yet. Dispose ends the settings subscription and disposes the title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
    private readonly CustomTitleRetreiver _customTitleRetriever;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
    private readonly IDisposable _appSettingsSubscription;

    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
    {
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        _customTitleRetriever = customTitleRetreiver;
        var snapshot = appSettings.GetSnapshot();

        // Migration runs before the default-file step below; reversed, the default file would
        // already exist and an old rules file would never replace it.
        MigrateCustomTitleRules(Path.Combine(snapshot.DataDir(), "CustomTitle.cfg"), _customTitleRetriever.GetLocalRulesFilePath());

        // Applies the current snapshot directly; the subscription on the next line passes later
        // snapshots to the same handler.
        HandleAppSettingsSnapshot(snapshot);
        _appSettingsSubscription = appSettings.SafeSubscribe(HandleAppSettingsSnapshot);

        // Runs after the move step, so it only writes a file when nothing was moved in and no
        // rules file already existed.
        MigrateCustomTitleRuleRemoves(_customTitleRetriever.GetLocalRulesFilePath());
    }

    private void HandleAppSettingsSnapshot(IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing or null value becomes false, so recent-file tracking stays off unless the key
        // is set to true.
        var enabled = snapshot.Get<bool?>("Plugins.CustomTitle.RecentFileChange.Enabled");
        _jumpListRecentFileRetriever.SetIsEnabled(enabled.GetValueOrDefault());
    }

    /// <summary>
    /// If the old file is absent, nothing happens. If it equals Resource.LocalizedText, it is
    /// deleted. If the new file equals that text, the old file replaces it; if the new file holds
    /// other content, both are left. If there is no new file, the old one is moved in. Errors are
    /// only logged, so plugin construction continues.
    /// </summary>
    private void MigrateCustomTitleRules(string oldRulesPath, string newRulesPath)
    {
        try
        {
            if (!File.Exists(oldRulesPath))
                return;

            //emmpty - delete file
            if (File.ReadAllText(oldRulesPath) == Resource.LocalizedText)
            {
                File.Delete(oldRulesPath);
                return;
            }

            if (File.Exists(newRulesPath))
            {
                if (File.ReadAllText(newRulesPath) == Resource.LocalizedText)
                {
                    File.Delete(newRulesPath);
                    File.Move(oldRulesPath, newRulesPath);
                }
            }
            else
            {
                EnsureDirExists(newRulesPath);
                File.Move(oldRulesPath, newRulesPath);
            }

        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }

    /// <summary>
    /// Writes Resource.LocalizedText only when no file exists at rulePath; an existing file is
    /// never overwritten.
    /// </summary>
    private void MigrateCustomTitleRuleRemoves(string rulePath)
    {
        try
        {
            if (File.Exists(rulePath))
                return;

            EnsureDirExists(rulePath);
            File.WriteAllText(rulePath, Resource.LocalizedText);
            ApplicationLog.WriteInfo("Migration config to: {0}", rulePath);
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }

    private static void EnsureDirExists(string filePath)
    {
        var dir = Path.GetDirectoryName(filePath);
        // GetDirectoryName returns null for a root path, which is skipped; CreateDirectory also
        // creates missing parent directories.
        if (dir != null && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
        _appSettingsSubscription.Dispose();
        _customTitleRetriever.Dispose();
    }
}

/// <summary>
/// Creates both retrievers up front and registers those instances, so the title retriever and the
/// container share one jump-list retriever.
/// </summary>
public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        CustomTitleRetreiver customTitleRetriever;
        var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();

        services.AddSingleton< JumpListRecentFileRetriever>(jumpListRecentFileRetriever);

        customTitleRetriever = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);
        services.AddSingleton<CustomTitleRetreiver>(customTitleRetriever);

        // Registers the same object again, so resolving IDocumentRetreiver or CustomTitleRetreiver
        // yields one instance.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetriever);
    }
}
