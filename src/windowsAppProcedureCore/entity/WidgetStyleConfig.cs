namespace windowsAppProcedureCore.entity
{
    public class WidgetStyleConfig
    {
        public string bgColor { get; set; }
        public float widgetScale { get; set; }
        public bool isObs { get; set; }
        public bool acrylic { get; set; }
        public bool radius { get; set; }
        public bool joinDesktop { get; set; }
        public bool lockWidgetDialog { get; set; }
        public bool bottomMost { get; set; }
        public bool autoHideDialog { get; set; }
    }
}
