/*
 * Starts the WMS web API on Autofac with an SQLite-backed WmsDbContext. It sets the static
 * configuration and HTTP context accessor that other code reads, and seeds a newly created
 * database from sitedata.json before mapping controllers and serving requests.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DORDEBEX_Core;
using DORDEBEX_Core.DB;
using DORDEBEX_Core.Extensions.AutofacManager;
using DORDEBEX_Core.Helper;
using DORDEBEX_Model.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

// A relative SQLite file in ConnectionStrings lies beside the program.
AppDomain.CurrentDomain.SetData("DataDirectory", AppContext.BaseDirectory);

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container => container.RegisterModule(new AutofacModuleRegister()));
builder.Services.AddHttpContextAccessor();
builder.Services.AddAutoMapper(_ => { }, typeof(Program).Assembly);
builder.Services.AddDbContext<WmsDbContext>((services, options) => options.UseSqlite(services.GetRequiredService<IConfiguration>().GetConnectionString("WMS")));
builder.Services.AddControllers();

var app = builder.Build();
// Both statics are set after Build and before Run, so code reading them while handling requests
// finds them already set.
AppSettings.Configuration = app.Configuration;
App.HttpContextAccessor = app.Services.GetRequiredService<IHttpContextAccessor>();

using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<WmsDbContext>();
    // EnsureCreated returns true only when it has just created the database, so the seed runs
    // once; an existing database is neither reseeded nor changed. A missing sitedata.json throws
    // here and stops startup, and all seed lists are saved together by the single SaveChanges.
    if (db.Database.EnsureCreated())
    {
        // The site's roadways, stations, rack and AGV route, loaded once into a new database.
        var siteData = JsonConvert.DeserializeObject<SiteData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sitedata.json")));
        db.AddRange(siteData.Dt_RoadwayInfo);
        db.AddRange(siteData.Dt_LocationInfo);
        db.AddRange(siteData.Dt_AreaInfo);
        db.AddRange(siteData.Dt_AreaRouter);
        db.AddRange(siteData.Dt_CachePoint);
        db.SaveChanges();
    }
}

app.MapControllers();
app.Run();

record SiteData(List<Dt_RoadwayInfo> Dt_RoadwayInfo, List<Dt_LocationInfo> Dt_LocationInfo, List<Dt_AreaInfo> Dt_AreaInfo, List<Dt_AreaRouter> Dt_AreaRouter, List<Dt_CachePoint> Dt_CachePoint);
