/*
 * Wraps an antispam database compiler so that callers pass only a destination directory.
 * CompileBases joins that directory with the output file name fixed at construction, and passes
 * the source and the joined path on. It returns the TemporaryDirectory the compiler hands back.
 */
using System.IO;
using Enterprise.Common;
using Enterprise.Common.Aop;
using Enterprise.Common.Localizing;
using Enterprise.Common.Logging;
using Enterprise.Common.Scanning;
using Enterprise.Common.Utilities;
using Enterprise.Scanning.Antispam;
using Enterprise.Updater.Tasks;

namespace Updater.BusinessRules.SecurityForExchange
{
    public sealed class AntispamCompiler : IAntispamCompiler
    {
        public AntispamCompiler(IAntispamDataBaseCompiler compiler, [NotEmpty] string outputFilename)
        {
            _compiler = compiler;
            _outputFilename = outputFilename;
        }

        public TemporaryDirectory CompileBases([NotEmpty] string source, [NotEmpty] string destination)
        {
            // For example, destination "bases" and output name "out.bin" give the target path
            // "bases\out.bin" on Windows.
            return _compiler.CompileDataBase(source, Path.Combine(destination, _outputFilename));
        }

        private readonly IAntispamDataBaseCompiler _compiler;
        private readonly string _outputFilename;
    }
}
