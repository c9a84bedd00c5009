/*
 * Lets a SuperAdmin replace the single instruction text kept by the instruction service, and lets
 * any signed-in user fetch that text as a plain string.
 */
using Core.Services.Interfaces;
using System.Web.Mvc;
using AutoMapper;
using Core.Authorization.Attributes;
using Core.ViewModels.Instruction;

namespace Core.Controllers
{
    public class InstructionController : Controller
    {
        private readonly IInstructionService _instructionService;
        private readonly IMapper _mapper;

        public InstructionController(IInstructionService instructionService, IMapper mapper)
        {
            _instructionService = instructionService;
            _mapper = mapper;
        }

        [Core.Authorization.Attributes.Authorize(Roles = "SuperAdmin")]
        [HttpGet]
        public virtual ActionResult Edit()
        {
            var content = _instructionService.Get();

            var viewModel = new InstructionEditViewModel
            {
                Content = content
            };

            return View(viewModel);
        }

        [Core.Authorization.Attributes.Authorize(Roles = "SuperAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        [ValidateInput(false)]
        public virtual ActionResult Edit(InstructionEditViewModel model)
        {
            // Request validation is off for this action so the content may contain markup; the
            // service returns an empty string on success and an error message otherwise, which
            // becomes the error notice.
            var result = _instructionService.Edit(model.Content);

            if (result == string.Empty) TempData["success"] = "Edytowano instrukcję";
            else TempData["error"] = result;

            return RedirectToAction("Index", "Home");
        }

        [System.Web.Mvc.Authorize]
        public virtual string Get()
        {
            // The text is returned as the raw response body, with no view.
            var instruction = _instructionService.Get();
            return instruction;
        }
    }
}
