// Stand-in for the Dejavoo SPIn cloud REST API and its terminal: the /v2/Payment endpoints over HTTP.
using System.Text.Json.Serialization;
using SpinServer;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.NumberHandling = JsonNumberHandling.AllowReadingFromString;
    o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
});
builder.Services.Configure<SpinSettings>(builder.Configuration.GetSection("Spin"));
builder.Services.AddSingleton<Terminals>();

var app = builder.Build();
var payment = app.MapGroup("/v2/Payment");
payment.MapPost("/Sale", (SpinRequest r, Terminals t) => t.Sale(r));
payment.MapPost("/Return", (SpinRequest r, Terminals t) => t.Return(r));
payment.MapPost("/TipAdjust", (SpinRequest r, Terminals t) => t.TipAdjust(r));
payment.MapPost("/Status", (SpinRequest r, Terminals t) => t.Status(r));
payment.MapPost("/StatusList", (SpinRequest r, Terminals t) => t.StatusList(r));
payment.MapPost("/Settle", (SpinRequest r, Terminals t) => t.Settle(r));
app.Run();
