namespace Core.Infrastructure.CustomServiceResponses.LessonService
{
    /// <summary>
    /// One message per imported file, split by outcome.
    /// </summary>
    public class ImportFromFilesResponse
    {
        public string[] Errors { get; set; }
        public string[] Successes { get; set; }
    }
}
