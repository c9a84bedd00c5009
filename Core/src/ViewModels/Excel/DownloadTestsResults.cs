namespace Core.ViewModels.Excel.DownloadTestsResultsViewModel
{
    public class ExcelDownloadTestsResultsViewModel
    {
        /// <summary>
        /// Whether the results of all tests are wanted rather than chosen ones.
        /// </summary>
        public bool AllTests { get; set; }
    }
}
