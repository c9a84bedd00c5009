/*
 * Entity Framework migration that adds a Description column of up to 256 characters to the Modules
 * table; it is nullable by default, and Down drops it along with its data.
 */
namespace Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeDescriptionOfModule : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modules", "Description", c => c.String(maxLength: 256));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modules", "Description");
        }
    }
}
