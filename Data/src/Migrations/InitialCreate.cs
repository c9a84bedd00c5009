/*
 * Builds the application's whole MySQL schema through Entity Framework 6 migrations and removes it
 * again. Up creates eleven tables with their keys, indexes and foreign keys. Down removes foreign
 * keys first, then indexes, then tables, so no table is dropped while another still points at it.
 * Foreign keys with cascade delete remove dependent rows; the others make the database refuse to
 * delete a row that is still referenced.
 */
namespace Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialCreate : DbMigration
    {
        public override void Up()
        {
            // Link table between groups and modules. The two ids form the key, so a module joins a
            // group at most once, and removing either side removes the link.
            CreateTable(
                "dbo.GroupModules",
                c => new
                    {
                        GroupId = c.Int(nullable: false),
                        ModuleId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.GroupId, t.ModuleId })
                .ForeignKey("dbo.Groups", t => t.GroupId, cascadeDelete: true)
                .ForeignKey("dbo.Modules", t => t.ModuleId, cascadeDelete: true)
                .Index(t => t.GroupId)
                .Index(t => t.ModuleId);
            
            // Group names are required and at most 128 characters long.
            CreateTable(
                "dbo.Groups",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128, storeType: "nvarchar"),
                    })
                .PrimaryKey(t => t.Id);
            
            // Group_Id is nullable and has no cascade, so a user may have no group, and a group
            // that still has users can't be deleted. Password is unbounded non-Unicode text, which
            // holds both the PBKDF2 string and legacy MD5 hex.
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Login = c.String(nullable: false, maxLength: 128, storeType: "nvarchar"),
                        Password = c.String(unicode: false),
                        FirstName = c.String(maxLength: 128, storeType: "nvarchar"),
                        LastName = c.String(maxLength: 128, storeType: "nvarchar"),
                        Email = c.String(maxLength: 256, storeType: "nvarchar"),
                        Role = c.String(maxLength: 32, storeType: "nvarchar"),
                        IsArchived = c.Boolean(nullable: false),
                        Token = c.String(unicode: false),
                        Group_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Groups", t => t.Group_Id)
                .Index(t => t.Group_Id);
            
            // One stored answer per row; deleting its question or its user deletes it.
            CreateTable(
                "dbo.SolvedQuestions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        GivenAnswer = c.Int(nullable: false),
                        Question_Id = c.Int(nullable: false),
                        User_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Questions", t => t.Question_Id, cascadeDelete: true)
                .ForeignKey("dbo.Users", t => t.User_Id, cascadeDelete: true)
                .Index(t => t.Question_Id)
                .Index(t => t.User_Id);
            
            // Test_Id is required and cascades, so every question belongs to a test and is deleted
            // with it; CorrectAnswer holds 1 to 4.
            CreateTable(
                "dbo.Questions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        QuestionContent = c.String(unicode: false),
                        Answer1 = c.String(unicode: false),
                        Answer2 = c.String(unicode: false),
                        Answer3 = c.String(unicode: false),
                        Answer4 = c.String(unicode: false),
                        CorrectAnswer = c.Int(nullable: false),
                        Test_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Tests", t => t.Test_Id, cascadeDelete: true)
                .Index(t => t.Test_Id);
            
            // Module_Id is optional and has no cascade. PreviousLessonId is a plain column with no
            // foreign key, so the database doesn't check that the lesson exists or still exists.
            CreateTable(
                "dbo.Tests",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128, storeType: "nvarchar"),
                        Type = c.String(unicode: false),
                        PreviousLessonId = c.Int(),
                        Module_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Modules", t => t.Module_Id)
                .Index(t => t.Module_Id);
            
            // Module rows carry only an id and a required name.
            CreateTable(
                "dbo.Modules",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128, storeType: "nvarchar"),
                    })
                .PrimaryKey(t => t.Id);
            
            // LessonsDocument is required, unbounded text holding the lesson's HTML. Lessons, like
            // tests, block the deletion of a module they point to.
            CreateTable(
                "dbo.Lessons",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 128, storeType: "nvarchar"),
                        LessonsDocument = c.String(nullable: false, unicode: false),
                        TimeForLessonInMinutes = c.Int(nullable: false),
                        Module_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Modules", t => t.Module_Id)
                .Index(t => t.Module_Id);
            
            // One progress row per user and module. LastReadLessonId is a bare number with no
            // foreign key, and removing the user or the module removes the row. The key is the
            // row's own identity, not the user and module pair.
            CreateTable(
                "dbo.UserModules",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        LastReadLessonId = c.Int(nullable: false),
                        Module_Id = c.Int(nullable: false),
                        User_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Modules", t => t.Module_Id, cascadeDelete: true)
                .ForeignKey("dbo.Users", t => t.User_Id, cascadeDelete: true)
                .Index(t => t.Module_Id)
                .Index(t => t.User_Id);
            
            // One test attempt per row. StartDate is required, EndDate and Result stay null until
            // set, and precision 0 keeps whole seconds.
            CreateTable(
                "dbo.SolvedTests",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        StartDate = c.DateTime(nullable: false, precision: 0),
                        EndDate = c.DateTime(precision: 0),
                        Result = c.Byte(),
                        MaxPoints = c.Int(nullable: false),
                        Test_Id = c.Int(nullable: false),
                        User_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Tests", t => t.Test_Id, cascadeDelete: true)
                .ForeignKey("dbo.Users", t => t.User_Id, cascadeDelete: true)
                .Index(t => t.Test_Id)
                .Index(t => t.User_Id);
            
            // Log rows use a Guid key with no identity, so the inserting code supplies it. UserId
            // has no foreign key, so log rows are not removed with their user.
            CreateTable(
                "dbo.UserLogs",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        CreateDate = c.DateTime(nullable: false, precision: 0),
                        UserId = c.Int(nullable: false),
                        UserLogMessage = c.String(unicode: false),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// MySql.Data.Entity 6.9.5 keeps the "dbo." prefix in the SQL for DropForeignKey (table and
        /// constraint name) although it trims it when creating them, so these calls name the tables
        /// without it; the constraint names then match the created ones.
        /// </summary>
        public override void Down()
        {
            // Foreign keys go first, because MySQL won't drop an index a foreign key still uses,
            // nor, with key checks on, a table that another table references.
            DropForeignKey("SolvedQuestions", "User_Id", "Users");
            DropForeignKey("SolvedQuestions", "Question_Id", "Questions");
            DropForeignKey("Questions", "Test_Id", "Tests");
            DropForeignKey("SolvedTests", "User_Id", "Users");
            DropForeignKey("SolvedTests", "Test_Id", "Tests");
            DropForeignKey("UserModules", "User_Id", "Users");
            DropForeignKey("UserModules", "Module_Id", "Modules");
            DropForeignKey("Tests", "Module_Id", "Modules");
            DropForeignKey("Lessons", "Module_Id", "Modules");
            DropForeignKey("GroupModules", "ModuleId", "Modules");
            DropForeignKey("Users", "Group_Id", "Groups");
            DropForeignKey("GroupModules", "GroupId", "Groups");
            // Only the foreign-key indexes are dropped by name; primary keys go with their tables.
            DropIndex("dbo.SolvedTests", new[] { "User_Id" });
            DropIndex("dbo.SolvedTests", new[] { "Test_Id" });
            DropIndex("dbo.UserModules", new[] { "User_Id" });
            DropIndex("dbo.UserModules", new[] { "Module_Id" });
            DropIndex("dbo.Lessons", new[] { "Module_Id" });
            DropIndex("dbo.Tests", new[] { "Module_Id" });
            DropIndex("dbo.Questions", new[] { "Test_Id" });
            DropIndex("dbo.SolvedQuestions", new[] { "User_Id" });
            DropIndex("dbo.SolvedQuestions", new[] { "Question_Id" });
            DropIndex("dbo.Users", new[] { "Group_Id" });
            DropIndex("dbo.GroupModules", new[] { "ModuleId" });
            DropIndex("dbo.GroupModules", new[] { "GroupId" });
            // With every foreign key gone, the drop order no longer matters; Modules is dropped
            // before Tests here without error.
            DropTable("dbo.UserLogs");
            DropTable("dbo.SolvedTests");
            DropTable("dbo.UserModules");
            DropTable("dbo.Lessons");
            DropTable("dbo.Modules");
            DropTable("dbo.Tests");
            DropTable("dbo.Questions");
            DropTable("dbo.SolvedQuestions");
            DropTable("dbo.Users");
            DropTable("dbo.Groups");
            DropTable("dbo.GroupModules");
        }
    }
}
