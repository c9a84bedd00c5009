/*
 * Reads and overwrites the instruction HTML in one file. Get and Edit share the path, which the
 * hosting environment resolves once, when the class is first used.
 */
using System;
using System.IO;
using System.Web.Hosting;
using Core.Services.Interfaces;

namespace Core.Services
{
    /// <summary>
    /// Keeps the instruction as one HTML file under App_Data.
    /// </summary>
    public class InstructionService : Service, IInstructionService
    {
        private static readonly string InstructionPath = HostingEnvironment.MapPath("~/App_Data/instruction.html");

        public string Get()
        {
            // A missing file reads as empty, so the page works before the first save.
            return File.Exists(InstructionPath) ? File.ReadAllText(InstructionPath) : string.Empty;
        }

        public string Edit(string instruction)
        {
            try
            {
                File.WriteAllText(InstructionPath, instruction ?? string.Empty);
            }
            catch (Exception)
            {
                // Edit returns an error text on failure and an empty string on success, so callers
                // test for emptiness.
                return "Błąd podczas zapisu instrukcji!";
            }
            return string.Empty;
        }
    }
}
