using GALLANIX.WebServer.Handlers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
WebApplication app = builder.Build();
// Handlers read SMTP settings through this static property, so it is assigned before the app
// starts serving.
CVWebHandlerEmailTemplates.Configuration = app.Configuration;
app.MapControllers();
app.Run();
