/*
 * Migration that widens the required Tests.Name column from 128 to 512 characters, the same limit
 * as Lessons.Name. Down returns it to 128, so longer stored names block a rollback.
 */
namespace Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeSizeOfTestNameToMakeCompatibileWithLessonName : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Tests", "Name", c => c.String(nullable: false, maxLength: 512));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Tests", "Name", c => c.String(nullable: false, maxLength: 128));
        }
    }
}
