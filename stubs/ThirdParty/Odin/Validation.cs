// Stand-in for the Odin inspector's validation (Sirenix.OdinInspector: ISelfValidator,
// SelfValidationResult): a component checks itself and reports errors into the result.
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    public interface ISelfValidator
    {
        void Validate(SelfValidationResult result);
    }

    public class SelfValidationResult
    {
        private readonly List<string> _errors = new List<string>();

        public IReadOnlyList<string> Errors => _errors;

        public void AddError(string message)
        {
            _errors.Add(message);
        }
    }
}
