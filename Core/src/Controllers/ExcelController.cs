/*
 * Handles spreadsheet work for administrators: bulk user registration from an uploaded workbook,
 * download of test results as an .xls file, import of tests, and download of fixed template
 * workbooks. Upload actions pass the posted file to the Excel service. The results come back
 * either as a list of notifications rendered directly or as TempData messages shown after a
 * redirect to the form.
 */
using System;
using Core.ViewModels.Excel;
using System.IO;
using System.Web;
using System.Web.Mvc;
using Core.Authorization.Attributes;
using AuthorizeAttribute = Core.Authorization.Attributes.AuthorizeAttribute;
using Core.ViewModels.Excel.RegisterUsers;
using OfficeOpenXml;
using System.Linq;
using System.Collections.Generic;
using AutoMapper;
using Core.ViewModels.Excel.DownloadTestsResultsViewModel;
using Data.Models;
using Core.Services.Interfaces;

namespace Core.Controllers
{
    public class ExcelController : Controller
    {
        private readonly IExcelService _excelService;
        private readonly IMapper _mapper;

        public ExcelController(IExcelService excelService, IMapper mapper)
        {
            _excelService = excelService;
            _mapper = mapper;
        }



        /// <summary>
        /// Renders the import page with a list of notifications; the POST action reuses this view
        /// to show the outcome of the upload.
        /// </summary>
        [Authorize(Roles = "SuperAdmin")]
        public virtual ActionResult ImportUsers(List<ExcelRegisterUsersViewModel> notifications)
        {
            return View(notifications);
        }

        [Authorize(Roles = "SuperAdmin")]
        [HttpPost]
        public virtual ActionResult ImportUsers(HttpPostedFileBase fileToImport)
        {
            List<ExcelRegisterUsersViewModel> resultsArray = new List<ExcelRegisterUsersViewModel>();

            // Any file name containing ".xlsx" or ".xls" is accepted. A missing file or any other
            // name gives one failure notification and no registration.
            if (fileToImport != null && (fileToImport.FileName.Contains(".xlsx") || fileToImport.FileName.Contains(".xls")))
            {
                try
                {
                    // The package wraps the upload stream and is disposed once reading and
                    // registration finish, even when they throw.
                    using (ExcelPackage package = new ExcelPackage(fileToImport.InputStream))
                    {
                        var users = _excelService.GetUsersFromExcel(fileToImport, package);
                        resultsArray = _excelService.RegisterFromExcel(users);
                        // The empty-sheet notice is added after registration, to the list the
                        // service returned.
                        if (users.Count == 0)
                            resultsArray.Add(new ExcelRegisterUsersViewModel() { Notfification = "Nie dodano żadnego konta", Succeded = false });
                    }
                }
                catch (Exception)
                {
                    // If reading or registering throws, resultsArray has not been replaced yet, so
                    // the page shows only this notification.
                    resultsArray.Add(new ExcelRegisterUsersViewModel() { Notfification = "Niedopuszczalna wartość", Succeded = false });
                }
            }
            else
            {
                resultsArray.Add(new ExcelRegisterUsersViewModel() { Notfification = "Niedopuszczalna wartość", Succeded = false });
            }

            return View("ImportUsers", resultsArray);

        }

        [Authorize(Roles = "SuperAdmin")]
        [HttpGet]
        public virtual ActionResult DownloadTestsResults(bool? result)
        {
            // A null result means a plain visit; false comes from the POST action when no workbook
            // could be built.
            ViewBag.Result = result;
            var viewModel = new ExcelDownloadTestsResultsViewModel() { AllTests = false };
            return View(viewModel);
        }

        [Authorize(Roles = "SuperAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult DownloadTestsResults(ExcelDownloadTestsResultsViewModel viewModel)
        {
            var workbook = _excelService.GetTestsResultsWorkbook(viewModel.AllTests);
            // A null workbook sends the user back to the form with result=false instead of
            // returning a file.
            if (workbook == null)
                return RedirectToAction(nameof(DownloadTestsResults), new { result = false });

            using (var stream = new MemoryStream())
            {
                workbook.Write(stream);
                // ToArray copies the bytes before the stream is disposed, so the file content
                // outlives the using block.
                return File(stream.ToArray(), "application/vnd.ms-excel", "wyniki_testow.xls");
            }
        }

        [Authorize(Roles = "SuperAdmin, Admin")]
        [HttpGet]
        public virtual ActionResult ImportTest()
        {
            return View();
        }

        [Authorize(Roles = "SuperAdmin, Admin")]
        [HttpPost]
        public virtual ActionResult ImportTest(HttpPostedFileBase fileToImport, bool addToExisting)
        {
            List<string> errors = new List<string>();
            // A missing file puts this message first, so the check below stores the list as
            // errors.
            if (fileToImport == null)
            {
                errors.Add("Wybierz plik");
            }
            else
            {
                errors = _excelService.SaveTestFromExcel(fileToImport, addToExisting).ToList();
            }
            // Only the first entry is checked: if it is not an empty string, the whole list goes
            // to TempData as errors; otherwise the success message is set.
            if (errors[0] != string.Empty)
                TempData["ExcelErrorMessage"] = errors;
            else
                TempData["ExcelSuccessMessage"] = "Dodano test/testy!";

            return RedirectToAction("ImportTest");
        }


        [Authorize(Roles = "SuperAdmin, Admin")]
        [HttpGet]
        public virtual ActionResult GetTemplateToImportUsers(HttpPostedFileBase fileToImport)
        {
            // Mono's TransmitFile does not resolve "~", so the path is mapped first; the third
            // argument sets the file name the browser saves.
            string filePath = "~/Content/excel_templates/ImportowaniUzytkownicy.xlsx";

            return File(Server.MapPath(filePath), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "ImportowaniUzytkownicy.xlsx");
        }

        [Authorize(Roles = "SuperAdmin, Admin")]
        [HttpGet]
        public virtual ActionResult GetTemplateToImportTest(HttpPostedFileBase fileToImport)
        {
            // This template is served the same way as the user template above, from the mapped
            // path under the excel_templates folder.
            string filePath = "~/Content/excel_templates/ImportowanyTest.xlsx";

            return File(Server.MapPath(filePath), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "ImportowanyTest.xlsx");
        }
    }
}
