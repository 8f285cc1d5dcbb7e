using System;
using Microsoft.Extensions.DependencyInjection;

namespace DataAcquisition.Infrastructure
{
    /// <summary>
    /// Start-up configuration: lets the shell register the other modules' services.
    /// </summary>
    public class DataAcquisitionModule
    {
        public Action<IServiceCollection>? AdditionalServicesRegistration { get; set; }
    }
}
