/*
 * Builds the dependency injection container the host uses, merging appsettings.json and config.ini
 * into one configuration. Logging goes through Serilog only when a Serilog section exists, with
 * path, retention and level taken from the Logging section. The provider is built only after the
 * registrations are in place. These cover the configuration itself, the certificate and signing
 * services, the mediator handlers from the services assembly, and every concrete certificate
 * validator found by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Fensatra.DigitalSigning.Chrome.Services.Configurations;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Services;

namespace Fensatra.DigitalSigning.Chrome.App
{
    public static class ServiceProviderBuilder
    {
        public static IServiceProvider BuildServiceProvider()
        {
            var serviceCollection = new ServiceCollection();
            // Neither file is marked optional, so both must exist. Later sources override earlier
            // ones, so config.ini wins on matching keys.
            var builder = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: false)
                .AddIniFile("config.ini");

            var configuration = builder.Build();
            serviceCollection.Configure<Settings>(configuration);
            // AddLogging runs this callback straight away. Without a Serilog section no logging
            // provider is added, so log calls produce no output.
            serviceCollection.AddLogging(option =>
            {
                if (configuration.GetSection("Serilog").Exists())
                {
                    var loggingSection = configuration.GetSection("Logging");
                    if (loggingSection.Exists())
                    {
                        // Values from the Logging section are written into the in-memory
                        // configuration as overrides for the minimum level and for the first
                        // Serilog sink. They must be set before ReadFrom.Configuration reads them.
                        // A missing logMinimumLevel becomes the enum default, Verbose.
                        var logPath = Path.Combine(loggingSection.GetValue<string>("logLocation"), "log.txt");
                        var retainDays = loggingSection.GetValue<string>("logRetainDays");
                        var minLevel = loggingSection.GetValue<Serilog.Events.LogEventLevel>("logMinimumLevel");
                        configuration["Serilog:MinimumLevel"] = minLevel.ToString();
                        configuration["Serilog:WriteTo:0:Args:path"] = logPath;
                        configuration["Serilog:WriteTo:0:Args:retainedFileCountLimit"] = retainDays;
                    }


                    var logger = new LoggerConfiguration()
                        .ReadFrom.Configuration(configuration)
                        .Enrich.FromLogContext()
                        .CreateLogger();
                    option.AddSerilog(logger);
                }

            });
            // Program reads its payload logging flags and its version data from this same
            // instance, including the Serilog overrides.
            serviceCollection.AddSingleton<IConfiguration>(configuration);
            serviceCollection.AddScoped<ICertificateService, CertificateService>();
            serviceCollection.AddScoped<ISigningService, SigningService>();
            serviceCollection.AddMediatR(Assembly.GetAssembly(typeof(CertificateService)));
            serviceCollection.AddCertValidators();
            return serviceCollection.BuildServiceProvider();
        }

        /// <summary>
        /// Registers, as transient, each non-abstract class in the ICertValidator assembly that
        /// implements ICertValidator. Each is registered under the first interface GetInterfaces
        /// lists for it. When several validators share an interface, resolving that interface as an
        /// enumerable returns all of them.
        /// </summary>
        public static IServiceCollection AddCertValidators(this IServiceCollection services)
        {
            var validatorTypes = Assembly.GetAssembly(typeof(ICertValidator)).GetTypes()
                .Where(i => !i.IsAbstract && !i.IsInterface && typeof(ICertValidator).IsAssignableFrom(i));
            foreach (var validator in validatorTypes)
            {
                services.AddTransient(validator.GetInterfaces().First(), validator);
            }
            return services;
        }
    }
}
