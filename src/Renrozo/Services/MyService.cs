namespace Renrozo.Services;

/// <summary>
/// Example Service class. All Services must follow this structure.
/// Services take the form of interfaces to support testing, dependency injection, and alternative repositories/datasources.
/// </summary>
public interface IMyService
{
}

/// <summary>
/// Concrete implementation of IMyService; currently has no members to implement.
/// </summary>
public class MyService : IMyService
{
}
