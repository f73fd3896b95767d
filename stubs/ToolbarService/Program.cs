// Stand-in for the toolbar's web service, which can't be had here: the SOAP calls on /Toolbar.asmx
// (through SoapCore) and a sample RSS feed on /rss.xml. Start it with --urls http://127.0.0.1:PORT.
using SoapCore;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddSoapCore();
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<ToolbarService.Toolbar>();
WebApplication app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<ToolbarService.Toolbar>("/Toolbar.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.MapGet("/rss.xml", () => Results.File(Path.Combine(AppContext.BaseDirectory, "rss.xml"), "text/xml"));
app.Run();
