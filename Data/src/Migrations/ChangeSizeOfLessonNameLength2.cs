/*
 * Migration that widens the required Lessons.Name column again, from 255 to 512 characters. Down
 * restores 255, so a rollback needs every stored name to fit in that length.
 */
namespace Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeSizeOfLessonNameLength2 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Lessons", "Name", c => c.String(nullable: false, maxLength: 512));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Lessons", "Name", c => c.String(nullable: false, maxLength: 255));
        }
    }
}
