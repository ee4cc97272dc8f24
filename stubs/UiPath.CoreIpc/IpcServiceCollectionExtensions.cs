// Stand-in IPC library: registers the JSON serializer that the pipe builders resolve.
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace UiPath.CoreIpc
{
    public static class IpcServiceCollectionExtensions
    {
        public static IServiceCollection AddIpc(this IServiceCollection services) =>
            services.AddSingleton(JsonSerializer.CreateDefault());
    }
}
