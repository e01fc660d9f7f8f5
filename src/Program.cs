/*
 * Builds the web host: it reads the connection string through Global, registers alviniaContext on
 * Npgsql together with controllers and Razor Pages, maps both and runs until shutdown.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SE_connectservice.Classes;
using SE_connectservice.Models;

namespace SE_connectservice
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Der Code speichert DateTime.Now in timestamp-Spalten
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            // The connection string is read once, before the builder exists, so a failure here
            // stops startup before any host is created.
            string cs = Global.GetConnectionString();

            var builder = WebApplication.CreateBuilder(args);
            // Each request scope gets its own alviniaContext on this connection string, and the
            // tests rely on this through AppFixture.Db.
            builder.Services.AddDbContext<alviniaContext>(o => o.UseNpgsql(cs));
            builder.Services.AddControllers();
            builder.Services.AddRazorPages();

            var app = builder.Build();
            app.MapControllers();
            app.MapRazorPages();
            app.Run();
        }
    }
}
