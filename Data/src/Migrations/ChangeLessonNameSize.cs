/*
 * Migration that widens the required Lessons.Name column from 128 to 255 characters. Down narrows
 * it back, so a rollback needs every stored name to fit in 128 characters.
 */
namespace Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeLessonNameSize : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Lessons", "Name", c => c.String(nullable: false, maxLength: 255));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Lessons", "Name", c => c.String(nullable: false, maxLength: 128));
        }
    }
}
