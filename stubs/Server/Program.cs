// Stand-in for the back-end server (placeholder until written).
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
