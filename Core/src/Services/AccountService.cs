/*
 * Handles user accounts: registration with hashed passwords, cookie-based sign-in, and password
 * reset by emailed token. The constructor creates a SuperAdmin account when none is stored,
 * registering it through Register and then mailing its details. Every write goes through the
 * shared unit of work and ends with Commit or UpdateDatabase. A reset starts in SendEmail, which
 * stores a random token on the user after the mail is sent. CheckIfUserCanResetPassword then
 * compares the token from the link, and ResetPassword stores the new hash and clears the token, as
 * a successful Login also does.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using System.Collections.Generic;
using System.Net;
using System.Configuration;
using Core.Infrastructure;
using Core.ViewModels.Account.Register;
using Core.Services.Interfaces;
using Data.Models;
using Newtonsoft.Json;
using Data.UnitOfWork;

namespace Core.Services
{
    public class AccountService : Service, IAccountService
    {
        private readonly IUnitOfWork _unitOfWork;

        public AccountService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
            // Seeding runs on every construction but only acts while no super admin is stored, so
            // it happens once per database unless that account is removed.
            if (!_unitOfWork.UserRepository.SuperAdminExists())
            {
                var model = new AccountRegisterViewModel()
                {
                    User = new User(),
                    Groups = new List<Group>()
                };
                model.User.Login = "superAdmin";
                model.User.Password = ConfigurationManager.AppSettings["superAdminPassword"];
                model.User.Role = "SuperAdmin";
                model.User.FirstName = "superAdmin";
                model.User.LastName = "superAdmin";
                model.User.Email = ConfigurationManager.AppSettings["mailAccount"];
                // The plain password is kept here because Register replaces User.Password with its
                // hash.
                string password = model.User.Password;
                // The mail below is sent whether or not Register accepts the account.
                Register(model.User, null);

                try
                {
                    MailMessage mail = new MailMessage();
                    SmtpClient smtpServer = new SmtpClient(ConfigurationManager.AppSettings["mailHost"]);
                    mail.From = new MailAddress(ConfigurationManager.AppSettings["mailAccount"], "System Egzaminacyjny");
                    mail.To.Add(ConfigurationManager.AppSettings["mailTo"]);
                    mail.Subject = "Admin information";
                    mail.Body = "Witam\nW związku z pierwszym uruchomieniem aplikacji zostało stworzone konto administratora\nLogin administratora: " + model.User.Login + "\nHasło administratora: ;" + password + "\nZe względów bezpieczeństwa prosimy nie podawać osobom nieupowaznionym logina oraz hasła\nZ poważniem\n Zespół Sigma";
                    mail.BodyEncoding = System.Text.Encoding.UTF8;
                    // Port 587 with EnableSsl makes SmtpClient switch to TLS before the account
                    // credentials are sent.
                    smtpServer.Port = 587;
                    smtpServer.UseDefaultCredentials = false;
                    smtpServer.EnableSsl = true;
                    smtpServer.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["mailAccount"], ConfigurationManager.AppSettings["mailPassword"]);
                    smtpServer.Send(mail);

                    //w przypadku braku połączenia aplikacja będzie działać dalej
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns false without saving when ValidateData rejects the user. The password is hashed
        /// before Add, so the caller's object ends up holding the hash. A group is attached only
        /// for the Student or Trainer role when a group name is given; if GetByName finds nothing,
        /// Group stays null. One Commit saves the user and the group link together.
        /// </summary>
        public bool Register(User user, string groupName)
        {
            if (!ValidateData(user))
            {
                return false;
            }
            user.Password = GetHashedPassword(user.Password);
            _unitOfWork.UserRepository.Add(user);

            if ((user.Role == "Student" || user.Role == "Trainer") && groupName != null)
            {
                Group group = _unitOfWork.GroupRepository.GetByName(groupName);
                user.Group = group;
            }
            _unitOfWork.Commit();
            return true;
        }

        /// <summary>
        /// Builds an unsaved User from an imported row with the password already hashed; nothing is
        /// added to the repository, so the caller must store it.
        /// </summary>
        public object CreateNewUser(Utilities.Excel.User.UserExcelModel user, string role)
        {
            User newUser = new User()
            {
                Login = user.Login,
                Password = GetHashedPassword(user.Password),
                FirstName = user.FirstName,
                LastName = user.LastName,
                Email = user.Email,
                Role = role,
            };
            return newUser;
        }


        /// <summary>
        /// After ValidateLoginData succeeds, the user is loaded again, and only Login, Role and Id
        /// are serialised into the ticket's user data, so no password hash travels in the cookie.
        /// The ticket expires after 30 minutes and is not persistent. Signing in also clears any
        /// pending reset token.
        /// </summary>
        public bool Login(string login, string password, System.Web.HttpResponseBase response)
        {
            if (!ValidateLoginData(login, password))
            {
                return false;
            }
            User user = GetUserByLogin(login);
            var tempUser = new User
            {
                Login = user.Login,
                Role = user.Role,
                Id = user.Id
            };

            var userJson = JsonConvert.SerializeObject(tempUser);

            var authTicket = new FormsAuthenticationTicket(1, user.Login, DateTime.Now,
                DateTime.Now.AddMinutes(30),
                false, userJson, FormsAuthentication.FormsCookiePath);

            var encTicket = FormsAuthentication.Encrypt(authTicket);
            var authCookie = new System.Web.HttpCookie(FormsAuthentication.FormsCookieName, encTicket);
            response.Cookies.Add(authCookie);

            DeleteToken(user);
            return true;
        }

        /// <summary>
        /// Archived users fail the same way as unknown logins, and PasswordHash.Check compares the
        /// given password against the stored hash.
        /// </summary>
        public bool ValidateLoginData(string login, string password)
        {
            User user = _unitOfWork.UserRepository.GetByLogin(login);

            if (user == null || user.IsArchived)
            {
                return false;
            }
            if (!PasswordHash.Check(password, user.Password))
            {
                return false;
            }
            return true;
        }

        private IList<SolvedTest> GetSolvedTestsByUserAccount(string login)
        {
            IList<SolvedTest> testsList = _unitOfWork.SolvedTestRepository.GetByUserLogin(login);

            return testsList;
        }

        /// <summary>
        /// Clearing Token makes an emailed reset link unusable after one successful reset. Any
        /// non-empty message from UpdateDatabase is reported as false.
        /// </summary>
        public bool ResetPassword(string password, int id)
        {
            User user = _unitOfWork.UserRepository.Get(id);
            if (user == null)
            {
                return false;
            }
            user.Password = GetHashedPassword(password);
            user.Token = null;
            _unitOfWork.UserRepository.Update(user);
            var updateError = UpdateDatabase(_unitOfWork);
            if (updateError != string.Empty)
                return false;
            return true;

        }

        public IList<Group> GetAllGroups()
        {
            return _unitOfWork.GroupRepository.GetAll().ToList();
        }

        public User GetUserByLogin(string login)
        {
            return _unitOfWork.UserRepository.GetByLogin(login);
        }

        /// <summary>
        /// The token is saved only after Send returns, so if sending throws, no token is stored and
        /// no link can match. The link carries the token and user id that
        /// CheckIfUserCanResetPassword later compares.
        /// </summary>
        public void SendEmail(User user)
        {
            MailMessage mail = new MailMessage();
            SmtpClient smtpServer = new SmtpClient(ConfigurationManager.AppSettings["mailHost"]);
            mail.From = new MailAddress(ConfigurationManager.AppSettings["mailAccount"], "System Egzaminacyjny");
            mail.To.Add(user.Email);
            string token = GenerateToken(127);
            mail.Subject = "Reset hasła";
            mail.IsBodyHtml = true;
            mail.Body = "Witam, Panie/i " + user.FirstName + "<br/>Oto link do zmiany hasła:<br/><a href=' " + Constants.SiteUrl + "/Account/ResetPasswordByUser?token=" + token + "&userId=" + user.Id.ToString() + "'>Kliknij, aby zresetować</a> <br/>Jeżeli nie prosiłeś/łaś o jego wysyłanie, zignoruj tę wiadomość <br/>Zespół Sigma";
            mail.BodyEncoding = System.Text.Encoding.UTF8;
            smtpServer.Port = 587;
            smtpServer.UseDefaultCredentials = false;
            smtpServer.EnableSsl = true;
            smtpServer.Credentials = new NetworkCredential(ConfigurationManager.AppSettings["mailAccount"], ConfigurationManager.AppSettings["mailPassword"]);
            smtpServer.Send(mail);
            SaveToken(user.Id, token);
        }

        public User GetUserById(int userId)
        {
            return _unitOfWork.UserRepository.Get(userId);
        }

        /// <summary>
        /// A null Token never matches. An unknown id leaves user null, and the exception from
        /// reading its Token is caught and reported as false.
        /// </summary>
        public bool CheckIfUserCanResetPassword(string token, int userId)
        {
            try
            {
                var user = _unitOfWork.UserRepository.Get(userId);
                if (user.Token != null && user.Token == token)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public string GetHashedPassword(string password)
        {
            return PasswordHash.Hash(password);
        }

        /// <summary>
        /// Rejects a blank login or password, a login already taken, and an email already in use.
        /// </summary>
        private bool ValidateData(User user)
        {
            User getResult = _unitOfWork.UserRepository.GetByLogin(user.Login);
            if (string.IsNullOrWhiteSpace(user.Login) || string.IsNullOrWhiteSpace(user.Password))
            {
                return false;
            }
            if (getResult != null)
            {
                return false;
            }
            if(_unitOfWork.UserRepository.GetByEmail(user.Email) != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each random byte picks a character by its remainder modulo the set's length; with a
        /// 62-character set, byte 200 gives index 200 % 62 = 14.
        /// </summary>
        private string GenerateToken(int length)
        {
            var bytes = new byte[length];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(bytes);
            }
            return new string(bytes.Select(b => Constants.Chars[b % Constants.Chars.Length]).ToArray());
        }
        /// <summary>
        /// Reloads the user by id and commits at once, so the token is stored before SendEmail
        /// returns.
        /// </summary>
        private void SaveToken(int userId, string token)
        {
            User user = _unitOfWork.UserRepository.Get(userId);
            user.Token = token;
            _unitOfWork.Commit();
        }
        /// <summary>
        /// Commits immediately, which also saves any other pending change tracked by the unit of
        /// work.
        /// </summary>
        private void DeleteToken(User user)
        {            
            user.Token = null;
            _unitOfWork.Commit();
        }
    }
}
