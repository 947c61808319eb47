/*
 * Gives each test its own running WMS. The program runs under WebApplicationFactory with its
 * connection string set to a temp SQLite file, and it can get a WcsStub server on a real port,
 * whose address becomes the program's ReceiveWMSTask. Tests seed and read rows through separate
 * WmsDbContext instances on the same file, so each read sees what the server has committed. Post
 * wraps the api/Task routes and fails the test on any non-success HTTP status. Dispose stops both
 * hosts, clears the SQLite pools and deletes the file.
 */
using System.Net.Http.Json;
using System.Text.Json;
using DORDEBEX_Core.DB;
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenmeVia.Tests
{
    /// <summary>
    /// The program's own host on a fresh SQLite file, optionally with the WCS stand-in of stubs/
    /// started on a free port of 127.0.0.1 and ReceiveWMSTask pointed at it.
    /// </summary>
    public sealed class WmsHost : IDisposable
    {
        private readonly WebApplicationFactory<Program> _factory;
        private readonly WebApplicationFactory<WcsStub.Program> _wcs;
        private readonly string _dbFile;

        public WmsHost(bool withWcs = false, string dbFile = null)
        {
            // Passing dbFile reuses an existing database, as the restart test does; otherwise each
            // host gets its own new file.
            _dbFile = dbFile ?? Path.Combine(Path.GetTempPath(), $"wms-test-{Guid.NewGuid():N}.db");
            // Nothing listens on port 1, so a post there fails as an unreachable WCS does.
            var wcsUrl = "http://127.0.0.1:1/api/Task/ReceiveWMSTask";
            if (withWcs)
            {
                _wcs = new WebApplicationFactory<WcsStub.Program>();
                // UseKestrel(0) binds a real socket on a free port, because the program reaches
                // ReceiveWMSTask by URL rather than through the factory's client.
                _wcs.UseKestrel(0);
                _wcs.StartServer();
                // Reading the first bound address after StartServer gives the port that was
                // actually chosen.
                var address = _wcs.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
                wcsUrl = address + "/api/Task/ReceiveWMSTask";
            }
            // The settings replace the program's connection string and WCS address before its host
            // is built by CreateClient.
            _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
                .UseSetting("ConnectionStrings:WMS", "Data Source=" + _dbFile)
                .UseSetting("ReceiveWMSTask", wcsUrl));
            Client = _factory.CreateClient();
        }

        public HttpClient Client { get; }

        public string DbFile => _dbFile;

        /// <summary>
        /// Posts to api/Task/{route} (query in the route, body as JSON) and reads the reply.
        /// </summary>
        public JsonElement Post(string route, object body = null)
        {
            // GetResult keeps the helpers synchronous, and a null body posts no content at all.
            var response = Client.PostAsync("api/Task/" + route, body == null ? null : JsonContent.Create(body)).GetAwaiter().GetResult();
            var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Xunit.Assert.True(response.IsSuccessStatusCode, $"{route}: {(int)response.StatusCode} {text}");
            // Clone lets the element outlive the JsonDocument it was parsed from.
            return JsonDocument.Parse(text).RootElement.Clone();
        }

        public WmsDbContext Db()
        {
            return new WmsDbContext(new DbContextOptionsBuilder<WmsDbContext>().UseSqlite("Data Source=" + _dbFile).Options);
        }

        public List<T> Rows<T>() where T : class
        {
            using var db = Db();
            // AsNoTracking on a fresh context for each call means every read goes to the file.
            return db.Set<T>().AsNoTracking().ToList();
        }

        public Dt_LocationInfo Location(string code)
        {
            using var db = Db();
            return db.Dt_LocationInfo.AsNoTracking().Single(x => x.LocationCode == code);
        }

        public void SetLocation(string code, LocationStatusEnum status)
        {
            using var db = Db();
            // ExecuteUpdate writes straight to the database without loading rows; an unknown code
            // updates nothing and raises no error.
            db.Dt_LocationInfo.Where(x => x.LocationCode == code).ExecuteUpdate(x => x.SetProperty(l => l.LocationStatus, (int)status));
        }

        public void Add(params object[] rows)
        {
            using var db = Db();
            db.AddRange(rows);
            // SaveChanges fills in the generated keys of the added objects, which AddStock and the
            // tests read afterwards.
            db.SaveChanges();
        }

        /// <summary>
        /// A stock row on a location with one detail a (material, quantity) pair.
        /// </summary>
        public Dt_StockInfo AddStock(string palletCode, string locationCode, StockStatusEmun status, int materialType, params (string, decimal)[] details)
        {
            var stock = new Dt_StockInfo { PalletCode = palletCode, LocationCode = locationCode, StockStatus = (int)status, MaterialType = materialType, CreateDate = DateTime.Now };
            Add(stock);
            // The stock is saved first so that stock.Id exists for its details. Each detail copies
            // the stock status and gets order number SO- plus the pallet code.
            Add(details.Select(x => (object)new Dt_StockInfoDetail { StockId = stock.Id, MaterielCode = x.Item1, OrderNo = "SO-" + palletCode, StockQuantity = x.Item2, Status = (int)status }).ToArray());
            return stock;
        }

        public void Dispose()
        {
            Client.Dispose();
            _factory.Dispose();
            _wcs?.Dispose();
            // Pooled connections can keep the file open, so the pools are cleared before the file
            // is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(_dbFile);
        }
    }
}

namespace RenmeVia.Tests
{
    public static class Reply
    {
        /// <summary>
        /// Both readers throw if the field is missing, as it is in the AGVTaskFeedBack reply, which
        /// uses code instead.
        /// </summary>
        public static bool Status(this JsonElement reply) => reply.GetProperty("status").GetBoolean();

        public static string Message(this JsonElement reply) => reply.GetProperty("message").GetString();
    }
}
