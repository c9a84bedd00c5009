/*
 * Handles sign-in, sign-out, account creation and password recovery, and leaves credential checks,
 * user lookup, mail and token checks to the account service. Each GET/POST pair shares a nullable
 * result flag: the POST redirects back with result=false on failure, and the GET puts the flag in
 * ViewBag.Result for the view. Password recovery runs in order: ResetPassword finds the user and
 * mails them, Confirmation shows a masked address, and ResetPasswordByUser checks the token on
 * both GET and POST before the service sets the new password.
 */
using Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using Data.Models;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using Data.Enums;
using Core.Authorization.Attributes;
using Core.ViewModels.Account.Register;
using AutoMapper;

namespace Core.Controllers
{
    public class AccountController : Controller
    {
        private readonly IAccountService _accountService;
        private readonly IAdminService _adminService;
        private readonly IMapper _mapper;

        public AccountController(IAccountService accountService, IAdminService adminService, IMapper mapper)
        {
            _accountService = accountService;
            _adminService = adminService;
            _mapper = mapper;
        }

        [HttpGet]
        [AllowAnonymous]
        public virtual ActionResult Login(bool? result)
        {
            // Null means the page was opened directly rather than after a failed attempt.
            ViewBag.Result = result;

            if(HttpContext.User.Identity.IsAuthenticated)
            {
                // nameof gives "HomeController", and stripping "Controller" leaves the route name
                // "Home".
                return RedirectToAction("Index", nameof(HomeController).Replace("Controller", ""));
            }

            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public virtual ActionResult Login(User user)
        {
            var result = _accountService.Login(user.Login, user.Password, Response);

            if (result)
            {
                // The posted model carries only credentials, so the stored user is loaded again to
                // read its role.
                user = _accountService.GetUserByLogin(user.Login);
                // Only Student sign-ins are logged through the admin service, with the login as
                // the single log entry.
                if (user.Role.Equals("Student"))
                {
                    List<string> logs = new List<string> { user.Login };
                    _adminService.GenerateLog(user.Login, AdminUserLogsMessageType.Login, logs);
                }

                return RedirectToAction("Index", "Home");
            }

            return RedirectToAction("Login", new { result = false });
        }

        [HttpGet]
        [Core.Authorization.Attributes.Authorize(Roles = "SuperAdmin")]
        public virtual ActionResult Register(bool? result)
        {
            ViewBag.Result = result;

            var viewModel = new AccountRegisterViewModel
            {
                User = new User()
            };

            // The role is checked again inside the action, and any other user gets the Login view
            // rendered in place rather than a redirect.
            if (this.User.IsInRole("SuperAdmin"))
            {
                viewModel.Groups = _accountService.GetAllGroups();
            }
            else
            {
                return View("Login");
            }

            return View(viewModel);
        }

        [Core.Authorization.Attributes.Authorize(Roles = "SuperAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult Register(AccountRegisterViewModel viewModel)
        {
            viewModel.Groups = viewModel.User.Role == "SuperAdmin" ? null : viewModel.Groups;

            var result = _accountService.Register(viewModel.User, viewModel.GroupName);

            if (result)
            {
                // On success the browser goes to the student list for the first letter of the new
                // last name, so LastName must not be empty; "Nowak" opens letter 'N'.
                var lastNameLetter = viewModel.User.LastName[0];
                return RedirectToAction("GetUserByLastNameLetter", "Student", new { letter = lastNameLetter });
            }

            return RedirectToAction("Register", new { result = false });
        }

        [HttpGet]
        public virtual ActionResult LogOut()
        {
            // Ends and empties the server session, then clears forms authentication, so the next
            // request arrives anonymous.
            HttpContext.Session.Abandon();
            HttpContext.Session.Clear();
            HttpContext.Session.RemoveAll();
            FormsAuthentication.SignOut();

            return RedirectToAction("Login");
        }

        [HttpGet]
        public virtual ActionResult ResetPassword(bool? result)
        {
            ViewBag.Result = result;

            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult ResetPassword(string login)
        {
            User user = _accountService.GetUserByLogin(login);

            // An unknown login is reported as result=false and no mail is attempted.
            if (user == null)
            {
                return RedirectToAction("ResetPassword", new { result = false });
            }

            try
            {
                _accountService.SendEmail(user);
            }
            catch (Exception)
            {
                return RedirectToAction("ResetPassword", new { result = true });
            }

            // The address travels as a route value, and model binding turns it back into the User
            // parameter of Confirmation.
            return RedirectToAction("Confirmation", new { user.Email });
        }

        [HttpGet]
        public virtual ActionResult Confirmation(User user)
        {
            string email = user.Email;
            var splitEmail = email.Split('@');

            char firstChar = splitEmail[0][0];
            string hiddenChars = string.Concat(Enumerable.Repeat("*", splitEmail[0].Length - 1));

            var result = $"{firstChar}{hiddenChars}@{splitEmail[1]}";
            // The cast selects the View(object model) overload, because a bare string would be
            // read as a view name.
            return View((object)result);
        }

        [HttpGet]
        [AllowAnonymous]
        public virtual ActionResult ResetPasswordByUser(string token, int userId)
        {
            // The token and user id from the mailed link must pass the service check before the
            // form is shown.
            var result = _accountService.CheckIfUserCanResetPassword(token, userId);

            ViewBag.Result = result;

            if (result)
            {
                User user = _accountService.GetUserById(userId);
                return View(user);
            }

            return RedirectToAction("ResetError");
        }

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public virtual ActionResult ResetPasswordByUser(User user)
        {
            // The token is read from the raw request, not the bound User, and checked again, so
            // the POST cannot set a password without a valid token for that user id.
            var token = Request["token"];
            if (string.IsNullOrEmpty(token) || !_accountService.CheckIfUserCanResetPassword(token, user.Id))
            {
                return RedirectToAction("ResetError");
            }

            var result = _accountService.ResetPassword(user.Password, user.Id);
            if (result)
            {
                return RedirectToAction("Login");
            }

            return RedirectToAction("ResetError");
        }

        [HttpGet]
        [AllowAnonymous]
        public virtual ActionResult ResetError()
        {
            return View();
        }

        [System.Web.Mvc.Authorize]
        [HttpGet]
        public virtual ActionResult ChangePassword(bool? result)
        {
            ViewBag.Result = result;

            return View(_accountService.GetUserByLogin(User.Identity.Name));
        }

        [System.Web.Mvc.Authorize]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult ChangePassword(User user)
        {
            // The account comes from the signed-in identity, and only the password of the posted
            // model is used.
            var currentUser = _accountService.GetUserByLogin(User.Identity.Name);
            if (currentUser == null)
                return RedirectToAction("ChangePassword", new { result = false });

            var result = _accountService.ResetPassword(user.Password, currentUser.Id);
            if (result)
                return RedirectToAction("Index", "Home", new { result = true });

            else return RedirectToAction("ChangePassword", new { result = false });
        }
    }
}
