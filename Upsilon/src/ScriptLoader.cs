using System.IO;

namespace Upsilon
{
    /// <summary>
    /// Reads script files and modules from disk. Override it to load scripts from elsewhere.
    /// </summary>
    public class ScriptLoader
    {
        /// <summary>
        /// The folder in which modules are looked up, as '{name}.yup'.
        /// </summary>
        public string ModulesPath { get; set; } = "./";

        /// <summary>
        /// Gives the text of the file, or null when it can't be read.
        /// </summary>
        public virtual string LoadFile(string fileName)
        {
            try
            {
                return File.ReadAllText(fileName);
            }
            catch (IOException)
            {
                return null;
            }
            catch (System.UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the text of module 'name', or null when there is no such module.
        /// </summary>
        public virtual string LoadModule(string name)
        {
            return LoadFile(Path.Combine(ModulesPath, name + ".yup"));
        }
    }
}
