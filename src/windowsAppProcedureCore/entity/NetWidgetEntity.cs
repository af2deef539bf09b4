namespace windowsAppProcedureCore.entity
{
    /// <summary>
    /// A registered network widget; its presence in App's maps is what lets its iframe load and
    /// reach myApi.
    /// </summary>
    public class NetWidgetEntity
    {
    }
}
