namespace TinyIoC
{
#if TINYIOC_MINIMAL_REFLECTION
    using System.Diagnostics.CodeAnalysis;
#endif
#if !TINYIOC_LINQ
#endif
#if TINYIOC_NO_REFLECTION
    using System.Linq.Expressions;
#else
#endif

    // Disable the XML documentation warnings
#pragma warning disable 1591

    public enum DuplicateImplementationActions
    {
        RegisterSingle,
        RegisterMultiple,
        Fail
    }

    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }

    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }
}
