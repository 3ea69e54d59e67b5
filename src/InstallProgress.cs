namespace StuntmanLauncher;

/// <summary>
/// Progress of an operation, as a fraction where <c>Fraction</c> is known.
/// </summary>
public sealed record InstallProgress(InstallStep Step, double? Fraction, string Detail);
