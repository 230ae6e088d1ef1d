/*
 * Sets up and runs the local web service: controllers, a SignalR hub, AutoMapper, two typed HTTP
 * clients for the cloud, and the services and repositories. The monitors, cache, Database and
 * repositories are singletons whose state lasts for the process, while the cloud-facing services
 * are scoped, one instance per request. Before serving, it creates the settings service and runs a
 * licence check in a scope of its own.
 */
using dmsCloudService;
using dmsCloudService.ApiClient;
using dmsCloudService.Caches;
using dmsCloudService.DbLayer;
using dmsCloudService.DbLayer.Repositories;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Helpers;
using dmsCloudService.Hubs;
using dmsCloudService.Services;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;

// dmsCloudService: the local service between the DMS desktop (http://localhost:7001, "Urls") and
// the DMS Cloud ("DmsCloud:BaseAddress"), on the DMS database ("Database").
var builder = WebApplication.CreateBuilder(args);
StartupHelper.StartupTime = DateTime.UtcNow;

builder.Services.AddControllers();
builder.Services.AddSignalR();
builder.Services.AddAutoMapper(cfg => cfg.AddProfile<MappingProfile>());
// Both typed clients get the same base address, read from configuration when a client is created.
builder.Services.AddHttpClient<IAuthApiClient, AuthApiClient>((services, c) => c.BaseAddress = CloudUri(services));
builder.Services.AddHttpClient<IDmsCloudApiClient, DmsCloudApiClient>((services, c) => c.BaseAddress = CloudUri(services));

// As singletons, the monitors hold export and import progress that one request's scoped service
// writes and later requests read.
builder.Services.AddSingleton<ExportMonitor>();
builder.Services.AddSingleton<ImportMonitor>();
builder.Services.AddSingleton<UnitsCache>();
builder.Services.AddSingleton<Database>();
builder.Services.AddSingleton<IJobRepository, JobRepository>();
builder.Services.AddSingleton<IUnitRepository, UnitRepository>();
builder.Services.AddSingleton<IChannelRepository, ChannelRepository>();
builder.Services.AddSingleton<IAggregationRepository, AggregationRepository>();
builder.Services.AddSingleton<ISettingsService, SettingsService>();
builder.Services.AddSingleton<ISettingNotificationsService, SettingNotificationsService>();
// Scoped services may depend on the singletons above, for example DataExportService on
// ExportMonitor and Database.
builder.Services.AddScoped<IAuthService, AuthService>();
builder.Services.AddScoped<IJobService, JobService>();
builder.Services.AddScoped<ILicenseService, LicenseService>();
builder.Services.AddScoped<IChannelService, ChannelService>();
builder.Services.AddScoped<IDataExportService, DataExportService>();
builder.Services.AddScoped<IDataImportService, DataImportService>();

var app = builder.Build();
app.MapControllers();
app.MapHub<NotificationsHub>("/hubs/notifications");

// At start: the saved settings, then token, company and licence from the cloud
app.Services.GetRequiredService<ISettingsService>();
// ILicenseService is scoped, so outside a request it needs a scope; the scope is disposed once the
// check has finished.
using (var scope = app.Services.CreateScope())
{
    // The check is awaited before Run, so the server does not listen until it returns, and an
    // exception here ends startup.
    await scope.ServiceProvider.GetRequiredService<ILicenseService>().CheckLicense();
}

app.Run();

public partial class Program
{
    // The cloud address; the client paths are relative, so it must end with "/"
    private static Uri CloudUri(IServiceProvider services)
    {
        // The key must be set: a null value throws at EndsWith below.
        var address = services.GetRequiredService<IConfiguration>()["DmsCloud:BaseAddress"];
        // A base ending in "/api" becomes "/api/", so a relative path such as "jobs" resolves
        // under "/api/" instead of replacing the "api" segment.
        return new Uri(address.EndsWith("/") ? address : address + "/");
    }
}
