namespace windowsAppProcedureCore.entity
{
    public class Content_Bounds
    {
        public double x { get; set; }
        public double y { get; set; }
        public double width { get; set; }
        public double height { get; set; }
    }
}
