/*
 * Carries edited instruction content; AllowHtml lets MVC request validation accept markup in
 * Content.
 */
using System.Web.Mvc;

namespace Core.ViewModels.Instruction
{
    public class InstructionEditViewModel
    {
        [AllowHtml]
        public string Content { get; set; }
    }
}
