namespace windowsAppProcedureCore.entity
{
    /// <summary>
    /// A widget window as the page describes it in JSON; the lower-case names are the JSON's.
    /// </summary>
    public class WidgetDialogEntity
    {
        public string id { get; set; }
        public string title { get; set; }
        public WidgetStyleConfig widgetStyleConfig { get; set; }
        public Content_Bounds content_bounds { get; set; }
    }
}
