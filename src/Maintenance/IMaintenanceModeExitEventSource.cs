namespace Mobile.Connection.Maintenance;

/// <summary> Handed in by the app. </summary>
public interface IMaintenanceModeExitEventSource
{
}
