/*
 * Two enumerations listing the fallback choices for failed named resolution and for unregistered
 * resolution.
 */
namespace TinyIoC;

public enum NamedResolutionFailureActions
{
    AttemptUnnamedResolution = 0,
    Fail = 1
}

public enum UnregisteredResolutionActions
{
    AttemptResolve = 0,
    Fail = 1,
    GenericsOnly = 2
}
