using Blazorise;
using Common;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using web_gui_cyretix;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.Services.AddBlazorise();

// A device address in wwwroot/appsettings.json is used instead of the host the page came from.
ClientStatics.device_debug_ip = builder.Configuration["device_debug_ip"];
ClientStatics.debug_mode = !string.IsNullOrEmpty(ClientStatics.device_debug_ip);
// Pages opened straight by their address (/debug_imu, /gnss, ...) connect to it without a page setting it first.
ClientStatics.device_ip = ClientStatics.debug_mode ? ClientStatics.device_debug_ip : Config.Helper.RemoveLocalhostFromUrl(builder.HostEnvironment.BaseAddress);

await builder.Build().RunAsync();
