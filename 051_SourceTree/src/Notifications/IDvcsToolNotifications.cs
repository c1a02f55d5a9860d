namespace SourceTree.Notifications;

/// <summary>
/// Marker types without members; each names a tool state to report.
/// </summary>
public interface IFlowRequiresInstallationNotification : IDvcsFlagNotification
{
}

public interface IFlowRequiresUpgradingNotification : IDvcsFlagNotification
{
}

public interface ILargeFileSupportRequiresInstallationNotification : IDvcsFlagNotification
{
}

public interface ILargeFileSupportRequiresUpgradingNotification : IDvcsFlagNotification
{
}
