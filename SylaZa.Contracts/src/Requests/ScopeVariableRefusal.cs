using SylaZa.Contracts.Collections;
using SylaZa.Contracts.Environments;

namespace SylaZa.Contracts.Requests;

// Why a variable of an inline scope was refused.
public enum ScopeVariableRefusal
{
    /// <summary>
    /// Same meanings as RequestRefusal's InvalidVariableName and VariableNameTaken, but 0 and 1
    /// here against 13 and 14 there; convert by name.
    /// </summary>
    Invalid = 0,
    Taken = 1,
}
