/*
 * Declares spreadsheet import and export: reading users from an uploaded file and registering
 * them, importing tests, and producing a test-results workbook in NPOI's HSSF (.xls) format.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Core.Services.Utilities.Excel.User;
using Core.ViewModels.Excel.RegisterUsers;
using Data.Models;
using NPOI.HSSF.UserModel;
using OfficeOpenXml;

namespace Core.Services.Interfaces
{
    public interface IExcelService : IService
    {
        List<ExcelRegisterUsersViewModel> RegisterFromExcel(List<UserExcelModel> users);
        /// <summary>
        /// Takes both the uploaded file and an EPPlus ExcelPackage, which is that library's handle
        /// on an .xlsx workbook.
        /// </summary>
        List<UserExcelModel> GetUsersFromExcel(HttpPostedFileBase fileToImport, ExcelPackage package);
        DateTime CheckCorrectnessOfDate(string date);
        Group GetGroupById(int groupId);
        IList<string> SaveTestFromExcel(HttpPostedFileBase fileToImport, bool addToExisting);
        /// <summary>
        /// Returns null when the workbook cannot be built.
        /// </summary>
        HSSFWorkbook GetTestsResultsWorkbook(bool allTests);
    }
}
