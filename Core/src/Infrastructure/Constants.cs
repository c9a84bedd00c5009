/*
 * Holds application-wide settings: file host addresses, the site's base URL, a character set, and
 * the test size and timing values read by the test services.
 */
using System.Web;
using System.Web.UI;

namespace Core.Infrastructure
{
    public static class Constants
    {
        // Ftp Properties
        public const string FtpAddress = "http://files.example/exam_files";
        public const string FtpHostAddress = "files.example";

        public static readonly string SiteUrl = $"{HttpContext.Current.Request.Url.Scheme}://{HttpContext.Current.Request.Url.Host}{(HttpContext.Current.Request.Url.Port == 80 ? string.Empty : ":" + HttpContext.Current.Request.Url.Port)}{HttpContext.Current.Request.ApplicationPath}";
        public static readonly string Chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        public static bool LessonTimeAvailability { get; set; } = true;

        public static readonly string TestImagesPath = "/Content/images/test_images/";

        public static int TimeToSolveTest = 45;

        /// <summary>
        /// RandomizeQuestionsIfNeeded draws at most this many questions, and SaveSolvedTest caps
        /// MaxPoints at it.
        /// </summary>
        public static int NumberOfQuestionsInTest = 30;
    }
}
