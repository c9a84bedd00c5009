/*
 * Manages course lessons: it creates, edits, deletes and lists lesson records, tracks how far each
 * student has read, and imports .docx files as HTML lessons. Imported or edited HTML is scanned
 * for img tags. Images embedded as base64 data URIs are uploaded to an SFTP server and their src
 * is rewritten to a public URL. Stored images that the new HTML no longer references are deleted
 * from the server. All database work goes through the shared unit of work, and nothing is saved
 * until Commit is called. When a lesson is imported, its row is created first so that the image
 * conversion can look the lesson up by id.
 */
using AutoMapper;
using Core.Infrastructure.CustomServiceResponses.LessonService;
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Core.ViewModels.Lesson.EditLesson;
using Core.ViewModels.Lesson.GetStudentLessons;
using Core.ViewModels.Lesson.GetAllLessons;
using Data.Enums;
using Data.Models;
using Data.Repositories.GenericRepository;
using Data.UnitOfWork;
using DocumentFormat.OpenXml.Packaging;
using HtmlAgilityPack;
using OpenXmlPowerTools;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Core.Services
{
    /// <summary>
    /// Every public method returns a status object or plain data instead of throwing for expected
    /// failures, such as a missing group or module or a duplicate lesson name.
    /// </summary>
    public class LessonService : Service, ILessonService
    {
        /// <summary>
        /// Shared by every method for repository access; a change to any tracked entity is saved
        /// only by the next Commit on this object, whichever method calls it.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Used only to turn Lesson and Test entities into the student-facing view models.
        /// </summary>
        private readonly IMapper _mapper;

        public LessonService(IUnitOfWork unitOfWork, IMapper mapper)
        {
            _unitOfWork = unitOfWork;
            _mapper = mapper;
        }

        /// <summary>
        /// Checks run in order: group, module, the group-module link, a duplicate name within the
        /// module, then minutes; the first failure is returned. Minutes are inclusive 0–1000, so
        /// 1000 passes and 1001 is rejected. The document body starts out as the lesson name until
        /// the lesson is edited or imported.
        /// </summary>
        public ServiceResponse AddLesson(string lessonName, string groupName, int minutes, int moduleId)
        {
            var group = _unitOfWork.GroupRepository.GetByName(groupName);

            if (group == null)
            {
                return new ServiceResponse(ResponseType.Error, "Nie znaleziono grupy");
            }

            var module = _unitOfWork.ModuleRepository.Get(moduleId);

            if (module == null)
            {
                return new ServiceResponse(ResponseType.Error, "Nie znaleziono modułu");
            }

            // The group must already be linked to the module; a module that exists but is not
            // assigned to this group is rejected here.
            var groupModule = group.GroupModules.SingleOrDefault(g => g.ModuleId == module.Id && g.GroupId == group.Id);

            if (groupModule == null)
            {
                return new ServiceResponse(ResponseType.Error, "Nie znaleziono modułu grupy");
            }

            var lesson = _unitOfWork.LessonRepository.GetByNameAndModuleId(lessonName, moduleId);

            if (lesson != null)
            {
                return new ServiceResponse(ResponseType.Error, "Istnieje już lekcja o takiej nazwie w tym module");
            }

            if (minutes < 0 || minutes > 1000)
            {
                return new ServiceResponse(ResponseType.Error, "Niepoprawny zakres minut (dopuszczalny 0-1000)");
            }

            var newLesson = new Lesson
            {
                Name = lessonName,
                Module = module,
                LessonsDocument = lessonName,
                TimeForLessonInMinutes = minutes
            };

            _unitOfWork.LessonRepository.Add(newLesson);

            try
            {
                // A failed commit is reported as an error response instead of an exception; the
                // lesson stays added in the unit of work.
                _unitOfWork.Commit();
            }
            catch (Exception)
            {
                return new ServiceResponse(ResponseType.Error, "Błąd podczas zapisu do bazy");
            }

            return new ServiceResponse(ResponseType.Ok, "Dodano nową lekcję");
        }

        /// <summary>
        /// Returns 0 when the user has no progress record for the module; 0 is the same "nothing
        /// read yet" value that GetAvailableLessons checks.
        /// </summary>
        public int GetLastReadLessonIdByModuleIdAndUserId(string login, int moduleId)
        {
            var userId = _unitOfWork.UserRepository.GetByLogin(login).Id;

            var userMod = _unitOfWork.UserModuleRepository.GetByUserIdModuleId(userId, moduleId);

            return userMod?.LastReadLessonId ?? 0;
        }

        /// <summary>
        /// Returns false both when no lesson has the id and when removing or committing throws;
        /// ImportFromFile uses it to roll back a half-imported lesson.
        /// </summary>
        public bool DeleteLesson(int lessonId)
        {
            try
            {
                var lesson = _unitOfWork.LessonRepository.Get(lessonId);
                if (lesson == null) return false;
                _unitOfWork.LessonRepository.Remove(lesson);

                _unitOfWork.Commit();

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Sorting and paging are passed to the repository; Page and PageSize come straight from
        /// the view model.
        /// </summary>
        public List<Lesson> GetAllLessons(LessonGetAllLessonsViewModel model, AdminGetLessonsSortBy orderBy)
        {
            return _unitOfWork.LessonRepository.GetAll(orderBy, model.Page, model.PageSize).ToList();
        }

        public List<Lesson> GetAllModuleLessons(int moduleId, LessonGetAllLessonsViewModel model, AdminGetLessonsSortBy orderBy)
        {
            var lessons = _unitOfWork.LessonRepository.GetByModuleId(orderBy, moduleId, model.Page, model.PageSize);

            return lessons.ToList();
        }

        public int GetAllLessonsCount()
        {
            return _unitOfWork.LessonRepository.GetAllCount();
        }

        public int GetAllLessonsCount(int moduleId)
        {
            return _unitOfWork.LessonRepository.GetAllCountByModuleId(moduleId);
        }

        public List<string> GetAllGroupNames()
        {
            var groupList = _unitOfWork.GroupRepository.GetAllGroupsNames();

            return groupList.ToList();
        }

        /// <summary>
        /// Group-module links are filtered in memory after fetching all of them, and each module is
        /// then loaded by id in turn; the result keeps the order of the links.
        /// </summary>
        public List<Data.Models.Module> GetAllModulesForGroup(string groupName)
        {
            var group = _unitOfWork.GroupRepository.GetByName(groupName);

            var groupModules = _unitOfWork.GroupModuleRepository.GetAll().Where(g => g.GroupId == group.Id).ToList();

            var modulesList = new List<Data.Models.Module>();

            foreach (var groupModule in groupModules)
            {
                var module = _unitOfWork.ModuleRepository.Get(groupModule.ModuleId);

                modulesList.Add(module);
            }

            return modulesList;
        }

        public Lesson GetLessonById(int lessonId)
        {
            return _unitOfWork.LessonRepository.Get(lessonId);
        }

        /// <summary>
        /// The image conversion runs before the lesson is changed, because it reads the document
        /// still stored on the lesson to find which old images to delete. Assigning LessonsDocument
        /// first would make that comparison use the new text.
        /// </summary>
        public ServiceResponse<string> EditLesson(LessonEditLessonViewModel model)
        {
            try
            {
                var lessonsDocument = ConvertFromHtmlBase64ImgToHtmlFtpImg(model.LessonsDocument, model.Id);

                if (lessonsDocument.ResponseType == ResponseType.Error)
                {
                    return new ServiceResponse<string>(ResponseType.Error, "Podczas zapisu lekcji wystąpił błąd. Spróbuj ponownie.");
                }

                var lesson = _unitOfWork.LessonRepository.Get(model.Id);

                // Only the name, the minutes and the converted document are changed; other lesson
                // fields keep their stored values.
                if (lesson.Name != model.Name)
                {
                    lesson.Name = model.Name;
                }

                lesson.TimeForLessonInMinutes = model.TimeForLessonInMinutes;

                lesson.LessonsDocument = lessonsDocument.ResponseContent;
                _unitOfWork.Commit();

                return new ServiceResponse<string>(ResponseType.Ok, "Lekcja została zaktualizowana.");
            }
            catch (Exception e)
            {
                return new ServiceResponse<string>(ResponseType.Error, "Podczas zapisu lekcji wystąpił błąd. Spróbuj ponownie.");
            }
        }

        /// <summary>
        /// Takes lesson HTML that may contain base64 data-URI images and returns it with each such
        /// image uploaded and its src replaced by a server URL. The module and lesson names build
        /// the server folder, for example /ModuleA/Lesson1/. One SFTP connection is opened and used
        /// for both deletions and uploads.
        /// </summary>
        public ServiceResponse<string> ConvertFromHtmlBase64ImgToHtmlFtpImg(string description, int lessonId)
        {
            // Empty input returns Ok before the lesson is loaded or the server is contacted.
            if (string.IsNullOrEmpty(description))
            {
                return new ServiceResponse<string>(ResponseType.Ok, "Treść lekcji jest pusta");
            }

            var lesson = _unitOfWork.LessonRepository.Get(lessonId);

            if (lesson == null)
            {
                return new ServiceResponse<string>(ResponseType.Error, "Nie znaleziono lekcji");
            }

            var moduleName = lesson.Module.Name;
            var lessonName = lesson.Name;

            var lessonOldDescription = lesson.LessonsDocument;

            HtmlDocument htmlDoc = new HtmlDocument();

            htmlDoc.LoadHtml(lessonOldDescription);

            // Collects every image src in the currently stored document; these are the candidates
            // for deletion.
            var oldFiles = htmlDoc.DocumentNode.Descendants("img")
                .Select(x => x.Attributes["src"].Value)
                .ToList();

            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(description);

            var client = ConnectToFtp();

            var images = htmlDocument.DocumentNode.Descendants("img").ToList();

            // This runs before the uploads, so it compares old sources only with the sources in
            // the submitted HTML. New base64 images can never match an old URL, and an old URL
            // that is still present is kept.
            DeleteUnusedImages(images, oldFiles, client);

            // Only sources beginning with "data:" are embedded images; images that already point
            // to a URL are left untouched.
            var imagesBase64 = images.Where(x => x.Attributes["src"].Value.StartsWith("data:"));

            foreach (var image in imagesBase64)
            {
                var imgSrc = image.Attributes["src"].Value;
                var ext = GetExtensionFromImgSrc(imgSrc);

                // The name joins a timestamp down to hundredths of a second with the image's
                // position in the document, so two images handled in the same instant still
                // differ. For example, the fourth image as a PNG ends in "-3.png".
                var fileName = $"img{DateTime.Now:yyyy-M-dd--HH-mm-ss-ff}-{images.IndexOf(image)}{ext}";
                var serverPath = $"/{moduleName}/{lessonName}/{fileName}";
                var imgUrl = 
                    $"http://lessons.example/atum_files{serverPath}";
                // A data URI has the form "data:image/png;base64,<payload>"; the part after the
                // first comma is the encoded file content.
                var base64 = imgSrc.Split(',')[1];

                SaveFileToFtp(base64, serverPath, client);

                // The node is changed in place, so OuterHtml below already holds the rewritten
                // sources.
                image.Attributes["src"].Value = imgUrl;
            }

            client.Disconnect();

            return new ServiceResponse<string>(ResponseType.Ok, "Konwersja przebiegła pomyślnie",
                htmlDocument.DocumentNode.OuterHtml);
        }

        /// <summary>
        /// An old file is deleted when no submitted image has exactly the same src string.
        /// </summary>
        private void DeleteUnusedImages(List<HtmlNode> images, List<string> oldFiles, SftpClient client)
        {
            foreach (var file in oldFiles)
            {
                if (images.All(x => x.Attributes["src"].Value != file) || images.Count == 0)
                {
                    DeleteFileFromFtp(file, client);
                }
            }
        }

        /// <summary>
        /// Turns a public image URL back into a server path by removing the base URL; for example,
        /// base + "/Mod/Les/a.png" gives "/Mod/Les/a.png".
        /// </summary>
        private void DeleteFileFromFtp(string fileUrl, SftpClient client)
        {
            const string baseUrl = "http://lessons.example/atum_files";

            // URLs that are null or do not start with the base URL plus a slash are ignored, so
            // external links and data URIs in old documents never cause a deletion.
            if (fileUrl == null || !fileUrl.StartsWith(baseUrl + "/", StringComparison.Ordinal))
                return;

            var filePath = fileUrl.Remove(0, baseUrl.Length);

            // Any path with a ".." segment, split on either kind of slash, is skipped without
            // touching the server.
            if (filePath.Split('/', '\\').Any(s => s == ".."))
                return;

            if(client.Exists(filePath)) client.DeleteFile(filePath);
        }

        /// <summary>
        /// Only the first 64 characters are checked, which hold the data-URI header.
        /// "data:image/jpeg;base64,..." gives ".jpg", "data:image/PNG;..." gives ".png", and any
        /// other type gives ".undefined".
        /// </summary>
        private string GetExtensionFromImgSrc(string imgSrc)
        {
            imgSrc = imgSrc.Substring(0, 64);

            if (imgSrc.Contains("image/jpg") || imgSrc.Contains("image/jpeg"))
            {
                return ".jpg";
            }

            else if (imgSrc.Contains("image/png") || imgSrc.Contains("image/PNG"))
            {
                return ".png";
            }

            return ".undefined";
        }

        /// <summary>
        /// The whole folder chain of the target path is created first, because the upload needs the
        /// folder to exist.
        /// </summary>
        private void SaveFileToFtp(string base64, string path, SftpClient client)
        {
            CreateDirectoryRecursivelyForFtp(client, GetDirectoryPathWithoutFile(path));

            var ms = new MemoryStream();

            ms.Write(Convert.FromBase64String(base64), 0, Convert.FromBase64String(base64).Length);

            // Writing leaves the stream positioned at its end; rewinding is needed or the upload
            // would read no bytes.
            ms.Position = 0;
            client.UploadFile(ms, path);
        }

        /// <summary>
        /// Unlike the base64 overload, this one ensures only the first path segment exists. For
        /// "/Mod/Les/a.png" it creates "Mod" but not "Mod/Les".
        /// </summary>
        private void SaveFileToFtp(byte[] content, string path, SftpClient client)
        {
            if (!client.Exists(GetDirectoryName(path)))
                client.CreateDirectory(GetDirectoryName(path));

            var ms = new MemoryStream();
            ms.Write(content, 0, content.Length);

            ms.Position = 0;
            client.UploadFile(ms, path);
        }

        /// <summary>
        /// If the posted stream is already a MemoryStream its buffer is copied out directly;
        /// otherwise it is first copied into a new one. The posted stream is disposed either way.
        /// </summary>
        private byte[] GetBytes(HttpPostedFileBase file)
        {
            using (var fileStream = file.InputStream)
            {
                var memoryStream = fileStream as MemoryStream;
                if (memoryStream == null)
                {
                    memoryStream = new MemoryStream();
                    fileStream.CopyTo(memoryStream);
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Account, password and host are read from the application settings on each call. The
        /// returned client is connected, and the caller must disconnect it.
        /// </summary>
        private SftpClient ConnectToFtp()
        {
            var ftpAccount = ConfigurationManager.AppSettings["ftpAccount"];
            var ftpPassword = ConfigurationManager.AppSettings["ftpPassword"];
            var ftpIp = ConfigurationManager.AppSettings["ftpIp"];

            var client = new SftpClient(ftpIp, 20, ftpAccount, ftpPassword);

            client.Connect();

            return client;
        }

        /// <summary>
        /// Returns the first non-blank segment of a slash-separated path: "/Mod/Les/a.png" gives
        /// "Mod".
        /// </summary>
        public string GetDirectoryName(string path)
        {
            var pathPart = path.Split('/')
                        .Where(x => !string.IsNullOrEmpty(x) && !string.IsNullOrWhiteSpace(x))
                        .ElementAt(0);

            return pathPart;
        }

        /// <summary>
        /// Cuts the path at its last slash: "/Mod/Les/a.png" gives "/Mod/Les". A path without any
        /// slash is returned unchanged, because index keeps the full length.
        /// </summary>
        public string GetDirectoryPathWithoutFile(string path)
        {
            var index = path.Length;

            for (int i = path.Length - 1; i >= 0; --i)
            {
                if (path[i].Equals('/'))
                {
                    index = i;
                    break;
                }
            }

            var s = path.Substring(0, index);

            return s;
        }

        /// <summary>
        /// Walks the path one segment at a time and builds a growing prefix. For "/Mod/Les" it
        /// checks "/Mod", then "/Mod/Les", creating each one the server reports as missing. A
        /// leading slash is removed first so that the first segment is not empty.
        /// </summary>
        private void CreateDirectoryRecursivelyForFtp(SftpClient client, string path)
        {
            string dirs = "";
            if (path[0] == '/')
            {
                path = path.Substring(1);
            }

            while (!string.IsNullOrEmpty(path))
            {
                var i = path.IndexOf('/');

                dirs += "/";
                if (i >= 0)
                {
                    dirs += path.Substring(0, i);
                    path = path.Substring(i + 1);
                }
                else
                {
                    dirs += path;
                    path = "";
                }

                // Missing paths show up as SftpPathNotFoundException and are created. A path that
                // exists but is a file raises a plain exception, which is not caught here and
                // reaches the caller.
                try
                {
                    var attr = client.GetAttributes(dirs);

                    if (!attr.IsDirectory)
                    {
                        throw new Exception("not directory");
                    }
                }
                catch (SftpPathNotFoundException e)
                {
                    client.CreateDirectory(dirs);
                }
            }
        }

        /// <summary>
        /// Progress is compared by lesson id, so it only moves forward. With LastReadLessonId 7,
        /// accepting lesson 5 changes nothing, and accepting lesson 9 sets it to 9. A missing
        /// progress record is created at the accepted lesson. Always returns true.
        /// </summary>
        public bool StudentAcceptReadingLesson(string userName, int lessonId)
        {
            var user = _unitOfWork.UserRepository.GetByLogin(userName);

            var lesson = _unitOfWork.LessonRepository.Get(lessonId);
            var module = lesson.Module;

            var userModule = _unitOfWork.UserModuleRepository.GetByUserIdModuleId(user.Id, module.Id);

            if (userModule != null)
            {
                if (userModule.LastReadLessonId < lesson.Id)
                {
                    userModule.LastReadLessonId = lesson.Id;

                    _unitOfWork.Commit();
                }
            }
            else
            {
                userModule = new UserModule
                {
                    LastReadLessonId = lesson.Id,
                    Module = module,
                    User = user
                };

                _unitOfWork.UserModuleRepository.Add(userModule);

                _unitOfWork.Commit();
            }

            return true;
        }

        /// <summary>
        /// Turns an uploaded .docx into an HTML fragment whose images are base64 data URIs, ready
        /// for ConvertFromHtmlBase64ImgToHtmlFtpImg. The extension check is exact and
        /// case-sensitive, so ".DOCX" is rejected.
        /// </summary>
        public ServiceResponse<string> ConvertToHtml(HttpPostedFileBase doc)
        {
            if (doc == null || doc.ContentLength == 0)
                return new ServiceResponse<string>(ResponseType.Error, "Nieprawidłowy plik");

            var fileName = Path.GetFileName(doc.FileName);

            var extension = Path.GetExtension(fileName);

            if (extension != ".docx")
                return new ServiceResponse<string>(ResponseType.Error, "Nieobsługiwany typ pliku. Należy dodać plik z rozszerzeniem docx");

            // A new GUID file name under the temp folder keeps concurrent uploads from writing
            // over each other.
            var path = Path.Combine(HttpContext.Current.Server.MapPath("~/Content/temp/"), Guid.NewGuid() + extension);

            if (File.Exists(path)) File.Delete(path);

            try
            {
                doc.SaveAs(path);
            }
            catch (Exception e)
            {
                return new ServiceResponse<string>(ResponseType.Error, "Błąd podczas tymczasowego zapisu pliku");
            }

            string fileContent = "";

            // The temp file is read back and deleted right away; all further work happens in
            // memory.
            var byteArray = File.ReadAllBytes(path);
            File.Delete(path);

            // The bytes go into an expandable MemoryStream because the document is opened for
            // editing, which a fixed-size buffer would not allow.
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(byteArray, 0, byteArray.Length);

                using (WordprocessingDocument wDoc = WordprocessingDocument.Open(mem, true))
                {
                    // ImageHandler turns each picture into an inline data URI instead of a
                    // separate file, so images travel inside the HTML.
                    var settings = new HtmlConverterSettings()
                    {
                        PageTitle = "",
                        FabricateCssClasses = false,
                        CssClassPrefix = "cls-",
                        RestrictToSupportedLanguages = false,
                        RestrictToSupportedNumberingFormats = false,
                        ImageHandler = ImageHandler
                    };

                    var html = HtmlConverter.ConvertToHtml(wDoc, settings).ToString();

                    var xmlDocument = new XmlDocument();

                    try
                    {
                        xmlDocument.LoadXml(html);
                        // The converter returns a whole XHTML page; only the inner markup of its
                        // first div, the document body, is kept. Markup that does not parse as XML
                        // ends in the conversion error.
                        fileContent = xmlDocument.GetElementsByTagName("div")[0].InnerXml;
                    }
                    catch (Exception e)
                    {
                        return new ServiceResponse<string>(ResponseType.Error, "Błąd podczas konwertowania");
                    }
                }
            }

            return new ServiceResponse<string>(responseType: ResponseType.Ok, responseContent: fileContent);
        }

        /// <summary>
        /// Builds the student's module page. The id of the last lesson marked Done, or 0 if none,
        /// is passed on to decide which tests are listed. An error from either lookup is returned
        /// with its message.
        /// </summary>
        public ServiceResponse<LessonGetStudentLessonsViewModel> GetStudentLessonsViewModel(int moduleId, string userName)
        {
            var availableLessons = GetAvailableLessons(moduleId, userName);

            if (availableLessons.ResponseType == ResponseType.Error)
                return new ServiceResponse<LessonGetStudentLessonsViewModel>(ResponseType.Error, availableLessons.Message);

            var lastDoneLesson =
                availableLessons.ResponseContent.LastOrDefault(x => x.Done);

            var lastDoneLessonId = lastDoneLesson == null ? 0 : lastDoneLesson.Id;

            var availableTests = GetAvailableLessonsTests(lastDoneLessonId, moduleId, userName);
            if (availableTests.ResponseType == ResponseType.Error)
                return new ServiceResponse<LessonGetStudentLessonsViewModel>(ResponseType.Error, availableTests.Message);

            var module = _unitOfWork.ModuleRepository.Get(moduleId);

            var viewModel = new LessonGetStudentLessonsViewModel
            {
                Lessons = availableLessons.ResponseContent,
                Tests = availableTests.ResponseContent,
                ModuleName = module.Name
            };

            return new ServiceResponse<LessonGetStudentLessonsViewModel>(ResponseType.Ok, viewModel);
        }

        /// <summary>
        /// Lists the tests that the repository returns for the last completed lesson. Results are
        /// copied in only for solved tests that have both an end date and a result; unfinished
        /// attempts show as unsolved.
        /// </summary>
        private ServiceResponse<List<LessonGetStudentLessonsTestViewModel>> GetAvailableLessonsTests(
            int lastDoneLessonId, int moduleId, string userName)
        {
            var user = _unitOfWork.UserRepository.GetByLogin(userName);

            if (user == null)
                return new ServiceResponse<List<LessonGetStudentLessonsTestViewModel>>(ResponseType.Error, "Nie znaleziono użytkownika");

            var availableTests = _unitOfWork.TestRepository.GetByLastDoneLessonId(lastDoneLessonId, userName);

            // No available tests gives an empty list with Ok, not an error.
            if (availableTests.Count == 0)
                return new ServiceResponse<List<LessonGetStudentLessonsTestViewModel>>(ResponseType.Ok, new List<LessonGetStudentLessonsTestViewModel>());

            var solvedTests = _unitOfWork.SolvedTestRepository.GetByUserIdModuleId(user.Id, moduleId);

            var viewModel = new List<LessonGetStudentLessonsTestViewModel>();

            foreach (var test in availableTests)
            {
                var testViewModel = _mapper.Map<LessonGetStudentLessonsTestViewModel>(test);

                var solvedTest = solvedTests.SingleOrDefault(x => x.Test.Id == test.Id);

                if (solvedTest != null && solvedTest.EndDate != null && solvedTest.Result != null)
                {
                    testViewModel.EndDate = solvedTest.EndDate;
                    testViewModel.MaxPoints = solvedTest.MaxPoints;
                    testViewModel.Result = solvedTest.Result;
                }

                viewModel.Add(testViewModel);
            }

            return new ServiceResponse<List<LessonGetStudentLessonsTestViewModel>>(ResponseType.Ok, viewModel);
        }

        /// <summary>
        /// Decides which lessons the student may see, in the order the repository returns them. A
        /// module with no lessons is an error. Without progress, only the first lesson is shown.
        /// With progress, every lesson up to the last read one is shown as Done. The next lesson is
        /// added only when every test placed after the last read lesson has been solved.
        /// </summary>
        private ServiceResponse<List<LessonGetStudentLessonsLessonViewModel>> GetAvailableLessons(int moduleId, string userName)
        {
            var user = _unitOfWork.UserRepository.GetByLogin(userName);

            if (user == null)
                return new ServiceResponse<List<LessonGetStudentLessonsLessonViewModel>>(ResponseType.Error, "Nie znaleziono użytkownika");

            var moduleLessons =
                _unitOfWork.LessonRepository.GetByModuleId(moduleId);

            if (moduleLessons.Count == 0)
                return new ServiceResponse<List<LessonGetStudentLessonsLessonViewModel>>(ResponseType.Error, "Nie znaleziono lekcji w tym module");

            var userModule =
                _unitOfWork.UserModuleRepository.GetByUserIdModuleId(user.Id, moduleId);

            var viewModel = new List<LessonGetStudentLessonsLessonViewModel>();
            var moduleTests =
                _unitOfWork.TestRepository.GetByModuleId(moduleId)
                .ToList();

            // A LastReadLessonId of 0 counts as "nothing read", the same as having no record.
            if (userModule != null && userModule.LastReadLessonId != 0)
            {
                var lessonViewModel = new LessonGetStudentLessonsLessonViewModel();

                // If LastReadLessonId matches none of the module's lessons, the loop adds every
                // lesson and marks none Done.
                for (int i = 0; i < moduleLessons.Count; ++i)
                {
                    lessonViewModel = _mapper.Map<LessonGetStudentLessonsLessonViewModel>(moduleLessons[i]);
                    viewModel.Add(lessonViewModel);

                    // When the last read lesson is reached, every entry added so far, including
                    // this one, is marked Done.
                    if (userModule.LastReadLessonId == moduleLessons[i].Id)
                        viewModel.ForEach(x => x.Done = true);

                    // The last lesson of the module has no following lesson, so the loop simply
                    // ends with every lesson Done.
                    if (userModule.LastReadLessonId == moduleLessons[i].Id && i < moduleLessons.Count - 1)
                    {
                        var moduleTestsAfter =
                            moduleTests
                                .Where(t => t.PreviousLessonId == moduleLessons[i].Id && t.Module?.Id == moduleId)
                                .ToList();

                        if (moduleTestsAfter == null)
                        {
                            lessonViewModel = _mapper.Map<LessonGetStudentLessonsLessonViewModel>(moduleLessons[i + 1]);
                            viewModel.Add(lessonViewModel);
                        }
                        else
                        {
                            // Counts how many tests after this lesson the user has solved. With no
                            // such tests the count is 0 of 0, so the next lesson unlocks at once.
                            // For example, with lessons 4, 5 and 6, last read 5, and one unsolved
                            // test after lesson 5, the list is 4 and 5 only.
                            var solvedTestsCount = 0;

                            foreach (var test in moduleTestsAfter)
                            {
                                var solved =
                                    _unitOfWork.SolvedTestRepository.GetSolvedByUserId(user.Id)
                                        .SingleOrDefault(st => st.Test == test);

                                if (solved != null)
                                    ++solvedTestsCount;
                            }

                            if (solvedTestsCount == moduleTestsAfter.Count)
                            {
                                lessonViewModel = _mapper.Map<LessonGetStudentLessonsLessonViewModel>(moduleLessons[i + 1]);
                                viewModel.Add(lessonViewModel);
                            }
                        }

                        // Lessons after the next one are never listed, even when their records
                        // exist.
                        break;
                    }
                }
            }
            else
            {
                var lessonViewModel = _mapper.Map<LessonGetStudentLessonsLessonViewModel>(moduleLessons[0]);
                viewModel.Add(lessonViewModel);

                // The first visit to a module writes an empty progress record, so this read path
                // also commits to the database.
                if (userModule == null)
                {
                    userModule = new UserModule
                    {
                        LastReadLessonId = 0,
                        Module = _unitOfWork.ModuleRepository.Get(moduleId),
                        User = user
                    };

                    _unitOfWork.UserModuleRepository.Add(userModule);
                    _unitOfWork.Commit();
                }
            }

            return new ServiceResponse<List<LessonGetStudentLessonsLessonViewModel>>(ResponseType.Ok, viewModel);
        }

        /// <summary>
        /// The module is loaded before the checks, but the empty-file check is reported first. Each
        /// file is imported on its own, so one failure does not stop the rest. The response is Ok
        /// even when every file failed, and per-file messages go into Errors or Successes.
        /// </summary>
        public ServiceResponse<ImportFromFilesResponse> ImportFromFiles(ViewModels.Lesson.ImportFromFiles.LessonImportFromFilesViewModel model)
        {
            var module = _unitOfWork.ModuleRepository.Get(model.Module.Id);

            if (model.Files == null || model.Files.Length == 0)
                return new ServiceResponse<ImportFromFilesResponse>(ResponseType.Error, "Nie dodano żadnych plików");

            if (module == null)
                return new ServiceResponse<ImportFromFilesResponse>(ResponseType.Error, "Nie znaleziono modułu");

            var errors = new List<string>();
            var successes = new List<string>();

            foreach (var file in model.Files)
            {
                var result = ImportFromFile(file, module);
                if (result.ResponseType == ResponseType.Error)
                    errors.Add(result.Message);
                else
                    successes.Add(result.Message);
            }

            var viewModel = new ImportFromFilesResponse
            {
                Errors = errors.ToArray(),
                Successes = successes.ToArray()
            };

            return new ServiceResponse<ImportFromFilesResponse>(ResponseType.Ok, viewModel);
        }

        /// <summary>
        /// The lesson name is the file name without extension, so "Intro.docx" becomes lesson
        /// "Intro". The row is saved before conversion because the image upload loads the lesson by
        /// id to build its server folder. If conversion or upload fails, the row is deleted again.
        /// </summary>
        private ServiceResponse ImportFromFile(HttpPostedFileBase file, Data.Models.Module module)
        {
            var fileName = Path.GetFileNameWithoutExtension(file.FileName);

            var lessonExistsAtModule = module.Lessons.Any(x => x.Name == fileName);

            if (lessonExistsAtModule)
                return new ServiceResponse(ResponseType.Error, $"Lekcja o nazwie {fileName} już istnieje");

            var addLessonResponse = AddLesson(fileName, module);
            if (addLessonResponse.ResponseType == ResponseType.Error)
                return new ServiceResponse(ResponseType.Error, "Błąd podczas zapisu do bazy lekcji " + fileName);

            var lesson = addLessonResponse.ResponseContent;

            var convertedResponse = ConvertToHtml(file);
            if (convertedResponse.ResponseType == ResponseType.Error)
            {
                DeleteLesson(lesson.Id);
                return new ServiceResponse(ResponseType.Error, $"Wystąpił błąd podczas konwertowania lekcji {fileName}: {convertedResponse.Message}");
            }

            var response = ConvertFromHtmlBase64ImgToHtmlFtpImg(convertedResponse.ResponseContent, addLessonResponse.ResponseContent.Id);
            if (response.ResponseType == ResponseType.Error)
            {
                DeleteLesson(lesson.Id);
                return new ServiceResponse(ResponseType.Error, "Wystąpił błąd podczas zapisywania danych na serwerze plików FTP");
            }

            // Replaces the placeholder document with the converted HTML; the Commit below saves
            // it.
            lesson.LessonsDocument = response.ResponseContent;

            _unitOfWork.Commit();
            return new ServiceResponse(ResponseType.Ok, $"Pomyślnie dodano lekcję {fileName}");
        }

        /// <summary>
        /// Saves a lesson whose document is the lesson name and whose time is left unset. The saved
        /// entity is returned so the caller can use its new Id.
        /// </summary>
        private ServiceResponse<Lesson> AddLesson(string lessonName, Data.Models.Module module)
        {
            var lesson = new Lesson
            {
                Module = module,
                Name = lessonName,
                LessonsDocument = lessonName
            };

            _unitOfWork.LessonRepository.Add(lesson);

            try
            {
                _unitOfWork.Commit();
                return new ServiceResponse<Lesson>(ResponseType.Ok, lesson);
            }
            catch
            {
                return new ServiceResponse<Lesson>(ResponseType.Error, "Błąd podczas tworzenia lekcji w bazie");
            }
        }

        /// <summary>
        /// Called by the HTML converter for each picture in the document. The content-type subtype
        /// picks an encoder: png, gif, bmp and jpeg are kept, tiff is re-encoded as gif and x-wmf
        /// as wmf. Any other type returns null.
        /// </summary>
        private XElement ImageHandler(ImageInfo imageInfo)
        {
            var contentType = imageInfo.ContentType.Split('/')[1].ToLower();

            ImageFormat imageFormat = null;

            if (contentType == "png")
                imageFormat = ImageFormat.Png;
            else if (contentType == "gif")
                imageFormat = ImageFormat.Gif;
            else if (contentType == "bmp")
                imageFormat = ImageFormat.Bmp;
            else if (contentType == "jpeg")
                imageFormat = ImageFormat.Jpeg;
            else if (contentType == "tiff")
            {
                contentType = "gif";
                imageFormat = ImageFormat.Gif;
            }
            else if (contentType == "x-wmf")
            {
                contentType = "wmf";
                imageFormat = ImageFormat.Wmf;
            }

            if (imageFormat == null)
                return null;

            string base64String = null;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Re-encodes the bitmap in the chosen format. An encoder failure raises
                    // ExternalException, and the image is then skipped by returning null.
                    imageInfo.Bitmap.Save(memoryStream, imageFormat);

                    byte[] byteArray = memoryStream.ToArray();

                    base64String = Convert.ToBase64String(byteArray);
                }
            }
            catch (ExternalException)
            {
                return null;
            }

            // The MIME type for the data URI comes from the system decoder whose format id matches
            // the chosen format. A tiff image is therefore labelled with the gif MIME type,
            // matching its new encoding.
            var codec = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == imageFormat.Guid);
            var mimeType = codec.MimeType;

            var imageSource = $"data:{mimeType};base64,{base64String}";

            // The img element keeps the converter's style and adds alt only when the document
            // gives alt text.
            var img = new XElement(Xhtml.img,
                         new XAttribute(NoNamespace.src, imageSource),
                         imageInfo.ImgStyleAttribute,
                         imageInfo.AltText != null ?
                             new XAttribute(NoNamespace.alt, imageInfo.AltText) : null);

            return img;
        }
    }
}
