namespace LorbeLia
{
    /// <summary>
    /// What a streaming text action needs to write its answer: the Word selection it replaces.
    /// </summary>
    public class StreamingContext
    {
        public NetOffice.WordApi.Selection CurrentSelection { get; set; }

        public string InitialSelectionText { get; set; }

        public Setting Setting { get; set; }
    }
}
