// stand-in for BlazorDownloadFile: downloads a byte array as a file through the browser.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorDownloadFile;

public interface IBlazorDownloadFileService
{
    Task DownloadFile(string fileName, byte[] bytes, string contentType);
}

internal sealed class BlazorDownloadFileService : IBlazorDownloadFileService
{
    private readonly IJSRuntime _jsRuntime;

    public BlazorDownloadFileService(IJSRuntime jsRuntime) => _jsRuntime = jsRuntime;

    public async Task DownloadFile(string fileName, byte[] bytes, string contentType)
    {
        // The module ships as this project's static web asset; byte[] reaches JS as a Uint8Array.
        await using var module = await _jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorDownloadFile/BlazorDownloadFile.js");
        await module.InvokeVoidAsync("downloadFile", fileName, bytes, contentType);
    }
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddBlazorDownloadFile(this IServiceCollection services)
        => services.AddScoped<IBlazorDownloadFileService, BlazorDownloadFileService>();
}
