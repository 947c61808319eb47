// STAND-IN: not the real warehouse control system (WCS). The real WCS is a server that drives the
// stacker cranes; this small program only takes the tasks that WMS posts to ReceiveWMSTask, prints
// each one and answers a WebResponseContent that counts them. Start it with
//   dotnet run --project stubs -- --urls http://127.0.0.1:9291
using System.Text.Json;

namespace WcsStub
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            app.MapPost("/api/Task/ReceiveWMSTask", (List<JsonElement> tasks) =>
            {
                foreach (var task in tasks)
                {
                    Console.WriteLine($"WCS received task {Field(task, "TaskNum")}: pallet {Field(task, "PalletCode")} {Field(task, "SourceAddress")} -> {Field(task, "TargetAddress")}");
                }
                return new { Status = true, Message = $"received {tasks.Count} tasks", Data = tasks.Count };
            });
            app.Run();
        }

        private static string Field(JsonElement task, string name)
        {
            return task.TryGetProperty(name, out var value) ? value.ToString() : "";
        }
    }
}
