namespace windowsAppProcedureCore.entity
{
    /// <summary>
    /// A resource that a network widget registers for fitlerUrl to serve: analysisType 0 gives
    /// content inline, 1 names a cached file (tag.type) checked against md5.
    /// </summary>
    public class NetWidgetResource
    {
        public int analysisType { get; set; }
        public string content { get; set; }
        public string contentType { get; set; }
        public string tag { get; set; }
        public string type { get; set; }
        public string md5 { get; set; }
    }
}
