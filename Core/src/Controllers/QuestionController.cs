/*
 * Serves the question editor row partial to SuperAdmin and Admin users.
 */
using AutoMapper;
using Core.Authorization.Attributes;
using AuthorizeAttribute = Core.Authorization.Attributes.AuthorizeAttribute;
using Core.Services.Interfaces;
using Core.ViewModels.Question.QuestionEditorRow;
using System.Web.Mvc;

namespace Core.Controllers
{
    [Authorize(Roles = "SuperAdmin, Admin")]
    public class QuestionController : Controller
    {
        private readonly IQuestionService _questionService;
        private readonly IMapper _mapper;
        public QuestionController(IQuestionService questionService, IMapper mapper)
        {
            _questionService = questionService;
            _mapper = mapper;
        }

        [HttpGet]
        public virtual PartialViewResult QuestionEditorRow()
        {
            // Each call returns the partial view for a new, empty question row model, built
            // without any input or service call.
            return PartialView(new QuestionEditorRowQuestionViewModel());
        }
    }
}
