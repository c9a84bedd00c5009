/*
 * Serves the start page, which sends signed-out visitors to the login page, and a partial view
 * showing the signed-in user's full name looked up by login.
 */
using Core.Services.Interfaces;
using System;
using System.Web.Mvc;
using AutoMapper;
using System.Security.Claims;
using Data.Models;

namespace Core.Controllers
{
    public class HomeController : Controller
    {
        private readonly IHomeService _homeService;
        private readonly IMapper _mapper;


        public HomeController(IHomeService homeService, IMapper mapper)
        {
            _homeService = homeService;
            _mapper = mapper;
        }

        [AllowAnonymous]
        public virtual ActionResult Index(bool? result)
        {

            ViewBag.Result = result;
            // The result flag is stored before this check, but only signed-in users see it;
            // everyone else is redirected to Account/Login.
            if (HttpContext.User.Identity.IsAuthenticated)
            {
                return View();
            }
            else
            {
                return RedirectToAction("Login", "Account");
            }
        }

        [Authorize]
        public virtual PartialViewResult CurrentUserFullName()
        {
            string login = User.Identity.Name;
            var user = _homeService.GetUserByLogin(login);
            // If no user matches the login, a fixed placeholder text is shown instead of a name.
            if(user!=null)
                ViewBag.CurrentUserFullName = user.FirstName + " " + user.LastName;
            else
                ViewBag.CurrentUserFullName = "Brak użytkownika";
            return PartialView();
        }
    }
}
