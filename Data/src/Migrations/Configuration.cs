/*
 * Configures Entity Framework code-first migrations for LanrevanContext with automatic migrations
 * turned off, so schema changes come only from explicit migration classes such as those alongside
 * it; Seed adds no data.
 */
namespace Data.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using Models;

    internal sealed class Configuration : DbMigrationsConfiguration<Data.Models.LanrevanContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(Data.Models.LanrevanContext context)
        {
        }
    }
}
