/*
 * Registers the converter module's services with the dependency-injection container and returns
 * the same collection, so the call can be chained with other registrations.
 */
using Briraria.Platform.Converter.Adapters;
using Briraria.Platform.Converter.Interfaces;
using Briraria.Platform.Converter.Interfaces.Converters;
using Briraria.Platform.Converter.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Converter.Module
{
    public static class ConverterServicesRegistration
    {
        public static IServiceCollection ConfigureConverterServices(this IServiceCollection services)
        {
            // IConverterService and IAsposeConvertersService are singletons, so one instance is
            // shared by every consumer; every other service in this method is transient and is
            // created anew on each resolution.
            services.AddSingleton<IConverterService, ConverterService>();
            services.AddTransient<IExcelService, ExcelService>();
            services.AddTransient<IImageService, ImageService>();
            services.AddTransient<IMarkupService, MarkupService>();
            services.AddTransient<IPdfService, PdfService>();
            services.AddTransient<IWordService, WordService>();
            services.AddSingleton<IAsposeConvertersService, AsposeConvertersService>();
            services.AddTransient<IAsposeExcelConverter, AsposeExcelConverterAdapter>();
            services.AddTransient<IAsposeHtmlConverter, AsposeHtmlConverterAdapter>();
            services.AddTransient<IAsposeImageConverter, AsposeImageConverterAdapter>();
            services.AddTransient<IAsposeWordConverter, AsposeWordConverterAdapter>();
            services.AddTransient<IAsposePowerPointConverter, AsposePowerPointConverterAdapter>();
            services.AddTransient<ITaskConverters, TaskConverterAdapter>();

            return services;
        }
    }
}
